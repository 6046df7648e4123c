/*
 * Converts between the upper-case database rows and the service model types in both directions.
 * The reading direction takes a vendor id and turns each numeric row key or reference into a
 * GlobalId built from the vendor id, a type constant and the key as text. The writing direction
 * copies plain fields back and converts GlobalId local ids to numbers. None of the writing methods
 * sets the row's Id, so an existing row keeps its key. Each Map returns null for null input, and
 * every PopulateWith or Populate does nothing if either side is null.
 */
namespace cyvivan.Connect.ServiceInterface.Feedback
{
    using Connect.ServiceModel;
    using Funq;

    public static class FeedbackMappingExtensions
    {
        #region FEEDBACK_QUESTIONNAIRE

        /// <summary>
        /// Creates an empty model and hands the actual copying to the PopulateWith overload below,
        /// so both paths fill the same fields.
        /// </summary>
        public static FeedbackQuestionnaire Map(this FEEDBACK_QUESTIONNAIRE input, string vendorId)
        {
            if (input == null)
                return null;
            
            var result = new FeedbackQuestionnaire();
            
            result.PopulateWith(input, vendorId);
            
            return result;
        }

        public static void PopulateWith(this FeedbackQuestionnaire obj, FEEDBACK_QUESTIONNAIRE input, string vendorId)
        {
            if (input == null || obj == null)
            {
                return;
            }

            // The questionnaire type constant keeps this id apart from ids of other row types that
            // share the same number.
            obj.Id = new GlobalId(vendorId, GlobalId.FeedbackQuestionnaireType, input.Id.ToString());
            obj.ExternalId = input.EXTERNAL_ID;
            obj.Name = input.NAME;
        }

        /// <summary>
        /// Copies only the name and the external id onto the row.
        /// </summary>
        public static void PopulateWith(this FEEDBACK_QUESTIONNAIRE obj, FeedbackQuestionnaire input)
        {
            if (input == null || obj == null)
            {
                return;
            }

            obj.NAME = input.Name;
            obj.EXTERNAL_ID = input.ExternalId;
        }
        #endregion FEEDBACK_QUESTIONNAIRE

        #region FEEDBACK_QUESTION

        /// <summary>
        /// Same pattern as the questionnaire Map: null in, null out, otherwise a new model filled
        /// by PopulateWith.
        /// </summary>
        public static FeedbackQuestion Map(this FEEDBACK_QUESTION input, string vendorId)
        {
            if (input == null)
                return null;
            
            var result = new FeedbackQuestion();
            
            result.PopulateWith(input, vendorId);
            
            return result;
        }

        public static void PopulateWith(this FeedbackQuestion obj, FEEDBACK_QUESTION input, string vendorId)
        {
            if (input == null || obj == null)
            {
                return;
            }

            obj.Id = new GlobalId(vendorId, GlobalId.FeedbackQuestionType, input.Id.ToString());
            obj.ExternalId = input.EXTERNAL_ID;
            obj.Position = input.POSITION;
            // The row column TYPE is exposed on the model as Kind, and the writing overload maps
            // it back the same way.
            obj.Kind = input.TYPE;
            obj.Name = input.NAME;
        }

        public static void PopulateWith(this FEEDBACK_QUESTION obj, FeedbackQuestion input)
        {
            if (input == null || obj == null)
            {
                return;
            }

            obj.EXTERNAL_ID = input.ExternalId;
            obj.POSITION = input.Position;
            obj.TYPE = input.Kind;
            obj.NAME = input.Name;
        }
        #endregion FEEDBACK_QUESTION

        #region FEEDBACK_QUESTION_OPTION

        public static FeedbackQuestionOption Map(this FEEDBACK_QUESTION_OPTION input, string vendorId)
        {
            if (input == null)
                return null;
            
            // Built inline with an object initializer, so there is no model-side PopulateWith
            // overload for options.
            return new FeedbackQuestionOption()
            {
                Id = new GlobalId(vendorId, GlobalId.FeedbackQuestionOptionType, input.Id.ToString()),
                Value = input.VALUE,
                Description = input.DESCRIPTION,
            };
        }

