using System.Diagnostics;

namespace Weldatix.Window.Inspector
{
    /// <summary>
    /// One control known to the inspector, with the stack frames of the call that added it.
    /// </summary>
    public class InspectorEntry
    {
        public object control;
        public StackFrame[] stackFrames;
    }
}
