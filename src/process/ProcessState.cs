using System;
using System.Collections;
using System.Collections.Generic;

namespace com.elvanex.process
{
    /// <summary>
    /// Order matters only for display. Started is the initial state, Running is set once the thread
    /// is alive, and Stopped, Aborted and Failed are the end states.
    /// </summary>
    public enum States { Started, Running, Stopped, Aborted, Failed };
    /// <summary>
    /// A delegate that represents event handlers able to listen to a ProcessState object for state change events.
    /// </summary>
    public delegate void StateChangedEventHandler(ProcessState sender, StateChangedEventArgs arg);

    /// <summary>
    /// Base class for the program's background processes: a thread, a state that listeners observe, and a log of
    /// readable messages.
    /// </summary>
    [Serializable]
    public class ProcessState
    {

        public string DisplayName = "Unknown process";
        public string Id = "General";
        /// <summary>
        /// The current state of the process. 
        /// </summary>
        public States currentState;
        public String Details = "";
        /// <summary>
        /// The thread associated with the process
        /// </summary>
        /// 
        [NonSerialized]
        public System.Threading.Thread AssociatedThread;

        /// <summary>
        /// Raised on every change of currentState.
        /// </summary>
        public event StateChangedEventHandler stateHandler;

        /// <summary>
        /// Object for communication of readable messages
        /// </summary>
        public event EventHandler logHandler;

        /// <summary>
        /// Remove all event delegates so we can kill this process properly
        /// </summary>
        public virtual void removeEvents()
        {
            // Clearing both events drops this object's references to its listeners, so they no
            // longer receive state or log notifications.
            stateHandler = null;
            logHandler = null;
        }

        /// <summary>
        /// A message log for diagnotics purpose and/or to provide
        /// user feedback, such as in a progress bar
        /// This is transient data, it is lost when the process is serialized
        /// </summary>
        [NonSerialized]
        protected ArrayList messageLog;

        /// <summary>
        /// Get the last message set by the process
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/>
        /// </returns>
        public string getLastMessage() {
            // Returns null when nothing was logged, and also after deserialization, because
            // messageLog is not serialized.
            if (messageLog == null || messageLog.Count == 0)
                return null;
            return (string)messageLog[messageLog.Count - 1];
        }
        
        public ArrayList getLog() {
            return messageLog;
        }
        
        /// <summary>
        /// The log is created on first use because it is transient and may be null after
        /// deserialization.
        /// </summary>
        public void addMessage(string message) {
            if (messageLog == null)
                messageLog = new ArrayList();
            messageLog.Add(message);
            // Keeps only the newest 1000 entries. At 1001 entries x is 1, so entries 1 to 1000 are
            // kept and the oldest is dropped.
            if (messageLog.Count > 1000) {
                int first = messageLog.Count - 1000;
                ArrayList newest = new ArrayList();
                newest.AddRange(messageLog.GetRange(first,1000));
                messageLog = newest; //rid ourself of the old entries
                
            }
            // Listeners are notified after trimming, so getLastMessage returns the message just
            // added.
            if (logHandler != null)
                logHandler(this, EventArgs.Empty);
        }
        
        public static string getProcessStateName(States ps){
            if (ps == States.Aborted)
                return "Aborted";
            if (ps == States.Failed)
                return "Failed";
            if (ps == States.Running)
                return "Running";
            if (ps == States.Started)
                return "Started";
            // A normal finish is reported as Stopped, so users see it as "Completed".
            if (ps == States.Stopped)
                return "Completed";
            return "Unknown";
        }
        /// <summary>
        /// The date this process was created
        /// </summary>
        public DateTime creationDate;

        /// <summary>
        /// The last time the state of this process changed
        /// </summary>
        public DateTime touchDate;

        public ProcessState()
        {
            // A new process always begins in Started. RequestStart acts only from this state, so
            // this path starts the thread at most once.
            currentState = States.Started;
            creationDate = DateTime.Now;
        }