        public static void PopulateWith(this FEEDBACK_QUESTION_OPTION obj, FeedbackQuestionOption input)
        {
            if (input == null || obj == null)
            {
                return;
            }

            obj.VALUE = input.Value;
            // The WithDefault calls are chained so that the option's Value, and after it the
            // literal "--", serve as defaults for the stored description.
            obj.DESCRIPTION = input.Description.WithDefault(input.Value).WithDefault("--");
        }
        #endregion FEEDBACK_QUESTION_OPTION

        #region FEEDBACK_RESP

        public static void Populate(this FeedbackResponse obj, FEEDBACK_RESP input, string vendorId)
        {
            if (input == null || obj == null)
            {
                return;
            }
            obj.Id = new GlobalId(vendorId, GlobalId.FeedbackResponseType, input.Id.ToString());
            // TARGET_ID and SENDER_ID are passed as they are, with no ToString call, and are
            // tagged as a course and a person.
            obj.Target = new GlobalId(vendorId, GlobalId.CourseType, input.TARGET_ID);
            obj.Sender = new GlobalId(vendorId, GlobalId.PersonType, input.SENDER_ID);
            // A null MESSAGE_ID produces a GlobalId with a null local id rather than a null
            // MessageId.
            obj.MessageId = new GlobalId(vendorId, GlobalId.EmailType, input.MESSAGE_ID?.ToString());
            obj.ExternalId = input.EXTERNAL_ID;
            obj.Source = input.SOURCE;
            obj.QuestionnaireId = new GlobalId(vendorId, GlobalId.FeedbackQuestionnaireType, input.QN_SET_ID.ToString());
            // Loaded responses are linked only through QuestionnaireId, so the external
            // questionnaire id is cleared.
            obj.ExternalQuestionnaireId = null;
        }

        public static void Populate(this FEEDBACK_RESP obj, FeedbackResponse input)
        {
            if (input == null || obj == null)
            {
                return;
            }

            obj.EXTERNAL_ID = input.ExternalId;
            // The references are read back through their local ids, and the numeric ones go
            // through StringHelper.ToLong.
            obj.TARGET_ID = input.Target.LocalId;
            obj.SENDER_ID = input.Sender.LocalId;
            obj.MESSAGE_ID = StringHelper.ToLong(input.MessageId.LocalId);
            // The source text is cut with Truncate(255, false) before it is stored.
            obj.SOURCE = input.Source.Truncate(255, false);
            obj.QN_SET_ID = StringHelper.ToLong(input.QuestionnaireId.LocalId);
        }
        #endregion FEEDBACK_RESP

        #region FEEDBACK_RESP_VALUES

        public static void Populate(this FeedbackAnswer obj, FEEDBACK_RESP_VALUES input, string vendorId)
        {
            if (input == null || obj == null)
            {
                return;
            }

            // Answers use the same pattern as responses. The question reference is always built,
            // and the option reference may carry a null local id when OPTION_ID is null.
            obj.Id = new GlobalId(vendorId, GlobalId.FeedbackAnswerType, input.Id.ToString());
            obj.ExternalId = input.EXTERNAL_ID;
            obj.QuestionId = new GlobalId(vendorId, GlobalId.FeedbackQuestionType, input.QUESTION_ID.ToString());
            obj.OptionId = new GlobalId(vendorId, GlobalId.FeedbackQuestionOptionType, input.OPTION_ID?.ToString());
            obj.Value = input.VALUE;
        }

        public static void Populate(this FEEDBACK_RESP_VALUES obj, FeedbackAnswer input)
        {
            if (input == null || obj == null)
            {
                return;
            }

            // A null OptionId gives a null OPTION_ID. Otherwise its local id text is converted to
            // a long.
            obj.OPTION_ID = input.OptionId?.LocalId.ToLong() ?? (long?) null;
            obj.QUESTION_ID = StringHelper.ToLong(input.QuestionId.LocalId);
            obj.EXTERNAL_ID = input.ExternalId;
            obj.VALUE = input.Value;
        }
        #endregion FEEDBACK_RESP_VALUES
    }
}
