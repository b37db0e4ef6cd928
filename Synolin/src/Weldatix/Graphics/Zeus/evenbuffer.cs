/*
 * Collects mouse and keyboard input into a locked FIFO queue, which a consumer drains one entry at
 * a time through Next. Each Add method wraps its input in an EventBufferEntry tagged with an
 * EventBufferType. Dragged moves and wheel turns are folded into the entry at the front of the
 * queue when it has the same type, rather than queuing a new one. Mouse down and mouse leave stamp
 * lastClickTime, which AddMouseUP uses to tell a quick click from a plain release. keyStateMap
 * tracks held keys, so auto-repeated key downs are dropped until the matching key up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Weldatix.Graphics.Zeus
{
	public enum EventBufferType
	{
		MOUSE_DOWN = 1,
		MOUSE_UP = 2,
		MOUSE_CLICK_UP = 3,
		MOUSE_MOVE_NORMAL = 4,
		MOUSE_MOVE_DRAGGED = 5,
		MOUSE_CLICK = 6,
		KEY_DOWN = 7,
		KEY_UP = 8,
		MOUSE_LEAVE = 9,
		MOUSE_WHEEL = 10
	}

	public delegate void EventBufferHandler ();

	public class EventBuffer : Queue
	{
		/// <summary>
		/// Time of the last wheel event, or of construction before any wheel event, used to measure
		/// the gap between wheel turns.
		/// </summary>
		private DateTime lastMouseWheelMoveTime = DateTime.Now;
		private DateTime lastClickTime;

		public List<String> log = new List<String> ();

		// questa hashtable consente di conoscere che tasti sono premuti in ogni istante
		private Hashtable keyStateMap = new Hashtable ();

		public EventBuffer ()
		{
			lastClickTime = DateTime.Now;
		}

		/// <summary>
		/// Dragged moves carry {dx, dy, moveTime}; if the front entry is also a drag, its values
		/// are summed in place, e.g. (3,1) then (2,4) becomes (5,5). Normal moves are never merged.
		/// </summary>
		public void AddMouseMove (int dx, int dy, TimeSpan moveTime, bool dragged)
		{
			lock (this) {
				EventBufferEntry newItem = null;

				if (dragged) {
					if (Count > 0) {
						EventBufferEntry peek = (EventBufferEntry)Peek ();
						if (peek.Type == EventBufferType.MOUSE_MOVE_DRAGGED) {
							newItem = null;
							peek.Args = new object[] { dx + (int)((Object[])peek.Args) [0],
														 dy + (int)((Object[])peek.Args) [1],
														 moveTime + (TimeSpan)((Object[])peek.Args) [2]};
						} else {
							newItem = new EventBufferEntry (EventBufferType.MOUSE_MOVE_DRAGGED, new object[] { dx, dy, moveTime });
						}
					} else {
						newItem = new EventBufferEntry (EventBufferType.MOUSE_MOVE_DRAGGED, new object[] { dx, dy, moveTime });
					}
				} else {
					newItem = new EventBufferEntry (EventBufferType.MOUSE_MOVE_NORMAL, new object[] { dx, dy });
				}

				if (newItem != null) {
					Enqueue (newItem);
				}
			}
		}

		public void AddMouseLeave ()
		{
			lock (this) {
				EventBufferEntry newItem = new EventBufferEntry (EventBufferType.MOUSE_LEAVE, new object[] { });
				Enqueue (newItem);

				this.lastClickTime = DateTime.Now;
			}
		}

		public void AddMouseDown (MouseEventArgs e)
		{
			lock (this) {
				EventBufferEntry newItem = new EventBufferEntry (EventBufferType.MOUSE_DOWN, new object[] { e });
				Enqueue (newItem);

				this.lastClickTime = DateTime.Now;
			}
		}

		public void AddMouseUP (MouseEventArgs e)
		{
			lock (this) {
				// A release within 500 ms of the last down or leave counts as a click, e.g. a down
				// followed by an up 300 ms later queues MOUSE_CLICK and then MOUSE_CLICK_UP.
				if (DateTime.Now.Subtract (this.lastClickTime).TotalMilliseconds < 500) {
					{
						EventBufferEntry newItem = new EventBufferEntry (EventBufferType.MOUSE_CLICK, new object[] { e });
						Enqueue (newItem);
					}

					{
						EventBufferEntry newItem = new EventBufferEntry (EventBufferType.MOUSE_CLICK_UP, new object[] { e });
						Enqueue (newItem);
					}
				} else {
					EventBufferEntry newItem = new EventBufferEntry (EventBufferType.MOUSE_UP, new object[] { e });
					Enqueue (newItem);
				}
			}
		}
		public void AddMouseWheel (MouseEventArgs e)
		{
			lock (this) {
				MouseWheel_EventBufferEntry item = null;
				if (Count > 0) {
					EventBufferEntry tmp = (EventBufferEntry)Peek ();
					if (tmp.Type == EventBufferType.MOUSE_WHEEL) {
						item = (MouseWheel_EventBufferEntry)tmp;
					}
				}

				// Merging sums the deltas (120 + 120 = 240) and adds the gap since the previous
				// wheel turn to TotalTime.
				if (item != null) {
					MouseEventArgs args = item.MouseEventArgs;
					item.MouseEventArgs = new MouseEventArgs (args.Button, args.Clicks, args.X, args.Y, args.Delta + e.Delta);
					item.TotalTime = item.TotalTime + (DateTime.Now - lastMouseWheelMoveTime);
				} else {
					MouseWheel_EventBufferEntry newItem = new MouseWheel_EventBufferEntry ();
					newItem.MouseEventArgs = e;
					newItem.StartTime = DateTime.Now;
					newItem.TotalTime = DateTime.Now - lastMouseWheelMoveTime;
					Enqueue (newItem);
				}

				lastMouseWheelMoveTime = DateTime.Now;
			}
		}

		public void AddKeyDown (Keys keyCode, bool ctrl)
		{
			lock (this) {
				KeyStorage keyStorage;
				keyStorage = (KeyStorage)this.keyStateMap [keyCode];
				if (keyStorage != null) {
					// gestisce key repeating
					return;
				}

				keyStorage = new KeyStorage ();
				this.keyStateMap [keyCode] = keyStorage;

				EventBufferEntry newItem = new EventBufferEntry (EventBufferType.KEY_DOWN, new object[] { keyCode, ctrl });
				Enqueue (newItem);
			}
		}

		public void AddKeyUp (Keys keyCode)
		{
			lock (this) {
				// Removing the key lets the next AddKeyDown for it queue again; the KEY_UP entry
				// itself carries null arguments.
				this.keyStateMap.Remove (keyCode);

				EventBufferEntry newItem = new EventBufferEntry (EventBufferType.KEY_UP, null);
				Enqueue (newItem);
			}
		}

		public EventBufferEntry Next ()
		{
			lock (this) {
				// Returns null when the queue is empty, so callers can poll without checking Count
				// first.
				if (Count > 0) {
					EventBufferEntry entry = (EventBufferEntry)Dequeue ();
					return entry;
				} else {
					return null;
				}
			}
		}
	}

	/// <summary>
	/// Marks a key as held in keyStateMap; Time records when that press was first registered.
	/// </summary>
	class KeyStorage
	{
		public DateTime Time;

		public KeyStorage()
		{
			this.Time = DateTime.Now;
		}
	}
}
