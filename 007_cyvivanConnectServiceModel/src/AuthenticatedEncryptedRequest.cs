/*
 * Abstract base for requests that must carry a session and also derive from
 * EncryptableRequestBase. Subclasses such as SetUserAccount supply the encrypt and decrypt steps
 * for their own content.
 */
using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public abstract class AuthenticatedEncryptedRequest<TResponse> : EncryptableRequestBase<TResponse>, IAuthenticatedRequest where TResponse : IHasResponseStatus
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
