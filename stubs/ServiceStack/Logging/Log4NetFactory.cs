// Stand-in for ServiceStack.Logging.Log4Net: ServiceStack's logging facade written through
// log4net 2.0.12.
using System;

namespace ServiceStack.Logging.Log4Net
{
    /// <summary>
    /// Only the bool constructor exists in this stub, while ServiceStack's Log4NetFactory can also
    /// be built with no argument or with the path of a log4net config file.
    /// </summary>
    public class Log4NetFactory : ILogFactory
    {
        /// <summary>configureLog4Net: read the log4net section of the program's config file.</summary>
        public Log4NetFactory(bool configureLog4Net)
        {
            if (configureLog4Net)
                log4net.Config.XmlConfigurator.Configure();
        }

        public ILog GetLogger(Type type) => new Log4NetLogger(log4net.LogManager.GetLogger(type));

        private class Log4NetLogger : ILog
        {
            private readonly log4net.ILog _log;

            public Log4NetLogger(log4net.ILog log)
            {
                _log = log;
            }

            public void Debug(object message) => _log.Debug(message);
            public void Debug(object message, Exception exception) => _log.Debug(message, exception);
            public void DebugFormat(string format, params object[] args) => _log.DebugFormat(format, args);
            public void Info(object message) => _log.Info(message);
            public void Info(object message, Exception exception) => _log.Info(message, exception);
            public void InfoFormat(string format, params object[] args) => _log.InfoFormat(format, args);
            public void Warn(object message) => _log.Warn(message);
            public void Warn(object message, Exception exception) => _log.Warn(message, exception);
            public void WarnFormat(string format, params object[] args) => _log.WarnFormat(format, args);
            public void Error(object message) => _log.Error(message);
            public void Error(object message, Exception exception) => _log.Error(message, exception);
            public void ErrorFormat(string format, params object[] args) => _log.ErrorFormat(format, args);
        }
    }
}
