using ServiceStack.DataAnnotations;

#pragma warning disable 1591 // xml comments

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Represents a single answer to a <see cref="FeedbackQuestion"/>
	/// </summary>
    public class FeedbackAnswer : IExternalObject
    {
		/// <inheritdoc cref="GlobalId"/>
        public GlobalId Id { get; set; }

		/// <summary>
		/// Ident number for cross referencing
		/// </summary>
        public string ExternalId { get; set; }

		/// <inheritdoc cref="GlobalId"/>
        public GlobalId QuestionId { get; set; }

		/// <summary>
		/// Ident number for cross referencing
		/// </summary>
        public string ExternalQuestionId { get; set; }

		/// <inheritdoc cref="GlobalId"/>
		public GlobalId? OptionId { get; set;  }

		/// <summary>
		/// Values are stored as string in backend, should be converted as neccessary by the client
		/// </summary>
        public string Value { get; set; }
    }
}
