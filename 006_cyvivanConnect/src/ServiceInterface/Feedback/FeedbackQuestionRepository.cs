/*
 * Looks up a single questionnaire row, either by the local part of its GlobalId or by its external
 * id. It then passes the row, which may be null, to PopulateQuestionnaire, which fills the out
 * result and reports whether one was found.
 */
namespace cyvivan.Connect.ServiceInterface.Feedback
{
    using System;
    using System.Linq;
    using ServiceModel;
    using ServiceStack.OrmLite;
    using Funq;

    public partial class FeedbackQuestionRepository
    {
        public cyvivanConnectState State { get; set; }

        /// <summary>
        /// An empty id throws instead of returning false. Callers must check the id first, as
        /// FeedbackService does.
        /// </summary>
        public bool TryGetQuestionnaire(IOrmLiteDbContext dbContext, GlobalId id, out FeedbackQuestionnaire result)
        {
            if (id.IsEmpty())
                throw new cyvivanConnectArgumentException("Parameter 'id' should not be null or empty.");
            
            var entity = dbContext.Connection.SingleById<FEEDBACK_QUESTIONNAIRE>(id.LocalId);

            return PopulateQuestionnaire(dbContext, entity, out result);
        }

        public bool TryGetQuestionnaireByExternalId(IOrmLiteDbContext dbContext, string externalId, out FeedbackQuestionnaire result)
        {
            if (string.IsNullOrWhiteSpace(externalId))
                throw new cyvivanConnectArgumentException("Parameter 'externalId' should not be null or empty.");

            // Matches EXTERNAL_ID exactly and leaves the case of no matching row to
            // PopulateQuestionnaire.
            var entity = dbContext.Connection.Single<FEEDBACK_QUESTIONNAIRE>(x => x.EXTERNAL_ID == externalId);

            return PopulateQuestionnaire(dbContext, entity, out result);
        }
    }
}
