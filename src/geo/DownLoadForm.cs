/*
 * Runs the administration window and its startup sequence before the window is shown. The
 * constructor clears finished downloads from the database, resets interrupted ones, and brings the
 * database schema up to the latest step. It can then run optional maintenance while a wait dialog
 * is shown from a second thread. After that it connects the five tab panels to each other and
 * starts the background processes. Browser-process state changes and panel events are routed back
 * here, and each one reloads only the panels whose data is affected. Proxy settings go to and from
 * a local binary file whose field order both read and write must share.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

using com.elvanex.dialogs;
using com.elvanex.util;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using com.elvanex.process;

namespace com.elvanex.geo
{
	public partial class DownLoadForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabPage tabPage3;
		private com.elvanex.geo.DatabaseManagerPanel databaseManagerPanel1;
		private com.elvanex.geo.DownloadPanel downloadPanel1;
		/// <summary>
		/// Whether the proxy password is written to the settings file; it is loaded from the file
		/// and changed by the proxy dialog.
		/// </summary>
		protected bool savePass = false;
		/// <summary>
		/// Relative path, so the settings file is resolved against the process's current directory.
		/// </summary>
		protected String proxyInfoFile = "proxy.ser";
		private com.elvanex.geo.GroupEditPanel groupEditPanel1;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		/// <summary>
		/// Shared by the download panel, every background process started in the constructor, and
		/// the monitor dialog, so all of them see the same thread list.
		/// </summary>
		private com.elvanex.process.ThreadManager threadManager = new ThreadManager();
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// One instance serves both the optional start-up maintenance run and the background
		/// maintenance process; DataChanged flags it when panel data changes.
		/// </summary>
		protected com.elvanex.process.DbMaintanceProcess maintainceProcess;
		private System.Windows.Forms.MainMenu FileBar;
		private System.Windows.Forms.TabPage tabPage4;
		private com.elvanex.geo.PlatformEditPanel platformEditPanel1;
		/// <summary>
		/// Set by the UI thread and shown, hidden and cleared by the thread running popupWait; null
		/// means no wait dialog is active.
		/// </summary>
		protected WaitMessageDialog wmd = null;
		private MenuItem menuItem9;
		private MenuItem importMenu;
		private MenuItem menuItem11;
		/// <summary>
		/// Polled by popupWait; setting it to true makes that thread close the wait dialog.
		/// </summary>
		protected bool popDown = false;
		private System.Windows.Forms.TabPage tabPage5;
		private SeqExpressAnnotationPanel seqExpressAnnotationPanel1;

		public DownLoadForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Downloaded files are staged in a "staging" folder under the current working
			// directory.
			GEODEFAULTS.setTempDir(Directory.GetCurrentDirectory()+@"\staging");
			// now remove completed items from download table
			SqlConnection conn = null;
			// The first two deletes must run in this order: the first selects the ids of completed
			// rows from Downloadtable, and those rows are removed only by the second. Each
			// statement has its own try, so a failure in one does not skip the next.
			try
			{

				conn = DatabasePool.checkOut();
				string commandString = "delete from GEOMETAINFORMATION where id in (select id from Downloadtable  where state="+DownLoadItem.getDownLoadState(DownLoadState.COMPLETE)+")";
				SqlCommand command = new SqlCommand(commandString, conn);
				command.ExecuteNonQuery();
				DatabasePool.checkIn(conn);
			}
			catch(Exception e)
			{
				DatabasePool.checkIn(conn);
			}
			try
			{

				conn = DatabasePool.checkOut();
				string commandString = "delete from Downloadtable where state="+DownLoadItem.getDownLoadState(DownLoadState.COMPLETE);
				SqlCommand command = new SqlCommand(commandString, conn);
				command.ExecuteNonQuery();
				DatabasePool.checkIn(conn);
			}
			catch(Exception e)
			{
				DatabasePool.checkIn(conn);
			}
			// set all downloadng states to none
			try
			{

				// Downloads left in the STARTED state by an earlier run go back to NONE, so they
				// are not treated as still running.
				conn = DatabasePool.checkOut();
				string commandString = "update Downloadtable set state="+DownLoadItem.getDownLoadState(DownLoadState.NONE)+" where state="+DownLoadItem.getDownLoadState(DownLoadState.STARTED);
				SqlCommand command = new SqlCommand(commandString, conn);
				command.ExecuteNonQuery();
				DatabasePool.checkIn(conn);
			}
			catch(Exception e)
			{
				DatabasePool.checkIn(conn);
			}
			// Runs before anything reads the schema; if the database cannot be reached, the
			// process exits here.
			updateDatabase();
			maintainceProcess = new com.elvanex.process.DbMaintanceProcess();
			// Only Yes runs maintenance; both No and Cancel skip it.
			if(MessageBox.Show("Do you wish to perform preliminary maintance (recommended)?","Database Check",MessageBoxButtons.YesNoCancel)==DialogResult.Yes)
			{
				wmd = new WaitMessageDialog();
				wmd.Message="Please wait whilst maintance is performed...";
				new Thread(this.popupWait).Start();
				// Gives the popupWait thread a moment to show the dialog before PreStartMaintance
				// blocks this thread.
				System.Threading.Thread.Sleep(1000);
				bool success = maintainceProcess.PreStartMaintance();
				popdownWait();
				// One poll interval of popupWait (100 ms), so its thread can see popDown and close
				// the dialog.
				System.Threading.Thread.Sleep(100);
				if(!success)
				{
					MessageBox.Show("Maintance failed","Maintance failed",MessageBoxButtons.OK);
				}
			}
			// The thread manager and proxy settings are given to the download panel before
			// startBackground is called at the end of the constructor.
			downloadPanel1.ThreadManager = threadManager;
			getProxySettings(downloadPanel1);
			groupEditPanel1.DownloadPanel = downloadPanel1;
			downloadPanel1.DataChanged+=new DownLoadEventHandler(DownloadChanged);
			databaseManagerPanel1.DataChanged+=new EventHandler(DataChanged);
			databaseManagerPanel1.initData();
			groupEditPanel1.initData();
			groupEditPanel1.DataChanged+= new EventHandler(DataChanged);
			seqExpressAnnotationPanel1.initData();
			seqExpressAnnotationPanel1.DataChanged+=new EventHandler(DataChanged);
			platformEditPanel1.DownloadPanel = downloadPanel1;
			platformEditPanel1.initData();
			platformEditPanel1.DataChanged+= new EventHandler(DataChanged);
			// The browser process reports its state through cacheUpdated, which reloads panels
			// once it stops.
			GEOBrowserProcess browserProcess = new GEOBrowserProcess();
			threadManager.RegisterThread(browserProcess);
			browserProcess.stateHandler+=new StateChangedEventHandler(cacheUpdated);
			browserProcess.RequestStart();
			RetrieveDescriptionProcess seriesDescriptorProc = new RetrieveDescriptionProcess("series",this.groupEditPanel1);
			threadManager.RegisterThread(seriesDescriptorProc);
			seriesDescriptorProc.RequestStart();
			threadManager.RegisterThread(maintainceProcess);
			maintainceProcess.RequestStart();
			downloadPanel1.startBackground();
		}
		protected delegate void cacheUpdatedDelegate(ProcessState ps, StateChangedEventArgs args);
		/// <summary>
		/// Raised from a process thread, so the call is moved onto the form's UI thread with a
		/// blocking Invoke before any panel is touched.
		/// </summary>
		public void cacheUpdated(ProcessState ps, StateChangedEventArgs args)
		{
			if(this.InvokeRequired)
			{
				cacheUpdatedDelegate update=new cacheUpdatedDelegate(cacheUpdatedInvoke);
				object[] param=new object[2];
				param[0]=ps;
				param[1]=args;
				this.Invoke(update,param);
			}
			else
			{
				this.cacheUpdatedInvoke(ps,args);
			}
		}
		protected void cacheUpdatedInvoke(ProcessState ps, StateChangedEventArgs args)
		{
			// Acts only when a GEOBrowserProcess has stopped. Its update flags choose what to
			// reload: data or series changes reload the data and group panels, and platform
			// changes reload the platform panel.
			if(ps.currentState == States.Stopped && ps is GEOBrowserProcess)
			{
				GEOBrowserProcess process = (GEOBrowserProcess)ps;
				if(process.updateData || process.updateSeries)
				{
					databaseManagerPanel1.initData();
					groupEditPanel1.initData();
				}
				if(process.updatePlat)
				{
					platformEditPanel1.initData();
				}
			}
		}
		/// <summary>
		/// Record layout, in order: UseProxy, then for each of host name, port, user and password a
		/// bool presence flag followed by the value when present. getProxySettings reads the same
		/// sequence, so both must change together.
		/// </summary>
		public void setProxySettings(DownloadPanel dl)
		{
			// FileMode.Create replaces any earlier file completely.
			Stream nStream = File.Open(proxyInfoFile,FileMode.Create);
			IFormatter nFormat = new BinaryFormatter();
			nFormat.Serialize(nStream,dl.UseProxy);
			if(dl.proxyName!=null)
			{
				nFormat.Serialize(nStream,true);
				nFormat.Serialize(nStream,dl.proxyName);
			}
			else
			{
				nFormat.Serialize(nStream,false);
			}
			// A port of -1 means no port is set, so only the false flag is written.
			if(dl.proxyPort!=-1)
			{
				nFormat.Serialize(nStream,true);
				nFormat.Serialize(nStream,dl.proxyPort);
			}
			else
			{
				nFormat.Serialize(nStream,false);
			}
			if(dl.proxyUser!=null)
			{
				nFormat.Serialize(nStream,true);
				nFormat.Serialize(nStream,dl.proxyUser);
			}
			else
			{
				nFormat.Serialize(nStream,false);
			}
			// The password is stored only when savePass is set; otherwise only a false flag is
			// written.
			if(savePass)
			{
				nFormat.Serialize(nStream,true);
				nFormat.Serialize(nStream,dl.proxyPass);
			}
			else
			{
				nFormat.Serialize(nStream,false);
			}
			nStream.Flush();
			nStream.Close();
		}
		/// <summary>
		/// Does nothing when the file is missing, leaving the panel's own defaults. Values are read
		/// back in the order setProxySettings wrote them.
		/// </summary>
		public void getProxySettings(DownloadPanel dl)
		{
			if(File.Exists(proxyInfoFile))
			{
				Stream nStream = File.Open(proxyInfoFile,FileMode.Open);
				IFormatter nFormat = new BinaryFormatter();
				// Any type other than bool, int or string makes Deserialize throw, which the catch
				// below absorbs.
				nFormat.Binder = new ProxySettingsBinder();
				// A truncated or corrupt file keeps the values read before the fault, and the
				// program still starts.
				try
				{
					dl.UseProxy = (bool)nFormat.Deserialize(nStream);
					bool inputPresent = (bool)nFormat.Deserialize(nStream);
					if(inputPresent)
					{
						dl.proxyName = (string)nFormat.Deserialize(nStream);
					}
					inputPresent = (bool)nFormat.Deserialize(nStream);
					if(inputPresent)
					{
						dl.proxyPort = (int)nFormat.Deserialize(nStream);
					}
					inputPresent = (bool)nFormat.Deserialize(nStream);
					if(inputPresent)
					{
						dl.proxyUser = (string)nFormat.Deserialize(nStream);
					}
					inputPresent = (bool)nFormat.Deserialize(nStream);
					if(inputPresent)
					{
						savePass = true;
						dl.proxyPass = (string)nFormat.Deserialize(nStream);
					}
					else
					{
						savePass = false;
					}
				}
				catch(Exception)
				{
				}
				finally
				{
					nStream.Close();
				}
				// A user name with no stored password means the password must be asked for again
				// at start-up.
				if(!savePass && dl.proxyUser!=null)
				{
					popupProxyDialog();
				}
			}
		}
		/// <summary>
		/// Copies the panel's current proxy values into the dialog. OK writes them back and saves
		/// the file at once; Cancel leaves the panel and the file unchanged.
		/// </summary>
		public void popupProxyDialog()
		{
			DownloadPanel dl = downloadPanel1;
			ProxyDialog pd = new ProxyDialog();
			pd.Hostname = dl.proxyName;
			pd.UseProxy = dl.UseProxy;
			pd.SavePass = savePass;
			pd.PortNumber = dl.proxyPort;
			pd.UserName = dl.proxyUser;
			pd.Password = dl.proxyPass;
			pd.SavePass = savePass;
			if(pd.ShowDialog()==DialogResult.OK)
			{
				dl.proxyName = pd.Hostname;
				dl.UseProxy =pd.UseProxy;
				savePass = pd.SavePass;
				dl.proxyPort = pd.PortNumber;
				dl.proxyUser = pd.UserName;
				dl.proxyPass = pd.Password;
				setProxySettings(dl);
			}
		}
		/// <summary>
		/// A null item clears the selection in the group and platform panels. A COMPLETE item
		/// reloads panels by change type: BOTH reloads all four data panels, PLATFORM reloads the
		/// platform and annotation panels, and DATA reloads the data and group panels.
		/// </summary>
		public void DownloadChanged(object sender
			, DownLoadEventArg arg)
		{
			if(sender == downloadPanel1)
			{
				if(arg.Item==null)
				{
					groupEditPanel1.resetSelected();
					platformEditPanel1.resetSelected();
				}
				else if(arg.Item.dstate == DownLoadState.COMPLETE)
				{
					if(arg.CHANGETYPE == DownLoadEventArg.MODE.BOTH)
					{
						databaseManagerPanel1.initData();
						groupEditPanel1.initData();
						platformEditPanel1.initData();
						seqExpressAnnotationPanel1.initData();
					}
					else if(arg.CHANGETYPE == DownLoadEventArg.MODE.PLATFORM)
					{
						platformEditPanel1.initData();
						seqExpressAnnotationPanel1.initData();
					}
					if(arg.CHANGETYPE == DownLoadEventArg.MODE.DATA)
					{
						databaseManagerPanel1.initData();
						groupEditPanel1.initData();
					}
				}
			}
		}
		/// <summary>
		/// Any change flags the maintenance process to run. Only the partner panel of the sender is
		/// reloaded: the data manager and group panels reload each other, as do the platform and
		/// annotation panels.
		/// </summary>
		public void DataChanged(object sender, EventArgs args)
		{
			if(maintainceProcess!=null)
			{
				maintainceProcess.PERFORMMAINTANCE=true;
			}
			if(sender == databaseManagerPanel1)
			{
				groupEditPanel1.initData();
			}
			else if(sender == groupEditPanel1)
			{
				databaseManagerPanel1.initData();
			}
			else if(sender == platformEditPanel1)
			{
				seqExpressAnnotationPanel1.initData();
			}
			else if(sender == seqExpressAnnotationPanel1)
			{
				platformEditPanel1.initData();
			}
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
		/// <summary>
		/// Runs on its own thread. It shows the dialog, then polls popDown every 100 ms. Once
		/// popDown is set it hides and disposes the dialog and clears wmd, so the next caller must
		/// create a new one.
		/// </summary>
		protected void popupWait()
		{
			if(this.wmd==null)
			{
				return;
			}
			wmd.Visible=true;
			this.popDown=false;
			wmd.Show();
			wmd.Refresh();
			wmd.Activate();
			while(!this.popDown)
			{
				Thread.Sleep(100);
			}
			wmd.Visible=false;
			wmd.Dispose();
			wmd = null;
		}
		/// <summary>
		/// Only sets the flag; the dialog itself is closed on the popupWait thread.
		/// </summary>
		protected void popdownWait()
		{
			if(this.wmd==null)
			{
				return;
			}
			this.popDown=true;
		}
		/// <summary>
		/// Brings the schema up step by step using the version number stored under GEOVERSION. Each
		/// step runs only while the version is below its number, records its number, then reads the
		/// version again. For example, a stored 6 runs steps 7, 8 and 9, and 9 or more returns at
		/// once without a wait dialog.
		/// </summary>
		protected void updateDatabase()
		{
			SqlConnection conn = null;
			SqlTransaction trans=null;
			SqlDataReader reader=null;
			try
			{
				// A failure here, before the inner try, means the database is unreachable, and the
				// outer catch ends the process.
				int maxVersion = DatabasePool.getMaxCount("GEOVERSION");
				try
				{
					if(maxVersion >= 9)
					{
						return;
					}
					wmd = new WaitMessageDialog();
					wmd.Message="Please wait whilst server is updated (this may take a few minutes)...";
					new Thread(this.popupWait).Start();
					System.Threading.Thread.Sleep(500);
					// Empties the meta-information and download tables before widening the value
					// column to 2000 characters.
					if(maxVersion<2)
					{
						conn = DatabasePool.checkOut();
						string commandString = "delete from GEOMETAINFORMATION";
						System.Data.SqlClient.SqlCommand command = new SqlCommand(commandString,conn);
						command.ExecuteNonQuery();
						commandString = "delete from Downloadtable";
						command.CommandText = commandString;
						command.ExecuteNonQuery();
						string newCommandString = "alter table GEOMETAINFORMATION alter column value varchar(2000)";
						command.CommandText = newCommandString;
						command.ExecuteNonQuery();
						DatabasePool.checkIn(conn);
						DatabasePool.setMaxCount(2,"GEOVERSION");
						maxVersion = DatabasePool.getMaxCount("GEOVERSION");
					}
					if(maxVersion<3)
					{
						conn = DatabasePool.checkOut();
						string newCommandString = "alter table urlref alter column dbname varchar(100)";
						SqlCommand command = new SqlCommand(newCommandString,conn);
						command.ExecuteNonQuery();
						DatabasePool.checkIn(conn);
						DatabasePool.setMaxCount(3,"GEOVERSION");
						maxVersion = DatabasePool.getMaxCount("GEOVERSION");
					}
					if(maxVersion<4)
					{
						conn = DatabasePool.checkOut();
						string newCommandString = "create index phenotyperelationships_dbname_index on phenotyperelationships(dbname)";
						SqlCommand command = new SqlCommand(newCommandString,conn);
						command.ExecuteNonQuery();
						DatabasePool.checkIn(conn);
						DatabasePool.setMaxCount(4,"GEOVERSION");
						maxVersion = DatabasePool.getMaxCount("GEOVERSION");
					}
					if(maxVersion<5)
					{
						conn = DatabasePool.checkOut();
						string newCommandString = "create index result_libraryid_index on result(libraryid)";
						SqlCommand command = new SqlCommand(newCommandString,conn);
						command.ExecuteNonQuery();
						DatabasePool.checkIn(conn);
						DatabasePool.setMaxCount(5,"GEOVERSION");
						maxVersion = DatabasePool.getMaxCount("GEOVERSION");
					}
					if(maxVersion<6)
					{
						conn = DatabasePool.checkOut();
						string newCommandString = "drop index phenotyperelationships.phenotyperelationshipsallindex";
						SqlCommand command = new SqlCommand(newCommandString,conn);
						command.ExecuteNonQuery();
						DatabasePool.checkIn(conn);
						DatabasePool.setMaxCount(6,"GEOVERSION");
						maxVersion = DatabasePool.getMaxCount("GEOVERSION");
					}
					// All statements in this step share one transaction, so on failure the catch
					// rolls back the partial change. trans is set back to null after Commit, so
					// the rollback applies only to this step.
					if(maxVersion<7)
					{
						conn = DatabasePool.checkOut();
						string newCommandString = "create table databasealias (iddbname varchar(50),alias varchar(100))";
						SqlCommand command = new SqlCommand(newCommandString,conn);
						trans = conn.BeginTransaction();
						command.Transaction = trans;
						command.ExecuteNonQuery();
						// Each of the three old name columns becomes its own alias row. Empty
						// names are removed by the last statement before the commit.
						newCommandString = "insert into databasealias select iddbname,dbname1 from databasedescriptions";
						command.CommandText = newCommandString;
						command.ExecuteNonQuery();
						newCommandString = "insert into databasealias select iddbname,dbname2 from databasedescriptions";
						command.CommandText = newCommandString;
						command.ExecuteNonQuery();
						newCommandString = "insert into databasealias select iddbname,dbname3 from databasedescriptions";
						command.CommandText = newCommandString;
						command.ExecuteNonQuery();
						newCommandString = "alter table databasedescriptions drop column dbname1";
						command.CommandText = newCommandString;
						command.ExecuteNonQuery();
						newCommandString = "alter table databasedescriptions drop column dbname2";
						command.CommandText = newCommandString;
						command.ExecuteNonQuery();
						newCommandString = "alter table databasedescriptions drop column dbname3";
						command.CommandText = newCommandString;
						command.ExecuteNonQuery();
						newCommandString = "delete from databasealias where len(alias)=0";
						command.CommandText = newCommandString;
						command.ExecuteNonQuery();
						trans.Commit();
						trans = null;
						DatabasePool.checkIn(conn);
						DatabasePool.setMaxCount(7,"GEOVERSION");
						maxVersion = DatabasePool.getMaxCount("GEOVERSION");
					}
					// Builds a map from iddbname to its grouped dbnames, drops the pairs already
					// stored in ComplexPath with type 0 and path -1, and inserts the rest as new
					// rows.
					if(maxVersion<8)
					{
						conn = DatabasePool.checkOut();
						string commandString = "select iddbname,dbname from phenotyperelationships group by iddbname,dbname";
						SqlCommand command = new SqlCommand(commandString,conn);
						// A timeout of 0 lets the grouping query run without a time limit.
						command.CommandTimeout=0;
						reader = command.ExecuteReader();
						Hashtable paths = new Hashtable();
						while(reader.Read())
						{

							string iddbname = reader.GetString(0);
							string dbname = reader.GetString(1);
							if(!paths.ContainsKey(iddbname))
							{
								paths.Add(iddbname,new ArrayList());
							}
							ArrayList list = (ArrayList)paths[iddbname];
							list.Add(dbname);
						}
						reader.Close();
						reader = null;
						commandString = "select db1,db2 from ComplexPath where type=0 and path =-1";
						command.CommandText = commandString;
						reader = command.ExecuteReader();
						while(reader.Read())
						{

							string parent = reader.GetString(0);
							string child = reader.GetString(1);
							if(paths.ContainsKey(parent))
							{
								ArrayList children = (ArrayList)paths[parent];
								if(children.Contains(child))
								{
									children.Remove(child);
								}
							}
						}
						reader.Close();
						reader = null;
						command.CommandText = "select max(id) from complexpath";
						// New ids continue after the largest existing id; for example, max(id) 41
						// gives 42 for the first insert. If the cast fails, as it does for an
						// empty table, numbering starts at 1.
						int counter = 1;
						try
						{
							counter = ((int)command.ExecuteScalar())+1;
						}
						catch(Exception e)
						{
						}
						foreach(string parent in paths.Keys)
						{
							ArrayList children = (ArrayList)paths[parent];
							foreach(string child in children)
							{

								// The same counter value fills both the first and the last column
								// of each inserted row.
								string newCommandString = "insert into complexpath values (@id,@parent,@child,0,1,-1,@id)";
								command.Parameters.Clear();
								command.Parameters.AddWithValue("@id",counter);
								command.Parameters.AddWithValue("@parent",parent);
								command.Parameters.AddWithValue("@child",child);
								counter++;
								command.CommandText = newCommandString;
								command.ExecuteNonQuery();
							}
						}
						DatabasePool.checkIn(conn);
						DatabasePool.setMaxCount(8,"GEOVERSION");
						maxVersion = DatabasePool.getMaxCount("GEOVERSION");
					}

					if(maxVersion<9)
					{
						conn = DatabasePool.checkOut();
						string table = "create table ChromosomeLocation (tagid varchar(255), iddbname varchar(100), chromosome varchar(20), cytoband varchar(50), startpos integer, endpos integer,strand integer)";
						string index = "create index chromosomelocation_tag_index on ChromosomeLocation(tagid,iddbname)";
						SqlCommand command = new SqlCommand(table,conn);
						command.ExecuteNonQuery();
						command.CommandText=index;
						command.ExecuteNonQuery();
						DatabasePool.checkIn(conn);
						DatabasePool.setMaxCount(9,"GEOVERSION");
						maxVersion = DatabasePool.getMaxCount("GEOVERSION");
					}
					if(this.wmd!=null)
					{
						this.popdownWait();
						Thread.Sleep(1000);
					}
				}
				catch(Exception e2)
				{
					if(this.wmd!=null)
					{
						this.popdownWait();
						Thread.Sleep(1000);
					}
					if(reader!=null)
					{
						reader.Close();
					}
					if(trans!=null)
					{
						trans.Rollback();
					}
					// Puts back whichever connection the failed step had checked out.
					DatabasePool.checkIn(conn);
					MessageBox.Show("Problem updating SeqExpress server","Server Problem",MessageBoxButtons.OK);
				}
			}
			catch(Exception e)
			{
				MessageBox.Show("Unable to connect to database. This event occurs because either the MSDE service has been stopped or the database is performing intensive operations. Please either restart the service, or wait until the process has finished","Unable to connect to database",MessageBoxButtons.OK);
				// Exit code 1 ends the whole process from inside the constructor, before the
				// window ever appears.
				Environment.Exit(1);
			}
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DownLoadForm));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.databaseManagerPanel1 = new com.elvanex.geo.DatabaseManagerPanel();
			this.tabPage5 = new System.Windows.Forms.TabPage();
			this.seqExpressAnnotationPanel1 = new com.elvanex.geo.SeqExpressAnnotationPanel();
			this.tabPage4 = new System.Windows.Forms.TabPage();
			this.platformEditPanel1 = new com.elvanex.geo.PlatformEditPanel();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.groupEditPanel1 = new com.elvanex.geo.GroupEditPanel();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.downloadPanel1 = new com.elvanex.geo.DownloadPanel();
			this.FileBar = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.importMenu = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.tabControl1.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.tabPage5.SuspendLayout();
			this.tabPage4.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Controls.Add(this.tabPage5);
			this.tabControl1.Controls.Add(this.tabPage4);
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Location = new System.Drawing.Point(0, 8);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(552, 456);
			this.tabControl1.TabIndex = 0;
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.databaseManagerPanel1);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(544, 430);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "SeqExpress Data";
			// 
			// databaseManagerPanel1
			// 
			this.databaseManagerPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.databaseManagerPanel1.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.databaseManagerPanel1.Name = "databaseManagerPanel1";
			this.databaseManagerPanel1.Size = new System.Drawing.Size(536, 424);
			this.databaseManagerPanel1.TabIndex = 0;
			// 
			// tabPage5
			// 
			this.tabPage5.Controls.Add(this.seqExpressAnnotationPanel1);
			this.tabPage5.Location = new System.Drawing.Point(4, 22);
			this.tabPage5.Name = "tabPage5";
			this.tabPage5.Size = new System.Drawing.Size(544, 430);
			this.tabPage5.TabIndex = 4;
			this.tabPage5.Text = "SeqExpress Annotations";
			// 
			// seqExpressAnnotationPanel1
			// 
			this.seqExpressAnnotationPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.seqExpressAnnotationPanel1.Name = "seqExpressAnnotationPanel1";
			this.seqExpressAnnotationPanel1.Size = new System.Drawing.Size(536, 424);
			this.seqExpressAnnotationPanel1.TabIndex = 0;
			// 
			// tabPage4
			// 
			this.tabPage4.Controls.Add(this.platformEditPanel1);
			this.tabPage4.Location = new System.Drawing.Point(4, 22);
			this.tabPage4.Name = "tabPage4";
			this.tabPage4.Size = new System.Drawing.Size(544, 430);
			this.tabPage4.TabIndex = 3;
			this.tabPage4.Text = "GEO Annotations";
			// 
			// platformEditPanel1
			// 
			this.platformEditPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.platformEditPanel1.Name = "platformEditPanel1";
			this.platformEditPanel1.Size = new System.Drawing.Size(544, 432);
			this.platformEditPanel1.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.groupEditPanel1);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(544, 430);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "GEO Data";
			// 
			// groupEditPanel1
			// 
			this.groupEditPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupEditPanel1.Name = "groupEditPanel1";
			this.groupEditPanel1.Size = new System.Drawing.Size(544, 432);
			this.groupEditPanel1.TabIndex = 0;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.downloadPanel1);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(544, 430);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Download Manager";
			// 
			// downloadPanel1
			// 
			this.downloadPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.downloadPanel1.Name = "downloadPanel1";
			this.downloadPanel1.Size = new System.Drawing.Size(544, 432);
			this.downloadPanel1.TabIndex = 0;
			this.downloadPanel1.ThreadManager = null;
			// 
			// FileBar
			// 
			this.FileBar.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.menuItem1,
																					this.menuItem4});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.importMenu,
																					  this.menuItem11,
																					  this.menuItem2,
																					  this.menuItem7,
																					  this.menuItem9,
																					  this.menuItem8,
																					  this.menuItem3});
			this.menuItem1.Text = "File";
			// 
			// importMenu
			// 
			this.importMenu.Index = 0;
			this.importMenu.Text = "Import...";
			this.importMenu.Click += new System.EventHandler(this.importMenu_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 1;
			this.menuItem11.Text = "-";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 2;
			this.menuItem2.Text = "Proxy Settings...";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 3;
			this.menuItem7.Text = "Monitor...";
			this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 4;
			this.menuItem9.Text = "Properties...";
			this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 5;
			this.menuItem8.Text = "-";
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 6;
			this.menuItem3.Text = "Exit";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem6,
																					  this.menuItem5});
			this.menuItem4.Text = "Help";
			// 
			// menuItem6
			// 
			this.menuItem6.Enabled = false;
			this.menuItem6.Index = 0;
			this.menuItem6.Text = "Contents...";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 1;
			this.menuItem5.Text = "About...";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 467);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(552, 22);
			this.statusBar1.TabIndex = 1;
			this.statusBar1.Text = "Started";
			// 
			// DownLoadForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(552, 489);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.statusBar1,
																		  this.tabControl1});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.FileBar;
			this.Name = "DownLoadForm";
			this.Text = "SeqExpress Administration";
			this.Closed += new System.EventHandler(this.DownLoadForm_Closed);
			this.tabControl1.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.tabPage5.ResumeLayout(false);
			this.tabPage4.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			// The constructor does all the start-up work and shows any dialogs before the message
			// loop begins.
			Application.Run(new DownLoadForm());
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			DialogResult rtn = MessageBox.Show("Quitting the application will pause any downloads. Do you wish to quit?","Quit",MessageBoxButtons.OKCancel);
			if(rtn == DialogResult.OK)
			{
				Application.Exit();
				// Environment.Exit ends the process even while background download and maintenance
				// threads are still running.
				Environment.Exit(0);
			}
		}

		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			// Shown modeless, so the monitor stays open alongside the main window and reads the
			// shared thread manager.
			ThreadMonitorDialog tmd = new ThreadMonitorDialog();
			tmd.ThreadManager = threadManager;
			tmd.Show();
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			popupProxyDialog();
		}

		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			AboutDialog ad = new AboutDialog();
			ad.ShowDialog();
		}

		/// <summary>
		/// Stored values of 0 are replaced by defaults: 512 for max memory and 10 for fragments.
		/// UNLIMITEDMEMORY uses 0 to mean unlimited and 1 to mean limited, so a stored 0 leaves
		/// unlimitedMemory true.
		/// </summary>
		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			AdvancedConfigureDialog ad = new AdvancedConfigureDialog();
			bool unlimitedMemory = true;
			int currentMaxval = DatabasePool.getMaxCount("MAXMEMORY");
			int useUnlimited = DatabasePool.getMaxCount("UNLIMITEDMEMORY");
			if(useUnlimited!=0)
			{
				unlimitedMemory = false;
			}
			if(currentMaxval == 0)
			{
				currentMaxval = 512;
			}
			int frags = DatabasePool.getMaxCount("MAXFRAGMENTS");
			if(frags ==0)
			{
				frags = 10;
			}
			ad.UnlimitedMemory = unlimitedMemory;
			ad.MaxFragments = frags;
			ad.MaxMemory = currentMaxval;
			if(ad.ShowDialog()==DialogResult.OK)
			{
				// The fragment count is saved on every OK. The server is reconfigured only when
				// the unlimited choice or the memory value changed.
				DatabasePool.setMaxCount(ad.MaxFragments,"MAXFRAGMENTS");
				if(ad.UnlimitedMemory!=unlimitedMemory || ad.MaxMemory!=currentMaxval)
				{
					int memoryToSet = ad.MaxMemory;
					// Unlimited is sent to the server as int.MaxValue, 2147483647.
					if(ad.UnlimitedMemory)
					{
						memoryToSet = int.MaxValue;
					}
					// Builds an osql command line that runs sp_configure and reconfigure against
					// the sagedb instance on this machine. For example, 1024 gives the query
					// sp_configure 'max server memory',1024;reconfigure.
					string arguments = "-U sa "+"-S "+Environment.MachineName+@"\sagedb -Q "+"\"sp_configure 'max server memory',"+memoryToSet
						+";reconfigure\"";
					try
					{
						System.Diagnostics.Process proc = new System.Diagnostics.Process();
						proc.StartInfo.Arguments = arguments;
						proc.StartInfo.UseShellExecute=false;
						proc.StartInfo.FileName = @"osql";
						proc.StartInfo.CreateNoWindow=true;
						// The password goes in osql's environment, not on its command line.
						proc.StartInfo.EnvironmentVariables["OSQLPASSWORD"] = "DB_PASSWORD_PLACEHOLDER";
						proc.Start();
						// Blocks the UI thread until osql finishes.
						proc.WaitForExit();
					}
					catch(Exception e2)
					{
						MessageBox.Show("Unable to update max memory","Unable to update max memory",MessageBoxButtons.OK);
						// If osql cannot be run, the stored memory settings are left as they were.
						return;
						
					}
					if(ad.UnlimitedMemory)
					{
						DatabasePool.setMaxCount(0,"UNLIMITEDMEMORY");
					}
					else
					{
						DatabasePool.setMaxCount(1,"UNLIMITEDMEMORY");
					}
					DatabasePool.setMaxCount(ad.MaxMemory,"MAXMEMORY");
					MessageBox.Show("A restart is needed for the changes to take immediate effect. If your machine is suffering from severe (memory related) performance problems you should restart the Database, otherwise wait for the memory to be deallocated normally.","Possible restart needed",MessageBoxButtons.OK);
				}
			}


		}

		private void DownLoadForm_Closed(object sender, System.EventArgs e)
		{
			Application.Exit();
			// Closing the main window ends the whole process, including its background threads,
			// just as the Exit menu item does.
			Environment.Exit(0);
		}

		/// <summary>
		/// Only lets the simple values stored in the proxy settings file be read back.
		/// </summary>
		private sealed class ProxySettingsBinder : SerializationBinder
		{
			/// <summary>
			/// Resolves only the names System.Boolean, System.Int32 and System.String and throws
			/// for every other type name.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if(typeName == "System.Boolean" || typeName == "System.Int32" || typeName == "System.String")
				{
					return Type.GetType(typeName);
				}
				throw new SerializationException("Unexpected type in proxy settings: "+typeName);
			}
		}
	}
}
