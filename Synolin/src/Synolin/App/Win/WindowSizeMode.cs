/*
 * Window sizing choices: normal, or maximized with or without the taskbar.
 */
namespace Synolin.App.Win
{
    internal enum WindowSizeMode
    {
        Normal,
        MaximalizedWithTaskbar,
        Maximalized
    }
}
