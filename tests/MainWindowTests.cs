using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using com.elvanex.geo;
using com.elvanex.process;
using com.elvanex.util;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace com.elvanex.tests
{
	/// <summary>
	/// The main window's tabs, driven through the panels of a real DownLoadForm, joined as its
	/// constructor joins them (download queue handed to the GEO tabs, DataChanged between tabs).
	/// </summary>
	[Collection("database")]
	public class MainWindowTests
	{
		/// <summary>
		/// Opens the main window as Main does, answering No to the maintenance question. Waits for
		/// its GEO cache sweep, then stops its other background processes (queue, descriptions,
		/// maintenance), which would otherwise work on the shared database during the run.
		/// </summary>
		static DownLoadForm Open()
		{
			string temp = GEODEFAULTS.getTempDir();
			DownLoadForm form;
			using (OnDialog("MessageBox", "Database Check", delegate(Form f) { Button(f, "No").PerformClick(); }))
				form = new DownLoadForm();
			GEODEFAULTS.setTempDir(temp);
			foreach (ProcessState p in Ui.Field<ThreadManager>(form, "threadManager").getProcesses())
			{
				Thread t = p.AssociatedThread;
				if (p is GEOBrowserProcess)
				{
					// its state turns Stopped before the tab reloads it triggers have run
					Until(delegate { return !t.IsAlive; });
					continue;
				}
				// aborted only while asleep between passes, never inside a pooled connection's use
				int asleep = 0;
				Until(delegate
				{
					asleep = (t.ThreadState & ThreadState.WaitSleepJoin) != 0 ? asleep + 1 : 0;
					return asleep == 3;
				});
				p.RequestAbort();
			}
			return form;
		}

		/// <summary>
		/// Answers the first dialog of this thread whose type name and title contain name and title,
		/// from a timer that ticks inside its modal loop; a dialog the answer leaves open is closed
		/// with OK.
		/// </summary>
		static Timer OnDialog(string name, string title, Action<Form> answer)
		{
			// Mono hands a timer started on a thread without a message queue to the next thread
			// that makes one; DoEvents makes this thread's queue first.
			Application.DoEvents();
			Timer t = new Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
				{
					if (f.Visible && !f.InvokeRequired && f.GetType().Name.Contains(name) && f.Text.Contains(title))
					{
						t.Stop();
						answer(f);
						if (f.Visible)
							f.DialogResult = DialogResult.OK;
					}
				}
			};
			t.Start();
			return t;
		}

		static Button Button(Form f, string text)
		{
			foreach (Control c in f.Controls)
				if (c is Button && c.Text == text)
					return (Button)c;
			throw new ArgumentException(text);
		}

		static void Until(Func<bool> done)
		{
			for (int i = 0; i < 300 && !done(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}
		}

		static void Sql(string sql)
		{
			Db.Scalar(sql);
		}

		static void Sample(int id, string group, string series)
		{
			Sql("insert into LibraryInfo values (" + id + ",'s" + id + "','sample','sp" + series + "','gpl" + series + "','VALUE','')");
			Sql("insert into Groups values ('" + group + "'," + id + ",'" + group + " title','" + series + "','gpl" + series + "')");
		}

		static void Cache(string id, string type)
		{
			Sql("insert into GEOSeriesLogCache values ('" + id + "','" + type + "','" + id + "','f','f','f','" + id + " title','',0,'','')");
		}

		static ListViewItem Item(ListView list, object key)
		{
			foreach (ListViewItem item in list.Items)
				if (key.Equals(item.Tag) || key.Equals(item.Text))
					return item;
			return null;
		}

		static ListView List(DownLoadForm form, string panel, string list)
		{
			return Ui.Field<ListView>(Ui.Field<Control>(form, panel), list);
		}

		static void Select(ListView list, object key)
		{
			// Mono keeps no selection for a list without a window handle
			Assert.NotEqual(IntPtr.Zero, list.Handle);
			Item(list, key).Selected = true;
		}

		[Fact]
		public void StartUpDropsCompletedQueueRowsAndRequeuesStartedOnes()
		{
			Sql("insert into Downloadtable values ('GSE8811','N',3,0,'')");
			Sql("insert into GEOMetaInformation values ('GSE8811','url','ftp://x/GSE8811')");
			Sql("insert into Downloadtable values ('GSE8812','Y',8,0,'')");
			Sql("insert into GEOMetaInformation values ('GSE8812','url','ftp://x/GSE8812')");
			// a truncated proxy settings file keeps what it holds, and the program starts
			using (Stream proxy = File.Create("proxy.ser"))
				new BinaryFormatter().Serialize(proxy, true);

			DownLoadForm form;
			try
			{
				form = Open();
			}
			finally
			{
				File.Delete("proxy.ser");
			}
			Assert.True(Ui.Field<DownloadPanel>(form, "downloadPanel1").UseProxy);
			Assert.Equal(0, Db.Count("select count(*) from Downloadtable where id='GSE8811'"));
			Assert.Equal(0, Db.Count("select count(*) from GEOMetaInformation where id='GSE8811'"));
			Assert.Equal(0, Db.Scalar("select state from Downloadtable where id='GSE8812'"));
			Assert.Equal(1, Db.Count("select count(*) from GEOMetaInformation where id='GSE8812'"));
			// the queue tab reads the queue after the clean-up
			Hashtable queued = Ui.Field<DownloadPanel>(form, "downloadPanel1").getDataItems();
			Assert.False(queued.ContainsKey("GSE8811"));
			Assert.Equal(DownLoadState.NONE, ((DownLoadItem)queued["GSE8812"]).dstate);
			DownLoadItem.removeDownLoadItem("GSE8812");
			DownLoadItem.removeAllMetaInformation("GSE8812");
		}

		[Fact]
		public void GeoDataTabListsSeriesWithGroupsAsLocalAndTheRestAsInGeo()
		{
			Cache("GSE8821", "series");
			Sample(882101, "mw_8821", "GSE8821");
			// stale flags: the tab recomputes them from Groups
			Sql("insert into GEOSeriesLogCache values ('GSE8822','series','GSE8822','f','f','t','','',3,'','')");
			Cache("GDS8823", "dataset");
			// two new samples of a local series: it is marked once
			Sql("insert into GEOSeriesLogCache (seriesid,reltype,acc,newflag,isDirty,priorityflag) values ('GSE8821','sample','GSM88211','f','t','t')");
			Sql("insert into GEOSeriesLogCache (seriesid,reltype,acc,newflag,isDirty,priorityflag) values ('GSE8821','sample','GSM88212','f','t','t')");

			DownLoadForm form = Open();
			ListView local = List(form, "groupEditPanel1", "retrievedList");
			ListView inGeo = List(form, "groupEditPanel1", "noneRetrievedList");
			Assert.Equal("mw_8821 title", Item(local, "GSE8821").SubItems[1].Text);
			Assert.Equal(Color.AliceBlue, Item(local, "GSE8821").BackColor);
			Assert.Null(Item(inGeo, "GSE8821"));
			Assert.Equal("3", Item(inGeo, "GSE8822").SubItems[3].Text);
			Assert.NotNull(Item(inGeo, "GDS8823"));
			Assert.Null(Item(local, "GSE8822"));
			// the first click on No Samples sorts the list by number, smallest first (Mono sorts only a list with a window handle)
			Assert.NotEqual(IntPtr.Zero, inGeo.Handle);
			typeof(ListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(inGeo, new object[] {new ColumnClickEventArgs(3)});
			Assert.True(inGeo.Items.IndexOf(Item(inGeo, "GDS8823")) < inGeo.Items.IndexOf(Item(inGeo, "GSE8822")));
		}

		[Fact]
		public void GeoDataRetrieveQueuesSelectedSeriesWithUrlAndType()
		{
			Cache("GSE8831", "series");
			DownLoadForm form = Open();
			Control panel = Ui.Field<Control>(form, "groupEditPanel1");
			ListView inGeo = List(form, "groupEditPanel1", "noneRetrievedList");
			Select(inGeo, "GSE8831");
			Ui.Click(panel, "retrieveButton");

			Assert.True(Ui.Field<DownloadPanel>(form, "downloadPanel1").getDataItems().ContainsKey("GSE8831"));
			Assert.Equal(DownLoadState.NONE, DownLoadItem.getDownLoadItem("GSE8831").dstate);
			Assert.Equal("ftp://ftp.ncbi.nih.gov/pub/geo/data/geo/by_series/GSE8831/GSE8831_family.soft.gz",
				DownLoadItem.getMetaInformation("GSE8831", "url")[0].Value);
			Assert.Equal("sample", DownLoadItem.getMetaInformation("GSE8831", "type")[0].Value);
			Assert.Equal(Color.CadetBlue, Item(inGeo, "GSE8831").SubItems[1].BackColor);
			DownLoadItem.removeDownLoadItem("GSE8831");
			DownLoadItem.removeAllMetaInformation("GSE8831");
		}

		[Fact]
		public void GeoDataRemoveDeletesTheSeriesGroupsAndRefreshesDataTab()
		{
			Cache("GSE8841", "series");
			Sample(884101, "mw_8841", "GSE8841");
			Sample(884102, "mw_8841", "GSE8841");
			Sample(884201, "mw_8842", "GSE8842");
			DownLoadForm form = Open();
			ListView local = List(form, "groupEditPanel1", "retrievedList");
			ListView inGeo = List(form, "groupEditPanel1", "noneRetrievedList");
			ListView data = List(form, "databaseManagerPanel1", "groupList");
			Assert.NotNull(Item(data, "mw_8841"));

			Select(local, "GSE8841");
			Ui.Click(Ui.Field<Control>(form, "groupEditPanel1"), "button2");
			Assert.Equal(0, Db.Count("select count(*) from Groups where source='GSE8841'"));
			Assert.Equal(0, Db.Count("select count(*) from LibraryInfo where id in (884101,884102)"));
			Assert.Equal(1, Db.Count("select count(*) from Groups where groupname='mw_8842'"));
			Assert.Null(Item(data, "mw_8841"));
			Until(delegate { return Item(inGeo, "GSE8841") != null && Item(local, "GSE8841") == null; });
			Assert.NotNull(Item(inGeo, "GSE8841"));
			Assert.Null(Item(local, "GSE8841"));
		}

		[Fact]
		public void DataTabCopyMakesANewGroupOfTheSameSamples()
		{
			Sample(885101, "mw_8851", "GSE8851");
			Sample(885102, "mw_8851", "GSE8851");
			DownLoadForm form = Open();
			ListView data = List(form, "databaseManagerPanel1", "groupList");
			Select(data, "mw_8851");
			Ui.Click(Ui.Field<Control>(form, "databaseManagerPanel1"), "copyButton");

			string copy = "group" + DatabasePool.getMaxCount("group");
			Assert.Equal(2, Db.Count("select count(*) from Groups where groupname='" + copy +
				"' and source='GSE8851' and libraryid in (885101,885102)"));
			Assert.Equal("2", Item(data, copy).SubItems[3].Text);
			Assert.Equal(2, Db.Count("select count(*) from Groups where groupname='mw_8851'"));
		}

		[Fact]
		public void DataTabDeleteKeepsSharedSamplesUnlessAskedToDeleteThem()
		{
			Sample(886101, "mw_8861", "GSE8861");
			Sample(886102, "mw_8861", "GSE8861");
			Sql("insert into Groups values ('mw_8862',886102,'shared','GSE8861','gplGSE8861')");
			Sample(886301, "mw_8863", "GSE8863");
			Sql("insert into Groups values ('mw_8864',886301,'shared','GSE8863','gplGSE8863')");
			DownLoadForm form = Open();
			Control panel = Ui.Field<Control>(form, "databaseManagerPanel1");
			ListView data = List(form, "databaseManagerPanel1", "groupList");

			// as .NET does under a debugger: the delete thread may touch no control itself
			Assert.NotEqual(IntPtr.Zero, panel.Handle);
			bool checks = Control.CheckForIllegalCrossThreadCalls;
			Control.CheckForIllegalCrossThreadCalls = true;
			try
			{
				foreach (string group in new string[] {"mw_8861", "mw_8863"})
				{
					bool all = group == "mw_8863";
					data.SelectedItems.Clear();
					Select(data, group);
					using (OnDialog("CheckBoxDialog", "Confirm Delete", delegate(Form f) { Ui.Field<CheckBox>(f, "checkBox1").Checked = all; }))
						Ui.Click(panel, "deleteButton");
					Until(delegate { return panel.Enabled; });
					Assert.Equal("Deleted the series", Ui.Field<Label>(panel, "MessageLabel").Text);
					Assert.Null(Item(data, group));
				}
			}
			finally
			{
				Control.CheckForIllegalCrossThreadCalls = checks;
			}
			Assert.Equal(0, Db.Count("select count(*) from Groups where groupname='mw_8861'"));
			Assert.Equal(0, Db.Count("select count(*) from LibraryInfo where id=886101"));
			Assert.Equal(1, Db.Count("select count(*) from LibraryInfo where id=886102"));
			Assert.Equal(1, Db.Count("select count(*) from Groups where groupname='mw_8862'"));
			// with the box ticked the shared sample goes, and with it the other group's link
			Assert.Equal(0, Db.Count("select count(*) from LibraryInfo where id=886301"));
			Assert.Equal(0, Db.Count("select count(*) from Groups where libraryid=886301"));
		}

		[Fact]
		public void DataTabEditReplacesTheGroupsSamplesWithTheChosenOnes()
		{
			Sample(887101, "mw_8871", "GSE8871");
			Sql("insert into LibraryInfo values (887102,'s887102','sample','spGSE8871','gplGSE8871','VALUE','')");
			Sql("insert into LibraryInfo values (887103,'s887103','sample','spGSE8871','gplOther','VALUE','')");
			Sql("insert into LibraryInfo values (887201,null,'sample','spGSE8872','gplGSE8872','VALUE','')");
			Sql("insert into Groups values ('mw_8872',887201,'mw_8872 title','GSE8872','gplGSE8872')");
			DownLoadForm form = Open();
			ListView data = List(form, "databaseManagerPanel1", "groupList");
			Select(data, "mw_8871");
			// Cancel changes nothing and hands the dialog's connection back
			int inUse = Db.ConnectionsInUse();
			using (OnDialog("LoadDialog", "Select Samples", delegate(Form f) { Ui.Click(f, "LDCancelButton"); f.Hide(); }))
				Ui.Click(Ui.Field<Control>(form, "databaseManagerPanel1"), "editButton");
			Assert.Equal(inUse, Db.ConnectionsInUse());
			Assert.Equal(1, Db.Count("select count(*) from Groups where groupname='mw_8871'"));
			int offered = -1;
			using (OnDialog("LoadDialog", "Select Samples", delegate(Form f)
			{
				ListBox unselected = Ui.Field<ListBox>(f, "UnselectedList");
				offered = unselected.Items.Count;
				unselected.SelectedIndex = 0;
				Ui.Click(f, "SelectButton");
				Ui.Click(f, "LDAcceptButton");
			}))
				Ui.Click(Ui.Field<Control>(form, "databaseManagerPanel1"), "editButton");

			// only samples of the group's species and platform are offered
			Assert.Equal(1, offered);
			Assert.Equal(2, Db.Count("select count(*) from Groups where groupname='mw_8871' and libraryid in (887101,887102)" +
				" and source='GSE8871' and description='mw_8871 title'"));
			Assert.Equal("2", Item(data, "mw_8871").SubItems[3].Text);

			// a sample without a name fails the edit, and its connection goes back with no reader left open:
			// more commands than the pool keeps idle connections (10) each run on one of them
			Control panel = Ui.Field<Control>(form, "databaseManagerPanel1");
			data.SelectedItems.Clear();
			Select(data, "mw_8872");
			Ui.Click(panel, "editButton");
			Assert.Equal("Failed to edit series", Ui.Field<Label>(panel, "MessageLabel").Text);
			for (int i = 0; i < 11; i++)
				Assert.Equal(1, Db.Count("select count(*) from Groups where groupname='mw_8872'"));
		}

		[Fact]
		public void DataTabLabelEditSavesTheDescriptionAndRefreshesGeoDataTab()
		{
			Cache("GSE8881", "series");
			Sample(888101, "mw_8881", "GSE8881");
			Sample(888102, "mw_8881", "GSE8881");
			DownLoadForm form = Open();
			ListView data = List(form, "databaseManagerPanel1", "groupList");
			Assert.True(data.LabelEdit);
			Action<string> rename = label => typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(data, new object[] {new LabelEditEventArgs(Item(data, "mw_8881").Index, label)});
			rename("Renamed 8881");

			Assert.Equal(2, Db.Count("select count(*) from Groups where groupname='mw_8881' and description='Renamed 8881'"));
			Assert.Equal("Renamed 8881", Item(List(form, "groupEditPanel1", "retrievedList"), "GSE8881").SubItems[1].Text);

			// an edit left with Escape or without a change hands over a null label, which changes nothing
			rename(null);
			Assert.Equal(2, Db.Count("select count(*) from Groups where groupname='mw_8881' and description='Renamed 8881'"));
		}

		[Fact]
		public void GeoAnnotationsRemoveDeletesPlatformAndRefreshesAnnotationsTab()
		{
			Cache("GPL8891", "platform");
			// two new platforms of a known series
			Sql("insert into GEOSeriesLogCache (seriesid,reltype,acc,newflag,isDirty,priorityflag) values ('GSE8891','platform','GPL88911','f','t','t')");
			Sql("insert into GEOSeriesLogCache (seriesid,reltype,acc,newflag,isDirty,priorityflag) values ('GSE8891','platform','GPL88912','f','t','t')");
			DatabasePool.setDatabaseIdentifier("GPL8891", "Platform 8891", "GPL8891", "all");
			DownLoadForm form = Open();
			ListView local = List(form, "platformEditPanel1", "retrievedList");
			ListView inGeo = List(form, "platformEditPanel1", "noneRetrievedList");
			ListView annotations = Ui.Field<ListView>(AnnotationsPanel(form), "listView1");
			Assert.NotNull(Item(annotations, "Platform 8891"));
			Assert.Null(Item(inGeo, "GPL8891"));

			Select(local, "gpl8891");
			// the reload that Remove starts on a worker thread must fill the lists on the UI thread
			Control panel = Ui.Field<Control>(form, "platformEditPanel1");
			Assert.NotEqual(IntPtr.Zero, panel.Handle);
			bool offUiThread = false;
			panel.EnabledChanged += delegate { offUiThread |= panel.InvokeRequired; };
			Ui.Click(panel, "button2");
			Assert.False(DatabasePool.containsDatabase("gpl8891"));
			Assert.Null(Item(annotations, "Platform 8891"));
			Until(delegate { return Item(inGeo, "GPL8891") != null && Item(local, "gpl8891") == null && panel.Enabled; });
			Assert.False(offUiThread);
			Assert.NotNull(Item(inGeo, "GPL8891"));
			Assert.Null(Item(local, "gpl8891"));
		}

		[Fact]
		public void GeoAnnotationsUpdateQueuesALocalPlatformAsAPlatform()
		{
			Cache("GPL8892", "platform");
			DatabasePool.setDatabaseIdentifier("GPL8892", "Platform 8892", "GPL8892", "all");
			DownLoadForm form = Open();
			// the Local list shows the platform as the database stores it, in lower case
			Select(List(form, "platformEditPanel1", "retrievedList"), "gpl8892");
			Ui.Click(Ui.Field<Control>(form, "platformEditPanel1"), "button1");

			Assert.Equal("platform", DownLoadItem.getMetaInformation("GPL8892", "type")[0].Value);
			Assert.Equal("http://www.ncbi.nlm.nih.gov/geo/query/acc.cgi?targ=gpl&form=text&view=full&acc=GPL8892",
				DownLoadItem.getMetaInformation("GPL8892", "url")[0].Value);
			DownLoadItem.removeDownLoadItem("GPL8892");
			DownLoadItem.removeAllMetaInformation("GPL8892");
		}

		/// <summary>The Annotations tab's panel.</summary>
		static Control AnnotationsPanel(DownLoadForm form)
		{
			return Ui.Field<TabPage>(form, "tabPage5").Controls[0];
		}

		[Fact]
		public void AnnotationsEditIsSaved()
		{
			DatabasePool.setDatabaseIdentifier("ann8801", "Old 8801", "ann8801", "all");
			DownLoadForm form = Open();
			Control panel = AnnotationsPanel(form);
			ListView annotations = Ui.Field<ListView>(panel, "listView1");
			Select(annotations, "Old 8801");
			using (OnDialog("DatabaseInformationEditDialog", "Edit Database Information", delegate(Form f)
			{
				Ui.Field<TextBox>(f, "descriptionTextBox").Text = "New 8801";
				Ui.Field<TextBox>(f, "aliasTextBox").Text = "First 8801\r\nsecond 8801";
				Ui.Field<TextBox>(f, "prefixTextBox").Text = "http://pre/";
				Ui.Click(f, "button2");
			}))
				Ui.Click(panel, "button3");

			Assert.Equal("New 8801", Db.Scalar("select description from databasedescriptions where iddbname='ann8801'"));
			Assert.Equal(2, Db.Count("select count(*) from databasealias where iddbname='ann8801' and alias in ('first 8801','second 8801')"));
			Assert.Equal("http://pre/", DatabasePool.getUrlPreAndPost("ann8801")[0]);
			Assert.Equal("First 8801, second 8801", Item(annotations, "New 8801").SubItems[4].Text);

			// OK with nothing changed saves nothing; a further alias alone is saved
			int changes = 0;
			((SeqExpressAnnotationPanel)panel).DataChanged += delegate { changes++; };
			foreach (string aliases in new string[] {"First 8801\r\nsecond 8801", "First 8801\r\nsecond 8801\r\nthird 8801"})
				using (OnDialog("DatabaseInformationEditDialog", "Edit Database Information", delegate(Form f)
				{
					Ui.Field<TextBox>(f, "aliasTextBox").Text = aliases;
					Ui.Click(f, "button2");
				}))
					Ui.Click(panel, "button3");
			Assert.Equal(1, changes);
			Assert.Equal(3, Db.Count("select count(*) from databasealias where iddbname='ann8801'"));
		}
	}
}
