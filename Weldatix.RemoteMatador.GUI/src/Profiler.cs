/*
 * Two static paint hooks that take a control; both bodies are empty.
 */
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    public class Profiler
    {
        public static void AddPaintBegin(Control c)
        {
        }

        public static void AddPaintEnd(Control c)
        {
        }

    }
}
