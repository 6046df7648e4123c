/*
 * Base for encryptable responses that also carry a ServiceStack ResponseStatus for error
 * reporting.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    public abstract class EncryptedReponseBase : EncryptedBase, IHasResponseStatus
    {
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
