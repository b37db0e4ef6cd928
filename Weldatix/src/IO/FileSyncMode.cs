/*
 * Lists six file operations, with move and copy each split by direction.
 */
namespace Weldatix.IO
{
    public enum FileSyncMode
    {
        Open,
        Delete,
        MoveTo,
        MoveFrom,
        CopyTo,
        CopyFrom
    }
}
