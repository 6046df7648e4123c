/*
 * Inserts, updates and deletes a feedback questionnaire with its questions and options, and reads
 * one back as the service model. Save looks up each questionnaire, question and option by its
 * local id, or else by a natural key. The key is the ExternalId for questionnaires, the ExternalId
 * within the questionnaire for questions, and the Value within the question for options. Each row
 * is saved before its children, so they can take its new Id as their foreign key. After the
 * commit, the questionnaire is read again through TryGetQuestionnaire, so the caller gets the
 * stored ids.
 */
namespace cyvivan.Connect.ServiceInterface.Feedback
{
    using System;
    using System.Linq;
    using ServiceModel;
    using ServiceStack;
    using ServiceStack.OrmLite;

    public partial class FeedbackQuestionRepository
    {
        /// <summary>The questionnaire with its questions (by position) and their options; false without a row.</summary>
        private bool PopulateQuestionnaire(IOrmLiteDbContext dbContext, FEEDBACK_QUESTIONNAIRE entity, out FeedbackQuestionnaire result)
        {
            // A row with Id 0 counts as absent, like a null entity.
            if (entity == null || entity.Id == 0)
            {
                result = null;
                return false;
            }

            result = entity.Map(State.VendorId);
            // Questions are sorted by POSITION in memory, and their options are fetched with one
            // query per question.
            result.Questions = dbContext.Connection.Select<FEEDBACK_QUESTION>(x => x.QN_SET_ID == entity.Id)
                .OrderBy(x => x.POSITION)
                .Select(q =>
                {
                    var question = q.Map(State.VendorId);
                    question.Options = dbContext.Connection.Select<FEEDBACK_QUESTION_OPTION>(x => x.QUESTION_ID == q.Id)
                        .Select(o => o.Map(State.VendorId))
                        .ToList();
                    return question;
                })
                .ToList();
            return true;
        }

        /// <summary>
        /// Inserts or updates the questionnaire (found by Id, else by ExternalId) with its questions
        /// (by Id, else ExternalId) and their options (by Id, else Value); delete removes it with its
        /// questions and options. Returns the questionnaire as stored.
        /// </summary>
        public FeedbackQuestionnaire Save(IOrmLiteDbContext dbContext, FeedbackQuestionnaire questionnaire, DbChangeAction action)
        {
            var db = dbContext.Connection;
            var now = DateTime.Now;
            // A blank ExternalId never matches a row, so a questionnaire without an Id or an
            // ExternalId is always inserted.
            var entity = !questionnaire.Id.IsEmpty()
                ? db.SingleById<FEEDBACK_QUESTIONNAIRE>(questionnaire.Id.LocalId.ToLong())
                : string.IsNullOrWhiteSpace(questionnaire.ExternalId) ? null : db.Single<FEEDBACK_QUESTIONNAIRE>(x => x.EXTERNAL_ID == questionnaire.ExternalId);

            // Children are deleted before their parent: options, then questions, then the
            // questionnaire. If no row matches, nothing is deleted, and the input is returned
            // unchanged in either case.
            if (action == DbChangeAction.delete)
            {
                if (entity != null)
                {
                    foreach (var q in db.Select<FEEDBACK_QUESTION>(x => x.QN_SET_ID == entity.Id))
                        db.Delete<FEEDBACK_QUESTION_OPTION>(x => x.QUESTION_ID == q.Id);
                    db.Delete<FEEDBACK_QUESTION>(x => x.QN_SET_ID == entity.Id);
                    db.DeleteById<FEEDBACK_QUESTIONNAIRE>(entity.Id);
                }
                return questionnaire;
            }

            // The questionnaire, its questions and their options are committed together, so a
            // failure part way leaves none of them written.
            using (var transaction = dbContext.BeginTransaction(DbTransactionScope.Medium))
            {
                // CREATED is set only on a new row, while MODIFIED is set on every save.
                entity = entity ?? new FEEDBACK_QUESTIONNAIRE { CREATED = now };
                // PopulateWith copies the model's properties of the same name, so the timestamps
                // and foreign keys set after it win over any copied values.
                entity.PopulateWith(questionnaire);
                entity.MODIFIED = now;
                db.Save(entity);

                foreach (var question in questionnaire.Questions.Safe())
                {
                    // The ExternalId is matched only within this questionnaire, so two
                    // questionnaires can share question ExternalIds.
                    var q = !question.Id.IsEmpty()
                        ? db.SingleById<FEEDBACK_QUESTION>(question.Id.LocalId.ToLong())
                        : string.IsNullOrWhiteSpace(question.ExternalId) ? null : db.Single<FEEDBACK_QUESTION>(x => x.QN_SET_ID == entity.Id && x.EXTERNAL_ID == question.ExternalId);
                    q = q ?? new FEEDBACK_QUESTION { CREATED = now };
                    q.PopulateWith(question);
                    q.QN_SET_ID = entity.Id;
                    q.MODIFIED = now;
                    db.Save(q);

                    foreach (var option in question.Options.Safe())
                    {
                        // An option without an Id is matched by Value within the question, so a
                        // new Value adds a row. Options and questions missing from the input are
                        // kept, not removed.
                        var o = !option.Id.IsEmpty()
                            ? db.SingleById<FEEDBACK_QUESTION_OPTION>(option.Id.LocalId.ToLong())
                            : db.Single<FEEDBACK_QUESTION_OPTION>(x => x.QUESTION_ID == q.Id && x.VALUE == option.Value);
                        o = o ?? new FEEDBACK_QUESTION_OPTION { CREATED = now };
                        o.PopulateWith(option);
                        o.QUESTION_ID = q.Id;
                        o.MODIFIED = now;
                        db.Save(o);
                    }
                }
                transaction.Commit();
            }

            // The questionnaire is reread by its GlobalId so that the result carries the ids given
            // by the database.
            TryGetQuestionnaire(dbContext, new GlobalId(State.VendorId, GlobalId.FeedbackQuestionnaireType, entity.Id.ToString()), out var saved);
            return saved;
        }
    }
}
