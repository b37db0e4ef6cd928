/*
 * Gives typed access to a mouse-wheel input event whose arguments live in a three-slot object
 * array held in the base entry's Args. Slot 0 holds the mouse event data, slot 1 a start time and
 * slot 2 a total time.
 */
using System;
using System.Windows.Forms;

namespace Weldatix.Graphics.Zeus
{
    public class MouseWheel_EventBufferEntry  : EventBufferEntry
    {
        /// <summary>
        /// NOT NULL, MouseEventArgs contains mouse event info
        /// </summary>
        public MouseEventArgs MouseEventArgs
        {
            get
            {
                return (MouseEventArgs)Args[0];
            }
            set
            {
                Args[0] = value;
            }
        }

        /// <summary>
        /// NOT NULL, MouseEventArgs current time
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return (DateTime)Args[1];
            }
            set
            {
                Args[1] = value;
            }
        }

        /// <summary>
        /// NOT NULL, MouseEventArgs total time
        /// </summary>
        public TimeSpan TotalTime
        {
            get
            {
                return (TimeSpan)Args[2];
            }
            set
            {
                Args[2] = value;
            }
        }

        private object[] Args
        {
            get
            {
                return (object[])base.Args;
            }
        }

        /// <summary>
        /// All three slots start as null, so reading StartTime or TotalTime before it is set throws
        /// a NullReferenceException when the null is unboxed.
        /// </summary>
        public MouseWheel_EventBufferEntry()
            : base(EventBufferType.MOUSE_WHEEL, new object[3])
        {            
        }
    }
}
