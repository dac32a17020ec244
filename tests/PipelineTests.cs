using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.elvanex.dialogs;
using com.elvanex.geo;
using com.elvanex.import;
using com.elvanex.process;
using Xunit;

namespace com.elvanex.tests
{
	/// <summary>
	/// The pipeline works on the shared queue table with a background process of its own, and checks that nothing
	/// touches controls off their thread, a process-wide setting; so it runs alone, after the other tests.
	/// </summary>
	[CollectionDefinition("pipeline", DisableParallelization = true)]
	public class PipelineCollection
	{
	}

	/// <summary>
	/// Test helper: the Download Manager tab as DownLoadForm joins it (ThreadManager, startBackground), on a UI thread
	/// of its own that runs the message loop, with the items of all pipeline tests queued at once, so that one run of
	/// the background DataProcess serves them all.
	/// </summary>
	public class QueueFixture : IDisposable
	{
		public Form Form;
		public DownloadPanel Panel;
		public ThreadManager Threads = new ThreadManager();
		public ArrayList Changed = ArrayList.Synchronized(new ArrayList());
		readonly Thread ui;
		readonly string temp = DownloadTests.TempFile();
		readonly DateTime deadline = DateTime.Now.AddMinutes(9);
		readonly bool crossThreadChecks = Control.CheckForIllegalCrossThreadCalls;

		public QueueFixture()
		{
			// as .NET does under a debugger: a control touched off the thread that made it throws
			Control.CheckForIllegalCrossThreadCalls = true;
			GEODEFAULTS.setTempDir(temp);
			ManualResetEvent shown = new ManualResetEvent(false);
			ui = new Thread(() =>
			{
				Form = new Form();
				Panel = new DownloadPanel();
				Form.Controls.Add(Panel);
				Panel.ThreadManager = Threads;
				Panel.DataChanged += (s, a) => Changed.Add(a);
				Form.Shown += (s, a) => shown.Set();
				Application.Run(Form);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			shown.WaitOne();
			OnUi(() => Panel.startBackground());
			Queue("GSE1003");
			Queue(Path.GetFileName(NoSoftFile), "file://" + NoSoftFile, "unknown");
			Queue("GSE1001");
			Queue("GDS2001");
			Queue("GSE1002");
		}

		public static string NoSoftFile
		{
			get { return ParsingTests.Data("pipeline_table.txt"); }
		}

		/// <summary>Queues an accession as the panels' Retrieve buttons do.</summary>
		public bool Queue(string id)
		{
			return Queue(id, GEODEFAULTS.GetUrl(id), GEODEFAULTS.GetType(id));
		}

		public bool Queue(string id, string url, string type)
		{
			DownLoadItem dli = new DownLoadItem();
			dli.id = id;
			return OnUi(() => Panel.ConsumeDataItem(dli, new DictionaryEntry[] {
				new DictionaryEntry("url", url), new DictionaryEntry("type", type)}));
		}

		public T OnUi<T>(Func<T> f)
		{
			return (T)Form.Invoke(f);
		}

		public void OnUi(Action a)
		{
			Form.Invoke(a);
		}

		public ListView List
		{
			get { return Ui.Field<ListView>(Panel, "seriesList"); }
		}

		/// <summary>The ids in the list, top to bottom.</summary>
		public string[] Rows()
		{
			return OnUi(() =>
			{
				ArrayList ids = new ArrayList();
				foreach (ListViewItem i in List.Items)
					ids.Add(i.Tag.ToString());
				return (string[])ids.ToArray(typeof(string));
			});
		}

		public string RowText(string id)
		{
			return OnUi(() =>
			{
				foreach (ListViewItem i in List.Items)
					if (i.Tag.ToString().Equals(id))
						return i.SubItems[1].Text;
				return null;
			});
		}

		public void Select(params string[] ids)
		{
			OnUi(() =>
			{
				foreach (ListViewItem i in List.Items)
					i.Selected = Array.IndexOf(ids, i.Tag.ToString()) >= 0;
			});
		}

		public void Click(string button, params string[] ids)
		{
			Select(ids);
			OnUi(() => Ui.Click(Panel, button));
		}

		static readonly MethodInfo onDoubleClick = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);

		public void DoubleClick(string id)
		{
			Select(id);
			OnUi(() => onDoubleClick.Invoke(List, new object[] {EventArgs.Empty}));
		}

		/// <summary>
		/// Double-clicks the item's row without waiting, since it opens a modal dialog; waits for the dialog of type T
		/// and hands it to the test on the UI thread; then waits until the double-click has finished.
		/// </summary>
		public void DoubleClick<T>(string id, Action<T> answer) where T : Form
		{
			Select(id);
			IAsyncResult done = Form.BeginInvoke((Action)(() => onDoubleClick.Invoke(List, new object[] {EventArgs.Empty})));
			T dialog = null;
			WaitFor("a " + typeof(T).Name, () => (dialog = OnUi(() =>
			{
				foreach (Form f in Application.OpenForms)
					if (f is T && f.Visible)
						return (T)f;
				return null;
			})) != null);
			OnUi(() => answer(dialog));
			WaitFor("the double-click to finish", () => done.IsCompleted);
		}

		/// <summary>
		/// Waits for the item to reach the state in DownloadTable and for its row to show it (the event that sets the
		/// row also raises DataChanged); fails at once when the item fails instead.
		/// </summary>
		public DownLoadItem WaitFor(string id, DownLoadState state, bool paused, string row)
		{
			DownLoadItem dli = null;
			WaitFor(id + " " + state + " showing '" + row + "'", () =>
			{
				dli = DownLoadItem.getDownLoadItem(id);
				if (dli != null && dli.dstate == DownLoadState.FAILED && state != DownLoadState.FAILED)
					throw new Exception(id + " failed: " + dli.extraInfo + "\n" + Log());
				return dli != null && dli.dstate == state && dli.isPaused == paused && row == RowText(id);
			});
			return dli;
		}

		public void WaitFor(string what, Func<bool> done)
		{
			while (!done())
			{
				if (DateTime.Now > deadline)
					throw new TimeoutException("waiting for " + what + "\n" + Log());
				Thread.Sleep(200);
			}
		}

		/// <summary>The messages of every process started, for failure reports.</summary>
		public string Log()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (ProcessState ps in Threads.getProcesses())
				if (ps.getLog() != null)
					sb.Append(ps.DisplayName + " " + ps.currentState + ": " + string.Join(" | ", (string[])ps.getLog().ToArray(typeof(string))) + "\n");
			return sb.ToString();
		}

