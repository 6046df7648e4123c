// Stand-in for ServiceStack (ServiceStack.Interfaces, ServiceStack.Logging): the logging facade;
// loggers come from the factory set in LogManager.LogFactory (none set: messages are dropped).
using System;

namespace ServiceStack.Logging
{
    /// <summary>
    /// This stub's ILog has no Fatal methods and no IsDebugEnabled, both of which ServiceStack's
    /// ILog has.
    /// </summary>
    public interface ILog
    {
        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormat(string format, params object[] args);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(string format, params object[] args);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }

    /// <summary>
    /// This stub gives loggers by Type only, while ServiceStack's ILogFactory also has
    /// GetLogger(string).
    /// </summary>
    public interface ILogFactory
    {
        ILog GetLogger(Type type);
    }

    public static class LogManager
    {
        private static ILogFactory s_logFactory = new NullLogFactory();

        /// <summary>Loggers fetched before it is set keep writing where they did.</summary>
        public static ILogFactory LogFactory
        {
            get => s_logFactory;
            set => s_logFactory = value ?? new NullLogFactory();
        }

        public static ILog GetLogger(Type type) => s_logFactory.GetLogger(type);
    }

    public class NullLogFactory : ILogFactory
    {
        public ILog GetLogger(Type type) => new NullLog();

        private class NullLog : ILog
        {
            public void Debug(object message) { }
            public void Debug(object message, Exception exception) { }
            public void DebugFormat(string format, params object[] args) { }
            public void Info(object message) { }
            public void Info(object message, Exception exception) { }
            public void InfoFormat(string format, params object[] args) { }
            public void Warn(object message) { }
            public void Warn(object message, Exception exception) { }
            public void WarnFormat(string format, params object[] args) { }
            public void Error(object message) { }
            public void Error(object message, Exception exception) { }
            public void ErrorFormat(string format, params object[] args) { }
        }
    }
}
