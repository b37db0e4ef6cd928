namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Inactive comes first, so it is the default value.
    /// </summary>
    public enum BtnState
    {
        Inactive,
        Normal,
        MouseOver,
        Pushed,
    }
}
