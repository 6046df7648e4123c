/*
 * Test request with no members of its own. It differs from Ping by needing the Session inherited
 * from AuthenticatedRequest.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Send testmessage with authentification to server. Response should be PONG! AUTH!.")]
    [Route("/pingAuth")]
    [DataContract]
    [MqRequest("ping", false, 15000, 25)]
    public class PingAuthenticated : AuthenticatedRequest<PingAuthenticatedResponse>
    {
    }
}