		public void Dispose()
		{
			foreach (ProcessState ps in Threads.getProcesses())
				ps.RequestAbort();
			OnUi(() => Form.Close());
			ui.Join(5000);
			Control.CheckForIllegalCrossThreadCalls = crossThreadChecks;
			Directory.Delete(temp, true);
		}
	}

	[Collection("pipeline")]
	public class PipelineTests : IClassFixture<QueueFixture>
	{
		readonly QueueFixture q;

		public PipelineTests(QueueFixture fixture)
		{
			q = fixture;
		}

		bool Heard(string id, DownLoadEventArg.MODE mode)
		{
			foreach (DownLoadEventArg a in q.Changed.ToArray())
				if (a.Item != null && a.Item.id == id && a.Item.dstate == DownLoadState.COMPLETE && a.CHANGETYPE == mode)
					return true;
			return false;
		}

		static int Count(string sql, string id)
		{
			return Db.Count(sql, "@id", id);
		}

		[Fact]
		public void SeriesGoesToCompleteWithGroupsLibrariesAndResultsAndQueuesItsPlatform()
		{
			q.WaitFor("GSE1001", DownLoadState.COMPLETE, false, "Completed");
			Assert.True(Heard("GSE1001", DownLoadEventArg.MODE.DATA));
			Assert.Equal(3, Count("select count(*) from LibraryInfo where libraryname like 'GSM1001_' and measure='VALUE' and iddbname=@id", "gpl101"));
			Assert.Equal(3, Count("select count(*) from Groups where source=@id and groupname='GSE1001-gpl101' and libraryid in (select id from LibraryInfo where libraryname like 'GSM1001_')", "GSE1001"));
			Assert.Equal(27, Db.Count("select count(*) from result where libraryid in (select id from LibraryInfo where libraryname like 'GSM1001_')"));
			Assert.Equal(-27.1, (double)Db.Scalar("select value from result where tagid='1001_at' and libraryid=(select id from LibraryInfo where libraryname='GSM10013')"));
			Assert.Empty(DownLoadItem.getMetaInformation("GSE1001"));

			// the platform the series uses has joined the queue (whatever stage it has reached since)
			Assert.NotNull(q.RowText("GPL101"));
			Assert.NotNull(DownLoadItem.getDownLoadItem("GPL101"));
		}

