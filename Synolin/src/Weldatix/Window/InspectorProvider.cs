using System;
using System.Diagnostics;
using System.Drawing;

namespace Weldatix.Window
{
    /// <summary>
    /// Developer inspector served by the host window: opens inspector windows and records the
    /// controls that are created, with the stack that created them.
    /// </summary>
    public interface InspectorProvider
    {
        void Open(InspectorForm form, Action onClosing);
        void Add(object control);
        object Selected { get; }
        object Current { get; }
        Rectangle Misure { get; }
        StackFrame[] Find(object c);
    }
}
