/*
 * Stores a feedback response and its answers in one transaction. The response row is inserted or
 * updated first, so its Id can key the answer rows. The answer rows are then replaced as a whole.
 * An answer that names its question only by ExternalQuestionId is resolved against the questions
 * of the given questionnaire.
 */
namespace cyvivan.Connect.ServiceInterface.Feedback
{
    using System;
    using System.Linq;
    using ServiceModel;
    using ServiceStack;
    using ServiceStack.OrmLite;

    public partial class FeedbackResponseRepository
    {
        /// <summary>
        /// Inserts or updates the response (found by Id, else by ExternalId) to the questionnaire
        /// and replaces its answers; an answer may name its question by ExternalQuestionId.
        /// </summary>
        public void Save(IOrmLiteDbContext dbContext, FeedbackResponse response, FeedbackQuestionnaire questionnaire)
        {
            var db = dbContext.Connection;
            var now = DateTime.Now;
            // This is set before Populate, so the stored row always points to the given
            // questionnaire.
            response.QuestionnaireId = questionnaire.Id;

            using (var transaction = dbContext.BeginTransaction(DbTransactionScope.Medium))
            {
                // The lookup runs inside the transaction. A blank ExternalId with no Id always
                // gives a new row.
                var entity = !response.Id.IsEmpty()
                    ? db.SingleById<FEEDBACK_RESP>(response.Id.LocalId.ToLong())
                    : string.IsNullOrWhiteSpace(response.ExternalId) ? null : db.Single<FEEDBACK_RESP>(x => x.EXTERNAL_ID == response.ExternalId);
                entity = entity ?? new FEEDBACK_RESP { CREATED = now };
                entity.Populate(response);
                entity.MODIFIED = now;
                db.Save(entity);

                // All earlier answers are deleted, so answers left out of the input are gone after
                // the commit.
                db.Delete<FEEDBACK_RESP_VALUES>(x => x.RESPONSE_ID == entity.Id);
                foreach (var answer in response.Answers.Safe())
                {
                    // If no question has that ExternalId, the QuestionId stays GlobalId.Empty and
                    // the answer is still saved.
                    if (answer.QuestionId.IsEmpty() && !string.IsNullOrWhiteSpace(answer.ExternalQuestionId))
                        answer.QuestionId = questionnaire.Questions.Safe().FirstOrDefault(q => q.ExternalId == answer.ExternalQuestionId)?.Id ?? GlobalId.Empty;
                    // The answer rows are new each time, so CREATED is reset on every save of the
                    // response.
                    var value = new FEEDBACK_RESP_VALUES { RESPONSE_ID = entity.Id, CREATED = now, MODIFIED = now };
                    value.Populate(answer);
                    db.Save(value);
                }
                transaction.Commit();
            }
        }
    }
}
