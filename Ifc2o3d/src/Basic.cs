using System;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Weldatix
{
    public static class Basic
    {
        /// <summary>
        /// Sets up log4net as the programs do: the console appender first, then a file appender on the
        /// root logger, with the same layout.
        /// </summary>
        public static void InitLog4net(string logFile, bool appendToFile)
        {
            ConsoleAppender consoleAppender = new ConsoleAppender();
            consoleAppender.Layout = new PatternLayout("%d [%t] %p-%m (%c{1}:%L)%n");
            BasicConfigurator.Configure(consoleAppender);

            Hierarchy hierarchy = LogManager.GetRepository() as Hierarchy;
            FileAppender fileAppender = new FileAppender();
            fileAppender.File = logFile;
            fileAppender.AppendToFile = appendToFile;
            fileAppender.Layout = new PatternLayout("%d [%t] %p-%m (%c{1}:%L)%n");
            fileAppender.ActivateOptions();
            hierarchy.Root.AddAppender(fileAppender);
        }
    }
}
