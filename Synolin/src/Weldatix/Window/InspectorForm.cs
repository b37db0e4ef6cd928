namespace Weldatix.Window
{
    /// <summary>
    /// What the GUI asks the host to show in an inspector window (see FormInspector).
    /// </summary>
    public class InspectorForm
    {
    }
}
