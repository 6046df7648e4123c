/*
 * Reply to Ping, shaped like the authenticated reply: a message text and its send time.
 */
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class PingResponse : ResponseBase
    {

        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public DateTime SendAt { get; set; }
    }
}