        /// <summary>
        /// Requests that the process kill itself. Note that this process may be already terminated,
        /// for instance when it finished its work before the user asked to stop it.
        /// </summary>
        public virtual void RequestAbort()
        {
            // Only a live process can be aborted. On a Stopped, Aborted or Failed process this
            // call does nothing.
            if (currentState == States.Running || currentState == States.Started)
                ChangeState(States.Aborted);
        }

        /// <summary>
        /// Requests the process to start.
        /// </summary>
        public void RequestStart()
        {
            if (currentState == States.Started)
            {
                ChangeState(States.Running);
            }

        }


        /// <summary>
        /// The ChangeState method allows a change in the visible state of a system controlling process.
        /// </summary>
        /// <param name ="toState">the new state of the process</param>
        protected void ChangeState(States toState)
        {
            // State changes are serialized on this object. Handlers run while the lock is held, so
            // a handler must not wait for another thread that calls ChangeState on the same
            // process.
            lock (this)
            {
                // Requesting the current state again raises no event and leaves touchDate
                // unchanged.
                if (toState == currentState) return;
                touchDate = System.DateTime.Now;
                if (toState == States.Running)
                {
                    try
                    {
                        if (AssociatedThread != null)
                            AssociatedThread.Start();
                        // Running is announced only after the thread reports alive (or has already
                        // finished its work), polling once per second.
                        while (AssociatedThread != null && !AssociatedThread.IsAlive && (AssociatedThread.ThreadState & System.Threading.ThreadState.Stopped) == 0)
                            System.Threading.Thread.Sleep(1000);
                        System.Threading.Thread.Sleep(0);
                        States oldState = currentState;
                        currentState = States.Running;
                        if (stateHandler != null)
                            stateHandler(this, new StateChangedEventArgs(oldState, currentState));
                    }
                    catch (Exception)
                    {
                        // Any exception while starting the thread ends in Failed, and the event
                        // carries the state it came from.
                        States oldState = currentState;
                        currentState = States.Failed;
                        if (stateHandler != null)
                            stateHandler(this, new StateChangedEventArgs(oldState, currentState));
                    }

                }
                else if (toState == States.Stopped)
                {
                    States oldState = currentState;
                    currentState = States.Stopped;
                    if (stateHandler != null)
                        stateHandler(this, new StateChangedEventArgs(oldState, currentState));
                }
                else if (toState == States.Aborted)
                {
                    try
                    {
                        // Abort raises ThreadAbortException in the worker. If the worker aborts
                        // itself, the exception lands here and the process is reported Failed
                        // instead.
                        if (AssociatedThread != null)
                            AssociatedThread.Abort();
                        System.Threading.Thread.Sleep(0);
                        States oldState = currentState;
                        currentState = States.Aborted;
                        if (stateHandler != null)
                            stateHandler(this, new StateChangedEventArgs(oldState, currentState));

                    }
                    catch (Exception)
                    {

                        States oldState = currentState;
                        currentState = States.Failed;
                        if (stateHandler != null)
                            stateHandler(this, new StateChangedEventArgs(oldState, currentState));

                    }

                }
                else if (toState == States.Failed)
                {
                    try
                    {
                        // When the worker reports its own failure it must not abort itself. Only
                        // another thread aborts it, and only if an abort is not already pending.
                        if (System.Threading.Thread.CurrentThread != AssociatedThread) {
                            System.Threading.Thread.Sleep(0);
                            try {
                                if (AssociatedThread != null && AssociatedThread.ThreadState != System.Threading.ThreadState.AbortRequested)
                                    AssociatedThread.Abort();
                            } catch (System.Threading.ThreadAbortException taberr) {
                                System.Console.WriteLine(taberr);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);

                    }
                    // Failed is set and announced whatever happened with the abort above.
                    States oldState = currentState;
                    currentState = States.Failed;
                    if (stateHandler != null) {
                        stateHandler(this, new StateChangedEventArgs(oldState, currentState));
                    }
                }
            }
        }
    }
}
