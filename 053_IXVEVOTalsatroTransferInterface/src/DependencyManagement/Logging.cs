using System;
using IXVEVO.Talsatro.TransferInterface.DependencyManagement.Interfaces;

namespace IXVEVO.Talsatro.TransferInterface.DependencyManagement
{
    /// <summary>
    /// Hands the transfer interface its loggers, written through log4net.
    /// </summary>
    public static class Logging
    {
        public static ILog GetLogger(Type type)
        {
            return new Log4NetLog(log4net.LogManager.GetLogger(type));
        }

        private class Log4NetLog : ILog
        {
            private readonly log4net.ILog _log;

            public Log4NetLog(log4net.ILog log) { _log = log; }

            public void Debug(object message) { _log.Debug(message); }
            public void DebugFormat(string format, params object[] args) { _log.DebugFormat(format, args); }
            public void ErrorFormat(string format, params object[] args) { _log.ErrorFormat(format, args); }
        }
    }
}

namespace IXVEVO.Talsatro.TransferInterface.DependencyManagement.Interfaces
{
    public interface ILog
    {
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void ErrorFormat(string format, params object[] args);
    }
}
