using ServiceStack.DataAnnotations;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Represents a single question in the questionnaire.
	/// </summary>
	public class FeedbackQuestion : IExternalObject
    {
		public GlobalId Id { get; set; }

		public string Name { get; set; }

		public int? Position { get; set; }

		public string ExternalId { get; set; }

		public string Kind { get; set; }

		/// <summary>
		/// Options matter only for choice questions such as "decide" or radio buttons. For other
		/// kinds the list may be null or empty.
		/// </summary>
		public List<FeedbackQuestionOption> Options { get; set; }

		public override string ToString()
		{
			// This string is for diagnostics only. A null Kind or Name prints as empty text.
			return $"[{nameof(FeedbackQuestion)}] {Id} {Kind} - {Name}";
		}
    }
	/// <summary>
	/// Represents an option if the question is of type = "decide"/"radio-button"
	/// </summary>
	public class FeedbackQuestionOption
	{
		public GlobalId Id { get; set; }

		public string Value { get; set; }

		public string Description { get; set; }

		public override string ToString()
		{
			return $"[{nameof(FeedbackQuestionOption)}] {Id} {Value} - {Description}";
		}
	}
}
