using System;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.Web;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Writes the request and its response (or error response) through the IRequestLogger into
    /// ITEM_REQUESTLOGS: write requests when GlobalOptions.LogWriteRequestsToDb is set, failed ones
    /// when LogErrorsToDb is set, and always with Force.
    /// </summary>
    public class LogRequestAttribute : ResponseFilterAttribute
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(LogRequestAttribute));

        public bool Force { get; set; }
        public IRequestLogger RequestLogger { get; set; }
        public IConfigurationManager ConfigurationManager { get; set; }

        public override void Execute(IRequest req, IResponse res, object responseDto)
        {
            var logger = RequestLogger ?? HostContext.TryResolve<IRequestLogger>();
            if (logger == null)
                return;
            var options = (ConfigurationManager ?? HostContext.TryResolve<IConfigurationManager>())?.Settings?.GlobalOptions;
            var isError = responseDto.IsError() || responseDto is Exception;
            if (!Force && options?.LogWriteRequestsToDb != true && !(isError && options?.LogErrorsToDb == true))
                return;
            try
            {
                logger.Log(req.Dto, responseDto, isError);
            }
            catch (Exception ex)
            {
                s_log.Warn($"Could not log request {req.OperationName}.", ex);
            }
        }
    }
}
