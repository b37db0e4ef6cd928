namespace Weldatix.IO
{
    /// <summary>
    /// Unit of FreeSpaceLimit: "20GB" is GB, "15%" is Percent of the disk.
    /// </summary>
    public enum FreeSpaceLimitCacheWithDiskLimitType
    {
        GB,
        Percent
    }
}
