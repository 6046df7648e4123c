using System.Collections.Generic;
using System.Linq;
using ServiceStack.DataAnnotations;

#pragma warning disable 1591 // xml comments

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Represents a Feedback from from different evaluation methods, e.g. web forms (mass mail links) forms included in communication
	/// </summary>
	public class FeedbackQuestionnaire : IExternalObject
	{
		public GlobalId Id { get; set; }

		public string Name { get; set; }

		public string ExternalId { get; set; }

		public List<FeedbackQuestion> Questions { get; set; }

		public override string ToString()
		{
			// A null Questions list prints as 0 questions instead of throwing.
			return $"[{nameof(FeedbackQuestionnaire)}] {Id} {Name} - {Questions?.Count ?? 0}x Questions";
		}
	}
}
