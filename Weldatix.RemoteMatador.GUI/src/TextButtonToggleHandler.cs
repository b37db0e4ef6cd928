namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// With several handlers attached, the caller receives only the last handler's return value.
    /// </summary>
    public delegate bool TextButtonToggleHandler(TextButton button, bool oldToggle, bool newToggle);
}
