using System.Collections.Generic;
using System.Linq;
using ServiceStack.DataAnnotations;
using ServiceStack;

#pragma warning disable 1591 // xml comments

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// An answer to a <see cref="FeedbackQuestionnaire"/>
	/// </summary>
	/// <remarks>Is either user generated or historic data</remarks>
	public class FeedbackResponse : IExternalObject
    {
		public GlobalId Id { get; set; }

		public string ExternalId { get; set; }

		/// <summary>
		/// Sender and Target are ids. Source below records the sender separately, for example as a
		/// form name.
		/// </summary>
		public GlobalId Sender { get; set; }

		public GlobalId Target { get; set; }

		public GlobalId QuestionnaireId { get; set; }

		public string ExternalQuestionnaireId { get; set; }

		/// <summary>
		/// Each answer refers to its question by QuestionId or by ExternalQuestionId.
		/// </summary>
		public List<FeedbackAnswer> Answers { get; set; }

		/// <summary>
		/// If response is reaction to HistoricMessage
		/// </summary>
		public GlobalId MessageId { get; set; }

		/// <summary>
		/// The sender, independend from <see cref="Sender"/>
		/// </summary>
		/// <remarks>E.g. "Form &lt;form name identifier went here&gt;"</remarks>
		public string Source { get; set; }
    }
}
