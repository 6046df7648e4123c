/*
 * Reply for the order history. OrderIds maps each string key to a list of order id strings, and
 * Vendors maps string keys to strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class GetUserAccountPortalOrderHistoryResponse : ResponseBase
    {
        [DataMember]
        public Dictionary<string, List<string>> OrderIds { get; set; }

        [DataMember]
        public Dictionary<string, string> Vendors { get; set; }
    }
}
