/*
 * Chooses the built-in server list when no selector URL is set.
 */
namespace Weldatix.Installer
{
    public enum Regions
    {
        Europe,
        China
    }
}
