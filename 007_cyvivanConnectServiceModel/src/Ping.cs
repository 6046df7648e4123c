/*
 * Test request that needs no session. Wait asks for an artificial delay in milliseconds, and
 * BatchId lets the request take part in batching through IBatchableRequest.
 */
using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Send testmessage to server. Response should be PONG!.")]
    [Route("/ping")]
    [MqRequest("ping", false, 15000, 25)]
    [DataContract]
    public class Ping : RequestBase<PingResponse>, IBatchableRequest
    {
        [DataMember]
        [ApiMember(Name = "Wait",
                 IsRequired = true,
                 Description = "Waiting period in ms: simulate costly computation",
                 DataType = "Integer")]
        public int Wait { get; set; }

        [DataMember]
        public string BatchId { get; set; }
    }
}
