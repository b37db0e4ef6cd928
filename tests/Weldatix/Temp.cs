using System;
using System.IO;
using System.Linq;
using log4net.Appender;

namespace Weldatix.Tests.Weldatix
{
    /// <summary>Tests of process-wide singletons (FileSync's registry, FileCache, SqliteDB) run alone.</summary>
    [Xunit.CollectionDefinition("Weldatix.Singletons", DisableParallelization = true)]
    public class SingletonsCollection { }

    /// <summary>Fresh temporary folders and the log4net output of the library, shared by the Weldatix tests.</summary>
    static class Temp
    {
        public static string Dir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wx-test-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Write(string path, string text)
        {
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        static readonly MemoryAppender log = Configure();

        static MemoryAppender Configure()
        {
            var appender = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(appender);
            return appender;
        }

        public static bool Logged(string text) => log.GetEvents().Any(e => e.RenderedMessage.Contains(text));
    }
}
