/*
 * Abstract base for requests built on RequestBase that must carry a Session. The TResponse
 * constraint ties each request to a response type that exposes a ResponseStatus.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public abstract class AuthenticatedRequest<TResponse> : RequestBase<TResponse>, IAuthenticatedRequest where TResponse : IHasResponseStatus
    {
        [ApiMember(Name = "Session",
            DataType = "SessionData",
            Description =
                "Authenfication-Data for current request. Contains sessionId and UserAccountId.",
            IsRequired = true)]
        [DataMember]
        public SessionData Session { get; set; }
    }
}
