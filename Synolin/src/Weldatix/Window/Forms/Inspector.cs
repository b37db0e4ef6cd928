using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Weldatix.Window.Inspector;

namespace Weldatix.Window.Forms
{
    /// <summary>
    /// Process-wide list of the controls the GUI has created, each with the stack of the call that
    /// added it. FormInspector shows the list and sets Selected.
    /// </summary>
    public class Inspector
    {
        public static Inspector Singleton { get; } = new Inspector();

        internal readonly List<InspectorEntry> entries = new List<InspectorEntry>();

        public object Selected { get; set; }
        /// <summary>
        /// The control added last.
        /// </summary>
        public object Current { get; private set; }
        public Rectangle Misure { get; set; }

        public void Add(object control)
        {
            lock (entries)
            {
                // Frame 0 would be this method, so the frames start at the caller.
                entries.Add(new InspectorEntry() { control = control, stackFrames = new StackTrace(1, true).GetFrames() });
                Current = control;
            }
        }

        /// <summary>
        /// The entry of c, or null for a control that was never added.
        /// </summary>
        public InspectorEntry Find(object c)
        {
            lock (entries)
            {
                return entries.Find(x => ReferenceEquals(x.control, c));
            }
        }
    }
}