		[Fact]
		public void DatasetGoesToCompleteWithItsAndItsSubsetsGroupsLibrariesAndResults()
		{
			q.WaitFor("GDS2001", DownLoadState.COMPLETE, false, "Completed");
			Assert.True(Heard("GDS2001", DownLoadEventArg.MODE.DATA));
			Assert.Equal(3, Count("select count(*) from LibraryInfo where libraryname=@id and measure like 'GSM1001_'", "GDS2001"));
			Assert.Equal(3, Count("select count(*) from Groups where source=@id and groupname='GDS2001-GPL101'", "GDS2001"));
			// the control subset has two samples and gets a group; the heat shock subset has one
			Assert.Equal(2, Count("select count(*) from Groups where source=@id and groupname='GDS2001_1-GPL101' and libraryid in (select id from LibraryInfo where measure in ('GSM10011','GSM10012'))", "GDS2001_1"));
			string libraries = "select id from LibraryInfo where libraryname='GDS2001'";
			Assert.Equal(27, Db.Count("select count(*) from result where libraryid in (" + libraries + ")"));
			Assert.Equal(1650.2, (double)Db.Scalar("select value from result where tagid='1005_at' and libraryid in (" + libraries + " and measure='GSM10013')"));
		}

		[Fact]
		public void PlatformPausesForItsAnnotationColumnsAndLoadsTheChosenOnes()
		{
			q.WaitFor("GPL101", DownLoadState.PARSED, true, "Parsing information required");
			q.DoubleClick<PlatformSelectionDialog>("GPL101", d =>
			{
				// GB_ACC, which has a link, comes checked; the user adds Gene Symbol
				ListView columns = Ui.Field<ListView>(Ui.Field<PlatformSelectionPanel>(d, "platformSelectionPanel1"), "platformList");
				foreach (ListViewItem i in columns.Items)
					if (i.Text == "Gene Symbol")
						i.Checked = true;
				Ui.Click(d, "button2");
			});
			Assert.Equal(new string[] {"GB_ACC", "Gene Symbol"}, Array.ConvertAll(DownLoadItem.getMetaInformation("GPL101", "header"), e => (string)e.Value));
			q.WaitFor("GPL101", DownLoadState.COMPLETE, false, "Completed");
			Assert.True(Heard("GPL101", DownLoadEventArg.MODE.PLATFORM));

			Assert.Equal("Affymetrix GeneChip Human Stand-in Array SI-101", Db.Scalar("select description from databasedescriptions where iddbname='gpl101'"));
			// each chosen column links the platform's ids to a database of its own name
			string links = "select p.dbname from phenotyperelationships p, databasealias a where p.iddbname='gpl101' and p.dbname=a.iddbname and a.alias=@id";
			Assert.Equal(9, Count("select count(*) from (" + links + ")", "gb_acc"));
			Assert.Equal(8, Count("select count(*) from (" + links + ")", "gene symbol"));
			Assert.Equal(1, Db.Count("select count(*) from phenotyperelationships where iddbname='gpl101' and id='1005_at' and dbacc='DUSP1'"));
			// the old GenBank query address is stored as the newer one
			Assert.Equal("http://www.ncbi.nlm.nih.gov/entrez/query.fcgi?db=Nucleotide&cmd=Search&term=", Db.Scalar("select pre from urlref where dbname in (" + links + ")", "@id", "gb_acc"));
			Assert.Equal(8, Db.Count("select count(*) from tagdescription where dbname='gpl101'"));
			Assert.Equal("clusterin", Db.Scalar("select description from tagdescription where id='1006_at'"));
		}

