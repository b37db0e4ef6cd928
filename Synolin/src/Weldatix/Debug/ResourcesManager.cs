namespace Weldatix.Debug
{
    /// <summary>
    /// Plain stand-in for the developers' resource presets, which are in no folder of the first
    /// commit. Startup calls SynolinViewerPresset only when a debugger is attached; it sets
    /// nothing.
    /// </summary>
    public class ResourcesManager
    {
        public static ResourcesManager Singleton { get; } = new ResourcesManager();

        public void SynolinViewerPresset()
        {
        }
    }
}
