namespace Weldatix.IO
{
    /// <summary>
    /// The cache FileCache.Init builds from the Type element of the configuration.
    /// </summary>
    public enum FileCacheType
    {
        Simple,
        WithDiskLimit
    }
}
