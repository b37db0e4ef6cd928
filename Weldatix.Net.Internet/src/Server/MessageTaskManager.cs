/*
 * Keeps the server's per-connection tasks in two lists: active tasks, which Tick closes after more
 * than 60 seconds without traffic, and permanent tasks, which Tick leaves alone. Add creates a
 * task for a new connection and calls its Init; when a task reports it became permanent, it moves
 * from the active list to the permanent list. Send delivers a message to the tasks a filter picks,
 * ConnectionClosed closes and removes the task bound to a connection, and End closes all of them.
 * Most accesses lock on the list they touch.
 */
using System;
using System.Collections;
using log4net;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Server
{
	public class MessageTaskManager
	{
		protected static ILog log = LogManager.GetLogger("MessageTaskManager");
		private MessageServer messageServer;
		private ArrayList activeTaskThreadList;
		private ArrayList permanentTaskThreadList;
		public int ActiveCount { get { return activeTaskThreadList.Count; } }
		public int PermanentCount { get { return permanentTaskThreadList.Count; } }
        public IEnumerator ActiveTaskThreadList { get { return activeTaskThreadList.GetEnumerator(); } }
        public event EventHandler ActiveChanged;
        /// <summary>
        /// Scratch list for Tick, cleared at the start of each call; it lets expired tasks be
        /// removed after the enumeration of the active list, since removing during a foreach would
        /// break the ArrayList enumerator.
        /// </summary>
        private ArrayList toRemove = new ArrayList();
        public MessageTaskManager(MessageServer messageServer)
		{
            this.activeTaskThreadList = new ArrayList();
            this.permanentTaskThreadList = new ArrayList();
            this.messageServer = messageServer;
		}

		/// <summary>
		/// Start the manager
		/// </summary>
		public void Start()
		{
		}

		/// <summary>
		/// Timer Tick handler for disconnect older task
		/// </summary>
		/// <param name="now"></param>
		public void Tick(DateTime now)
		{
            toRemove.Clear();
            lock (this.activeTaskThreadList)
            {
                // Example: at 12:01:05 a task last heard from at 12:00:04 is 61 s old and is
                // closed; one last heard from at 12:00:05, exactly 60 s, stays.
                foreach (MessageTask task in activeTaskThreadList)
                    if (now.Subtract(task.LastReceived).TotalSeconds > 60)
                        toRemove.Add(task);
                foreach (MessageTask task in toRemove)
                {
                    task.Close();
                    activeTaskThreadList.Remove(task);
                    // Each expired task is closed, unlisted and reported to the engine while the
                    // active list lock is still held.
                    this.messageServer.Engine.FireTaskRemoved(task);
                }
            }
		}

        
        /// <summary>
        /// End the manager cleaning all it session
        /// </summary>
        public void End()
        {
            lock (this.activeTaskThreadList)
            {
                // Iterates a ToArray copy, so the list may change during task.Close without
                // breaking the loop; the lock can be re-entered by this same thread.
                foreach (MessageTask task in activeTaskThreadList.ToArray())
                {
                    task.Close();
                }
                activeTaskThreadList.Clear();
            }

            lock (this.permanentTaskThreadList)
            {
                foreach (MessageTask task in this.permanentTaskThreadList.ToArray())
                {
                    task.Close();
                }
                permanentTaskThreadList.Clear();
            }

        }

        public MessageTask Add(MessageConnection conn)
        {
            lock (this.activeTaskThreadList)
            {
                // The task is subscribed and listed before Init, so a switch to permanent raised
                // during Init finds it in the active list and moves it; the lock is re-entrant for
                // this thread.
                MessageTask task = new MessageTask(messageServer, conn);
                task.IsPermanentChanged += new EventHandler(task_IsPermanentChanged);
                activeTaskThreadList.Add(task);
                task.Init();
                return task;
            }
        }

        /// <summary>
        /// onlyPermanent skips the active list; permanent tasks are always checked. Example: with a
        /// filter true for every task and onlyPermanent false, each active task and then each
        /// permanent task gets msg once. Any exception, from the filter or a send, is logged and
        /// ends the loop for the remaining tasks.
        /// </summary>
        public void Send(NetMessage msg, MessageTaskManagerFindHandler findHandler, bool onlyPermanent)
        {
            try
            {
                if (!onlyPermanent)
                {
                    lock (this.activeTaskThreadList)
                    {
                        foreach (MessageTask task in activeTaskThreadList)
                        {
                            if (findHandler(this, task))
                                task.Send(msg);
                        }
                    }
                }
                lock (this.permanentTaskThreadList)
                {
                    foreach (MessageTask task in this.permanentTaskThreadList)
                    {
                        if (findHandler(this, task))
                            task.Send(msg);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }

        }

        /// <summary>
        /// Only a switch to permanent is handled; a task that turns non-permanent stays where it
        /// is. ActiveChanged fires after the move.
        /// </summary>
        private void task_IsPermanentChanged(object sender, EventArgs e)
        {
            MessageTask task = sender as MessageTask;
            if (task.IsPermanent)
            {
                lock (this.activeTaskThreadList)
                {
                    // The two locks are taken one after the other, never together, so for a moment
                    // the task is in neither list.
                    activeTaskThreadList.Remove(task);
                }
                lock (this.permanentTaskThreadList)
                {
                    permanentTaskThreadList.Add(task);
                }
                if (ActiveChanged != null)
                    ActiveChanged(this, e);
            }
        }

        /// <summary>
        /// Searches active tasks, then permanent ones, for the task bound to conn; it closes,
        /// removes and returns it, or returns null if none matches. Returning right after Remove
        /// keeps the changed list from being enumerated further.
        /// </summary>
        public MessageTask ConnectionClosed(MessageConnection conn)
        {
            lock (this.activeTaskThreadList)
            {
                foreach (MessageTask task in activeTaskThreadList)
                {
                    if (task.Connection == conn)
                    {
                        task.Close();
                        activeTaskThreadList.Remove(task);
                        return task;
                    }
                }
            }
            lock (this.permanentTaskThreadList)
            {
                foreach (MessageTask task in this.permanentTaskThreadList)
                {
                    if (task.Connection == conn)
                    {
                        task.Close();
                        this.permanentTaskThreadList.Remove(task);
                        return task;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search by Id without taking the list lock; an unknown Id throws a plain Exception
        /// rather than returning null.
        /// </summary>
        public MessageTask GetActiveTask(int Id)
        {
            MessageTask task = null;
            foreach (MessageTask t in activeTaskThreadList)
                if (t.Id == Id)
                {
                    task = t;
                    break;
                }
            if (task == null)
                throw new Exception("Wrong session id");
            return task;
        }
        /// <summary>
        /// Removes before closing, without the list lock and without the engine's TaskRemoved
        /// notification that Tick raises.
        /// </summary>
        public void DropActiveTask(MessageTask task)
        {
            this.activeTaskThreadList.Remove(task);
            task.Close();
        }
    }
}
