/*
 * Extension helpers for ServiceStack messaging and response DTOs. They provide a request/reply
 * call over a message queue client and status checks that treat a missing ResponseStatus or error
 * code "200" as success. They also build a combined error string and convert a login response to
 * session data.
 */
using ServiceStack;
using ServiceStack.Messaging;

namespace cyvivan.Connect.ServiceModel
{
    public static class Extensions
    {
        public static TResponse GetResponse<TRequest, TResponse>(this IMessageQueueClient mqClient, TRequest request)
            where TRequest : IReturn<TResponse>
        {
            // The reply queue is a temporary queue for this call, so only this request's reply
            // is read from it.
            var replyTo = mqClient.GetTempQueueName();
            var reqMsg = new Message<TRequest>(request) {ReplyTo = replyTo};
            mqClient.Publish(reqMsg);
            // The reply is read from the same temporary queue named in ReplyTo. It is acknowledged
            // before its body is unwrapped.
            var responseMsg = mqClient.Get<TResponse>(replyTo);
            mqClient.Ack(responseMsg);
            return responseMsg.GetBody();
        }

        /// <summary>
        /// Important: In an Error scenario, ResponseStatus either carries "FieldErrors" (each error in one) or property "Message" carries the error text.
        /// </summary>
        public static bool IsOk(this IHasResponseStatus response)
        {
            return response.ResponseStatus == null || response.ResponseStatus.ErrorCode == "200";
        }

        public static string GetErrorCode(this IHasResponseStatus response)
        {
            if (response.ResponseStatus != null)
            {
                if (!string.IsNullOrEmpty(response.ResponseStatus.ErrorCode))
                {
                    // ErrorCode "400" with Message "Bad" gives "400-Bad". The first entry of
                    // Errors is used only when ErrorCode is empty.
                    return $"{response.ResponseStatus.ErrorCode}-{response.ResponseStatus.Message}";
                }

                if (response.ResponseStatus.Errors.NotNullOrEmpty())
                {
                    return $"{response.ResponseStatus.Errors[0].ErrorCode}-{response.ResponseStatus.Errors[0].Message}";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// This is the exact complement of IsOk, so a null ResponseStatus counts as no error.
        /// </summary>
        public static bool IsError(this IHasResponseStatus response)
        {
            return response.ResponseStatus != null && response.ResponseStatus.ErrorCode != "200";
        }
        
        public static SessionData ToSessionData(this LoginResponse authResponse)
        {
            if (authResponse != null) {
                return new SessionData {
                    SessionId = authResponse.SessionId,
                    UserAccountId = authResponse.UserAccountId
                };
            }
            // A null login response yields an empty SessionData rather than null.
            return new SessionData();
        }
    }
}
