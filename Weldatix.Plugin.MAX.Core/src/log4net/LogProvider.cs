extern alias apache;

using System;
using apache::log4net.Appender;
using apache::log4net.Core;
using apache::log4net.Repository;

namespace log4net
{
    /// <summary>
    /// Receives the log messages of the loggers that LogManager gives out, one method per level.
    /// </summary>
    internal interface ILogProvider
    {
        void Log(string msg);
        void Info(string msg);
        void Debug(string msg);
        void Warn(string msg);
        void Error(string msg);
    }

    /// <summary>
    /// The loggers of this assembly (internal, so that the package's LogManager stays the only public one): Apache log4net loggers of an own repository, whose messages go to the
    /// provider set with SetLogProvider (none are kept before that).
    /// </summary>
    internal sealed class LogManager
    {
        private const string RepositoryName = "Weldatix.Plugin.MAX.Core";
        private static readonly ILoggerRepository repository = apache::log4net.LogManager.CreateRepository(RepositoryName);
        private static readonly ProviderAppender appender = new ProviderAppender();

        public static ILog GetLogger(string name)
        {
            return apache::log4net.LogManager.GetLogger(RepositoryName, name);
        }

        public static void SetLogProvider(ILogProvider provider)
        {
            if (appender.Provider == null)
                apache::log4net.Config.BasicConfigurator.Configure(repository, appender);
            appender.Provider = provider;
        }

        private class ProviderAppender : AppenderSkeleton
        {
            public ILogProvider Provider;

            protected override void Append(LoggingEvent loggingEvent)
            {
                string msg = loggingEvent.RenderedMessage;
                if (loggingEvent.Level == Level.Debug) Provider.Debug(msg);
                else if (loggingEvent.Level == Level.Info) Provider.Info(msg);
                else if (loggingEvent.Level == Level.Warn) Provider.Warn(msg);
                else if (loggingEvent.Level == Level.Error) Provider.Error(msg);
                else Provider.Log(msg);
            }
        }
    }
}