		[Fact]
		public void SeriesWhoseSamplesNeedAChoicePausesAndLoadsTheChosenColumns()
		{
			q.WaitFor("GSE1002", DownLoadState.PARSED, true, "Parsing information required");
			q.DoubleClick<SeriesSelectionDialog>("GSE1002", d =>
			{
				// VALUE comes checked; the user adds the detection p-value of both samples
				ListView columns = Ui.Field<ListView>(Ui.Field<SeriesSelectionPanel>(d, "seriesSelectionPanel1"), "sampleList");
				foreach (ListViewItem i in columns.Items)
					if (i.Text == "DETECTION P-VALUE")
						i.Checked = true;
				Ui.Click(d, "button2");
			});
			q.WaitFor("GSE1002", DownLoadState.COMPLETE, false, "Completed");
			Assert.Equal(4, Count("select count(*) from LibraryInfo where libraryname like 'GSM1002_' and measure in ('VALUE','DETECTION P-VALUE') and iddbname=@id", "gpl102"));
			Assert.Equal(0, Db.Count("select count(*) from LibraryInfo where measure='ABS_CALL'"));
			Assert.Equal(4, Count("select count(*) from Groups where source=@id", "GSE1002"));
			Assert.Equal(24, Db.Count("select count(*) from result where libraryid in (select id from LibraryInfo where libraryname like 'GSM1002_')"));
			Assert.Equal(0.5627, (double)Db.Scalar("select value from result where tagid='92541_at' and libraryid=(select id from LibraryInfo where libraryname='GSM10021' and measure='DETECTION P-VALUE')"));
		}

		[Fact]
		public void FileThatIsNoSoftFilePausesForTheImportWizard()
		{
			string id = Path.GetFileName(QueueFixture.NoSoftFile);
			DownLoadItem dli = q.WaitFor(id, DownLoadState.DOWNLOADED, true, "Input required (file parsing)");
			Assert.Equal(File.ReadAllText(QueueFixture.NoSoftFile), File.ReadAllText(dli.extraInfo));
			string fileName = null;
			object firstLine = null;
			q.DoubleClick<ImportForm>(id, f =>
			{
				fileName = f.FileName;
				firstLine = Ui.Field<ListBox>(f, "listBox1").Items[0];
				Ui.Click(f, "button3");
			});
			Assert.Equal(dli.extraInfo, fileName);
			Assert.Equal("Gene\tLiver\tBrain", firstLine);
			// cancelling the wizard leaves the item waiting for it, until its file is gone
			Assert.True(DownLoadItem.getDownLoadItem(id).isPaused);
			File.Delete(dli.extraInfo);
			q.DoubleClick(id);
			Assert.Equal("Failed: Restart required as temp file has been deleted", q.RowText(id));
			Assert.Equal(DownLoadState.FAILED, DownLoadItem.getDownLoadItem(id).dstate);
		}

		[Fact]
		public void UnknownAccessionFailsWithItsReasonShown()
		{
			// the reason is the retrieving process's last message
			DownLoadItem dli = q.WaitFor("GSE1003", DownLoadState.FAILED, false, "Failed: Network Error");
			Assert.Equal("Network Error", dli.extraInfo);
		}

