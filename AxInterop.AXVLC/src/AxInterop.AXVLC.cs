/*
 * Event-argument classes that each hold one public int field set by their constructor, plus two
 * handler delegate types that pair a sender object with one of those argument instances.
 */
using System.Windows.Forms;

namespace AxAXVLC
{
    public class DVLCEvents_MediaPlayerTitleChangedEvent
    {
        public int title;
        public DVLCEvents_MediaPlayerTitleChangedEvent(int title)
        {
            this.title = title;
        }
    }

    public class DVLCEvents_MediaPlayerLengthChangedEvent
    {
        public int length;
        public DVLCEvents_MediaPlayerLengthChangedEvent(int length)
        {
            this.length = length;
        }
    }

    /// <summary>
    /// Each handler type accepts only its own argument class, so length and title notifications
    /// cannot share one handler method.
    /// </summary>
    public delegate void DVLCEvents_MediaPlayerLengthChangedEventHandler(object sender, DVLCEvents_MediaPlayerLengthChangedEvent e);
    public delegate void DVLCEvents_MediaPlayerTitleChangedEventHandler(object sender, DVLCEvents_MediaPlayerTitleChangedEvent e);
}
