/*
 * Chooses how the user id is sent to the versioning servers: normal or Facebook.
 */
namespace Weldatix.Installer
{
    public enum LoginMode : byte
    {
        Normal=0,
        Facebook,
    }
}
