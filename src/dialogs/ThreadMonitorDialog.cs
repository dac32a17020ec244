/*
 * Keeps a list view of a ThreadManager's processes current. Loading subscribes to new
 * registrations and adds each existing process, and addProcess gives each process one row and
 * subscribes to its state and log events. Each of the three event handlers goes through post,
 * which queues addProcess or updateProcess for the UI thread. Closing removes every subscription
 * and empties rows, so ThreadManager must be set before the window loads.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using com.elvanex.process;

namespace com.elvanex.dialogs
{
	/// <summary>
	/// Lists the processes registered with a ThreadManager: name, state and last message. The
	/// processes report on their own threads, so each report is passed to the UI thread with
	/// BeginInvoke (never Invoke: state events are raised while the process holds its lock).
	/// </summary>
	public class ThreadMonitorDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Button closeButton;

		protected ThreadManager threadManager = null;
		// process -> its row
		protected Hashtable rows = new Hashtable();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ThreadMonitorDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Set before Show(). The list is filled and the processes are listened to once the
		/// window loads.
		/// </summary>
		public ThreadManager ThreadManager
		{
			get
			{
				return threadManager;
			}
			set
			{
				threadManager = value;
			}
		}

		private void ThreadMonitorDialog_Load(object sender, System.EventArgs e)
		{
			if (threadManager == null)
				return;
			// Subscribing before reading the list means a process registered in between is still
			// seen; if both paths add it, the ContainsKey check in addProcess keeps one row.
			threadManager.ThreadRegistered += new EventHandler(processRegistered);
			ProcessState[] all = threadManager.getProcesses();
			for (int i = 0; i < all.Length; i++)
				addProcess(all[i]);
		}

		private void ThreadMonitorDialog_Closed(object sender, System.EventArgs e)
		{
			if (threadManager != null)
				threadManager.ThreadRegistered -= new EventHandler(processRegistered);
			foreach (ProcessState ps in rows.Keys)
			{
				ps.stateHandler -= new StateChangedEventHandler(processStateChanged);
				ps.logHandler -= new EventHandler(processLogged);
			}
			// Once rows is empty, an update already queued by BeginInvoke finds no row and does
			// nothing.
			rows.Clear();
		}

		// UI thread only.
		protected void addProcess(ProcessState ps)
		{
			if (rows.ContainsKey(ps))
				return;
			ListViewItem item = listView1.Items.Add(ps.DisplayName);
			// These two empty subitems make SubItems[1] and SubItems[2] exist for updateProcess;
			// SubItems[0] is the item's own text.
			item.SubItems.Add("");
			item.SubItems.Add("");
			rows.Add(ps, item);
			ps.stateHandler += new StateChangedEventHandler(processStateChanged);
			ps.logHandler += new EventHandler(processLogged);
			// Fills in the state and last message at once rather than waiting for the first event.
			updateProcess(ps);
		}

		// UI thread only.
		protected void updateProcess(ProcessState ps)
		{
			ListViewItem item = (ListViewItem) rows[ps];
			if (item == null)
				return;
			item.SubItems[0].Text = ps.DisplayName;
			item.SubItems[1].Text = ProcessState.getProcessStateName(ps.currentState);
			string message = ps.getLastMessage();
			item.SubItems[2].Text = message == null ? "" : message;
		}

		protected void post(Delegate method, ProcessState ps)
		{
			// BeginInvoke needs a window handle, so a report that arrives before the window loads
			// or after it is disposed is dropped.
			if (IsDisposed || !IsHandleCreated)
				return;
			try
			{
				BeginInvoke(method, new object[] {ps});
			}
			catch (InvalidOperationException)
			{
				// the window closed meanwhile
			}
		}

		/// <summary>
		/// Takes one ProcessState, matching the single-element argument array that post passes to
		/// BeginInvoke.
		/// </summary>
		protected delegate void ProcessMethod(ProcessState ps);

		private void processRegistered(object sender, EventArgs e)
		{
			// The cast expects the sender of ThreadRegistered to be the newly registered process.
			post(new ProcessMethod(addProcess), (ProcessState) sender);
		}

		private void processStateChanged(ProcessState sender, StateChangedEventArgs arg)
		{
			post(new ProcessMethod(updateProcess), sender);
		}

		private void processLogged(object sender, EventArgs e)
		{
			post(new ProcessMethod(updateProcess), (ProcessState) sender);
		}

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			// Closing raises Closed, whose handler removes the subscriptions.
			Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2,
																						this.columnHeader3});
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.Location = new System.Drawing.Point(8, 8);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(536, 304);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Process";
			this.columnHeader1.Width = 180;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "State";
			this.columnHeader2.Width = 80;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Last message";
			this.columnHeader3.Width = 270;
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Location = new System.Drawing.Point(469, 320);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// ThreadMonitorDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(552, 352);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.listView1);
			this.MinimizeBox = false;
			this.Name = "ThreadMonitorDialog";
			this.Text = "Thread Monitor";
			this.Load += new System.EventHandler(this.ThreadMonitorDialog_Load);
			this.Closed += new System.EventHandler(this.ThreadMonitorDialog_Closed);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
