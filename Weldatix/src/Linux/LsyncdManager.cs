/*
 * Keeps one lsyncd process per process id and decides whether a requested directory needs a new
 * one. AddDirToWatch checks the id and picks a config. It rejects directories outside the local
 * root and skips directories already covered by a watched parent. It then maps the local path to
 * the remote root and registers and starts an LsyncProcess. Drop stops an entry and forgets it.
 * Errors inside AddDirToWatch are logged, not thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Weldatix.Machine;

namespace Weldatix.Linux
{
    public class LsyncdManager
    {
        private static ILog log = LogManager.GetLogger("LsyncdManager");

        /// <summary>
        /// Builds a new list on each call, so changing the returned list does not affect the
        /// manager's dictionary.
        /// </summary>
        public List<LsyncProcess> ProcessList => procesList.Values.ToList();
        private Dictionary<string, LsyncProcess> procesList = new Dictionary<string, LsyncProcess>();

        public LsyncdConfig DefaultConfig { get; set; } = null;
        /// <summary>
        /// Created on first access and reused afterwards; the public constructor still allows
        /// separate instances.
        /// </summary>
        public static LsyncdManager Singleton
        {
            get
            {
                if (singleton == null)
                    singleton = new LsyncdManager();
                return singleton;
            }
        }
        
        private static LsyncdManager singleton = null;

        public LsyncdManager()
        {
        }

        /// <summary>     
        /// Use custom config or new LsyncdConfig to have an disabled default config  
        /// </summary>
        public void AddDirToWatch(string sourceDir, string processId, LsyncdConfig config = null)
        {
            try
            {
                // A repeated id with the same directory does nothing. With a different directory,
                // the exception thrown here lands in the catch below and is only logged.
                if (procesList.ContainsKey(processId))
                {
                    if(procesList[processId].SourceDir != sourceDir)
                        throw new Exception("Differnt path for the same processID: " + processId + " " + procesList[processId].SourceDir + "!=" + sourceDir);

                    log.Info("Process already started: " + processId);
                    return;
                }

                if (config == null)
                    config = DefaultConfig;

                if (config == null)
                {
                    log.Warn("Can not add dirr to watch. Config is null");
                    return;
                }

                if (!config.Enabled)
                    return;

                if (!sourceDir.Contains(config.RootLocalDir))
                    throw new Exception("souce dir (" + sourceDir + ") is not a subdir of root dir (" + config.RootLocalDir + ")");

                // Only a new dir that lies under a watched one is skipped; a new dir that contains
                // an already watched one still gets its own process.
                foreach (var p in procesList.Values)
                {
                    // Same dir or a subdir under it: "/data/a" matches "/data/a/b" but not "/data/ab".
                    if (sourceDir == p.SourceDir || sourceDir.StartsWith(p.SourceDir.TrimEnd('/') + "/", StringComparison.Ordinal))
                    {
                        log.Info("Lsyncd already started for parent: " + p.ProcessId + " " + p.SourceDir + " subdir: " + processId + " " + sourceDir);
                        return;
                    }
                }

                // Example: RootLocalDir /data, RootRemoteDir /backup and sourceDir /data/a/b give
                // dstDir /backup/a/b.
                var dstDir = sourceDir.Replace(config.RootLocalDir, config.RootRemoteDir);

                LsyncProcess p1 = new LsyncProcess(config, processId, sourceDir, dstDir);

                // Registered before Start, so an lsyncd that fails to launch still holds the id
                // until Drop is called.
                procesList.Add(processId, p1);
                p1.Start();
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }

        public void Drop(string processId)
        {
            // Unknown ids are ignored.
            var process = procesList.ContainsKey(processId) ? procesList[processId] : null;
            if (process == null)
                return;

            process.Stop();
            procesList.Remove(processId);
        }
    }
}
