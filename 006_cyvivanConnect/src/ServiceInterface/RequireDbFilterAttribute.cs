/*
 * Ends the request with status 503 before its service runs unless the state reports a connected
 * database. A State set on the attribute takes precedence over the one resolved from the host, and
 * a missing state counts as not connected.
 */
using ServiceStack;
using ServiceStack.Web;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>Rejects the request with 503 while the database is not connected.</summary>
    public class RequireDbFilterAttribute : RequestFilterAttribute
    {
        public cyvivanConnectState State { get; set; }

        public override void Execute(IRequest req, IResponse res, object requestDto)
        {
            var state = State ?? HostContext.TryResolve<cyvivanConnectState>();
            if (state?.DatabaseConnected == true)
                return;
            res.StatusCode = 503;
            res.StatusDescription = "No database connection.";
            res.EndRequest();
        }
    }
}
