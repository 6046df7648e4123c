/*
 * Service endpoints for saving questionnaires, reading one questionnaire and storing feedback
 * results. Each endpoint rejects a null request and works through the DbContext of the base class.
 * Storing results first resolves the questionnaire each response refers to, then hands every
 * response together with that questionnaire to ResultsRepository.Save.
 */
namespace cyvivan.Connect.ServiceInterface.Feedback
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Connect.ServiceModel;
    using ServiceStack;

    public class FeedbackService : ServiceBase
    {
        public FeedbackQuestionRepository QuestionRepository { get; set; }

        public FeedbackResponseRepository ResultsRepository { get; set; }

        [RequireDbFilter]
        public SetFeedbackQuestionnaireResponse Any(SetFeedbackQuestionnaire request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (request.Questionnaires.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(request.Questionnaires));
            }

            var result = new List<FeedbackQuestionnaireIdPair>();

            foreach (var qn in request.Questionnaires)
            {
                // Save returns the stored questionnaire, and its Id and ExternalId are reported
                // back in the order of the request.
                var safed = QuestionRepository.Save(DbContext, qn, request.DbChangeAction);

                result.Add(new FeedbackQuestionnaireIdPair()
                {
                    Id = safed.Id,
                    ExternalId = safed.ExternalId,
                });
            }
            
            return new SetFeedbackQuestionnaireResponse()
            {
                Results = result
            };
        }

        [RequireDbFilter]
        public GetFeedbackQuestionnaireResponse Any(GetFeedbackQuestionnaire request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            
            // At least one key is required. If both are given, the Id is tried first.
            if (request.Id.IsEmpty() && String.IsNullOrWhiteSpace(request.ExternalId))
            {
                throw new ArgumentNullException(nameof(request.Id), "Id missing. Either Id or ExternalId must be specified by request.");
            }

            FeedbackQuestionnaire result = null;
            
            if (!request.Id.IsEmpty())
            {
                // Runs only for a non-empty Id, which avoids the exception TryGetQuestionnaire
                // throws on an empty id.
                QuestionRepository.TryGetQuestionnaire(DbContext, request.Id.Value, out result);
            }

            // The external id serves as a fallback when there was no Id or the Id matched nothing.
            if (result == null && !String.IsNullOrWhiteSpace(request.ExternalId))
            {
                QuestionRepository.TryGetQuestionnaireByExternalId(DbContext, request.ExternalId, out result);
            }
            
            if (result == null)
            {
                throw new NotFoundException(
                    $"Feedback questionnaire could not be found. ({request.Id}|{request.ExternalId}");
            }

            return new GetFeedbackQuestionnaireResponse
            {
                Questionnaire = result
            };
        }

        [RequireDbFilter]
        public SetFeedbackResultResponse Any(SetFeedbackResult request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (request.Results.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(request.Results));
            }

            // Gruppieren nach Fragebogen
            foreach (var qnGroup in request.Results
                .Where(x => !x.QuestionnaireId.IsEmpty())
                .GroupBy(x => x.QuestionnaireId)
            )
            {
                FeedbackQuestionnaire qnSet;
                
                // Each distinct QuestionnaireId is looked up once per group. A missing
                // questionnaire throws and ends the request, and groups saved before it are not
                // rolled back here.
                if (!QuestionRepository.TryGetQuestionnaire(DbContext, qnGroup.Key, out qnSet))
                {
                    throw new NotFoundException("feedback.questionnaire.notFound",
                        $"Feedback questionnaire {qnGroup.Key} not found in database. Safe it first!");
                }

                foreach (var response in qnGroup)
                {                    
                    ResultsRepository.Save(DbContext, response, qnSet);
                }
            }

            // The second pass covers only responses with an empty QuestionnaireId and a non-blank
            // external questionnaire id. Responses that have neither are skipped without an error.
            foreach (var externalQnSetGroup in request.Results
                .Where(x => x.QuestionnaireId.IsEmpty() && !String.IsNullOrWhiteSpace(x.ExternalQuestionnaireId))
                .GroupBy(x => x.ExternalQuestionnaireId)
            )
            {
                FeedbackQuestionnaire qnSet;

                if (!QuestionRepository.TryGetQuestionnaireByExternalId(DbContext, externalQnSetGroup.Key, out qnSet))
                {
                    throw new NotFoundException("feedback.questionnaire.notFound",
                        $"Feedback questionnaire with external id '{externalQnSetGroup.Key}' not found in database. Safe it first!");
                }

                foreach (var response in externalQnSetGroup)
                {                    
                    ResultsRepository.Save(DbContext, response, qnSet);
                }
            }

            // Success is signalled only by returning without an exception, since the response
            // carries no data.
            return new SetFeedbackResultResponse();
        }
    }
}
