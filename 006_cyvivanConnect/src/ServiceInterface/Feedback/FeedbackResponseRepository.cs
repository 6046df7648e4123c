/*
 * Loads one feedback response, by GlobalId or by external id, together with its answers. Both
 * lookups fetch the response row and pass it to PopulateResponse. That method maps the row with
 * the vendor id from State and then selects every answer row that points to the response.
 */
namespace cyvivan.Connect.ServiceInterface.Feedback
{
    using System;
    using System.Data;
    using System.Linq;
    using ServiceModel;
    using ServiceStack.OrmLite;
    using Funq;

    public partial class FeedbackResponseRepository
    {
        /// <summary>
        /// Supplies the VendorId used for every GlobalId built here, so it must be set before any
        /// lookup.
        /// </summary>
        public cyvivanConnectState State { get; set; }

        public bool TryGetFeedbackResponse(IOrmLiteDbContext dbContext, GlobalId id, out FeedbackResponse result)
        {
            if (id.IsEmpty())
                throw new cyvivanConnectArgumentException("Parameter 'id' should not be null or empty.");
            
            var entity = dbContext.Connection.SingleById<FEEDBACK_RESP>(id.LocalId);

            return PopulateResponse(dbContext, entity, out result);
        }

        public bool TryGetFeedbackResponseByExternalId(IOrmLiteDbContext dbContext, string externalId, out FeedbackResponse result)
        {
            if (string.IsNullOrWhiteSpace(externalId))
                throw new cyvivanConnectArgumentException("Parameter 'externalId' should not be null or empty.");

            var entity = dbContext.Connection.Single<FEEDBACK_RESP>(x => x.EXTERNAL_ID == externalId);

            return PopulateResponse(dbContext, entity, out result);
        }

        private bool PopulateResponse(IOrmLiteDbContext dbContext, FEEDBACK_RESP feedbackResp, out FeedbackResponse result)
        {
            // A missing row, or a row whose Id is 0, counts as not found, and the method returns
            // false with a null result.
            if (feedbackResp == null || feedbackResp.Id == 0)
            {
                result = null;
                return false;
            }

            result = new FeedbackResponse();
            
            result.Populate(feedbackResp, State.VendorId);
            
            // Answers are linked by RESPONSE_ID, which holds the numeric row Id and not the
            // GlobalId.
            var values = dbContext.Connection.Select<FEEDBACK_RESP_VALUES>(x => x.RESPONSE_ID == feedbackResp.Id);

            // If the response has no answer rows, Answers is left as the new FeedbackResponse
            // created it.
            if (!values.IsNullOrEmpty())
            {
                result.Answers = values.Select(q =>
                {
                    var answer = new FeedbackAnswer();
                    answer.Populate(q, State.VendorId);
                    return answer;
                })
                    .ToList();
            }            

            return true;
        }
    }
}