		[Fact]
		public void QueueIsReorderedStoppedRetriedAndDeleted()
		{
			string a = "GSE7101", b = "GSE7102", c = "GSE7103";
			foreach (string id in new string[] {a, b, c})
				Assert.True(q.Queue(id));
			Assert.False(q.Queue(a));

			// stopped items stay in the queue and are not worked on, even at the top
			q.Click("abortButton", a, b, c);
			foreach (string id in new string[] {a, b, c})
			{
				Assert.Equal(DownLoadState.ABORTED, DownLoadItem.getDownLoadItem(id).dstate);
				Assert.Equal("Aborted", q.RowText(id));
			}

			q.Click("topButton", c);
			Assert.Equal(c, q.Rows()[0]);
			AssertListInPriorityOrder();
			// moving the top item to the top again changes nothing, and hands its connection back each time
			int inUse = Db.ConnectionsInUse();
			for (int i = 0; i < 20; i++)
				q.Click("topButton", c);
			Assert.Equal(c, q.Rows()[0]);
			Assert.True(Db.ConnectionsInUse() < inUse + 10, "connections kept by the queue moves");
			// so does moving an item outside the ordering (priority 0) to the bottom
			Db.Scalar("update DownloadTable set priority=0 where id=@id", "@id", c);
			for (int i = 0; i < 20; i++)
				q.Click("bottomButton", c);
			Assert.True(Db.ConnectionsInUse() < inUse + 10, "connections kept by the queue moves");
			Db.Scalar("update DownloadTable set priority=(select max(priority)+1 from DownloadTable) where id=@id", "@id", c);
			q.Click("topButton", c);

			int count = q.Rows().Length;
			q.Click("bottomButton", a);
			Assert.Equal(count - 1, Array.IndexOf(q.Rows(), a));
			AssertListInPriorityOrder();

			int place = Array.IndexOf(q.Rows(), b);
			string above = q.Rows()[place - 1];
			q.Click("upButton", b);
			Assert.Equal(new string[] {b, above}, new string[] {q.Rows()[place - 1], q.Rows()[place]});
			AssertListInPriorityOrder();
			q.Click("downButton", b);
			Assert.Equal(new string[] {above, b}, new string[] {q.Rows()[place - 1], q.Rows()[place]});
			AssertListInPriorityOrder();

			// a retried item is worked on again, first when it is moved to the top
			q.Click("restartButton", a);
			Assert.Equal("Awaiting Processing", q.RowText(a));
			q.Click("topButton", a);
			q.WaitFor(a, DownLoadState.FAILED, false, "Failed: Network Error");

			Assert.Equal(DownLoadState.ABORTED, DownLoadItem.getDownLoadItem(c).dstate);

			// deleting tells the other tabs, with no item
			q.Changed.Clear();
			q.Click("deleteButton", a, b, c);
			foreach (string id in new string[] {a, b, c})
			{
				Assert.Null(q.RowText(id));
				Assert.Null(DownLoadItem.getDownLoadItem(id));
				Assert.Empty(DownLoadItem.getMetaInformation(id));
			}
			Assert.Contains(q.Changed.ToArray(), e => ((DownLoadEventArg)e).Item == null);
		}

		[Fact]
		public void StopEndsTheDownloadUnderWay()
		{
			// a server on loopback that takes the connection and never answers
			TcpListener stalled = new TcpListener(IPAddress.Loopback, 0);
			stalled.Start();
			Socket s = null;
			try
			{
				string id = "GSE7104";
				Assert.True(q.Queue(id, "http://127.0.0.1:" + ((IPEndPoint)stalled.LocalEndpoint).Port + "/" + id, "sample"));
				q.Click("topButton", id);
				q.WaitFor("the download of " + id, () => stalled.Pending());
				s = stalled.AcceptSocket();

				q.Click("abortButton", id);
				Assert.Equal(DownLoadState.ABORTED, DownLoadItem.getDownLoadItem(id).dstate);
				Assert.Equal("Aborted", q.RowText(id));
				// no stage works on it any more, so the queue goes on
				Assert.False(Ui.Field<DataProcess>(q.Panel, "dp").AbortItem(id));
			}
			finally
			{
				if (s != null)
					s.Close();
				stalled.Stop();
			}
		}

		/// <summary>The list shows the queue in the order DownloadTable's priorities give.</summary>
		void AssertListInPriorityOrder()
		{
			Hashtable priority = new Hashtable();
			System.Data.SqlClient.SqlConnection c = com.elvanex.util.DatabasePool.checkOut();
			try
			{
				System.Data.SqlClient.SqlDataReader r = new System.Data.SqlClient.SqlCommand("select id,priority from Downloadtable", c).ExecuteReader();
				while (r.Read())
					priority[r.GetString(0)] = r.GetInt32(1);
				r.Close();
			}
			finally
			{
				com.elvanex.util.DatabasePool.checkIn(c);
			}
			int last = int.MaxValue;
			foreach (string id in q.Rows())
			{
				if (priority[id] == null)
					continue;
				Assert.True((int)priority[id] < last, id + " is out of order");
				last = (int)priority[id];
			}
		}
	}
}
