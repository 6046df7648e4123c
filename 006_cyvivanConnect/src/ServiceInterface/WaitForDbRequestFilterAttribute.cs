using System;
using System.Threading;
using ServiceStack;
using ServiceStack.Web;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Waits up to TimeoutSeconds for the database to be connected (e.g. while the service starts),
    /// then lets the request through or rejects it with 503.
    /// </summary>
    public class WaitForDbRequestFilterAttribute : RequestFilterAttribute
    {
        public cyvivanConnectState State { get; set; }
        public int TimeoutSeconds { get; set; } = 60;

        public override void Execute(IRequest req, IResponse res, object requestDto)
        {
            var state = State ?? HostContext.TryResolve<cyvivanConnectState>();
            var until = DateTime.UtcNow.AddSeconds(TimeoutSeconds);
            while (state?.DatabaseConnected != true && DateTime.UtcNow < until)
                Thread.Sleep(500);
            if (state?.DatabaseConnected == true)
                return;
            res.StatusCode = 503;
            res.StatusDescription = "No database connection.";
            res.EndRequest();
        }
    }
}
