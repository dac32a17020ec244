using System;
using System.Collections;

namespace com.elvanex.process
{
	/// <summary>
	/// Keeps every background process the program starts, so the thread monitor can list them.
	/// Processes register from the UI thread and from worker threads, so the list is locked.
	/// </summary>
	public class ThreadManager
	{
		protected ArrayList processes = new ArrayList();

		/// <summary>
		/// Raised after a process is added, on the thread that registered it; the sender is the
		/// process.
		/// </summary>
		public event EventHandler ThreadRegistered;

		public void RegisterThread(ProcessState process)
		{
			lock (processes)
			{
				processes.Add(process);
			}
			EventHandler handler = ThreadRegistered;
			if (handler != null)
				handler(process, EventArgs.Empty);
		}

		/// <summary>
		/// A copy of the registered processes in registration order.
		/// </summary>
		public ProcessState[] getProcesses()
		{
			lock (processes)
			{
				return (ProcessState[]) processes.ToArray(typeof(ProcessState));
			}
		}
	}
}
