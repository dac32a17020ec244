/*
 * Shows a queue of download items stored in DownloadTable, keeps their order in its priority
 * column (highest first), and lets the user reorder, stop, retry and delete items or supply the
 * input that paused items wait for. Setting ThreadManager loads the stored rows into the list and
 * into downLoadCache, then creates and registers a DataProcess whose change events pass through
 * dataItemChanged and updateList onto the UI thread and into setListViewDetails. startBackground
 * must come after that setter, because before it dp is null and the call does nothing. Every list
 * row carries its item id in Tag, and that id is how rows, cache entries and database records are
 * matched. Each reorder first changes priorities in the database and moves the row only when that
 * succeeds.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using com.elvanex.util;
using com.elvanex.process;
using com.elvanex.import;
namespace com.elvanex.geo
{
	/// <summary>
	/// The download queue: its order, and the input steps of paused items.
	/// </summary>
	public class DownloadPanel : System.Windows.Forms.UserControl,IDataItemConsumer
	{
		private System.Windows.Forms.Button upButton;
		private System.Windows.Forms.Button downButton;
		private System.Windows.Forms.Button topButton;
		private System.Windows.Forms.Button bottomButton;
		private System.Windows.Forms.Button deleteButton;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		/// <summary>
		/// Row order mirrors the queue order; column two holds the status text, and each row's icon
		/// index comes from ICONMEANING.
		/// </summary>
		private System.Windows.Forms.ListView seriesList;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Button restartButton;
		private Button abortButton;
		/// <summary>
		/// Row that the last background update marked as active; before each background update
		/// setListViewDetails turns its icon back to OK, so the row it names leaves the DOWNLOADING
		/// icon once the next background update arrives.
		/// </summary>
		protected ListViewItem oldMainProcess=null;
		/// <summary>
		/// Raised with the item when a background update reports COMPLETE, and with a null item and
		/// MODE.BOTH after deletions.
		/// </summary>
		public event DownLoadEventHandler DataChanged;
		/// <summary>
		/// Assigning this field directly skips the loading and DataProcess setup that the
		/// ThreadManager property setter performs.
		/// </summary>
		public ThreadManager threadManager;
		/// <summary>
		/// Null until ThreadManager is set; the proxy properties, RemoveDataItem and the delete and
		/// stop handlers dereference it.
		/// </summary>
		protected DataProcess dp=null;
		/// <summary>
		/// Maps item id to DownLoadItem; rebuilt by initData and checked by ConsumeDataItem and
		/// addDataItem to reject an id that is already queued.
		/// </summary>
		protected Hashtable downLoadCache=new Hashtable ();
		/// <summary>
		/// Forwards to dp, so this and the other proxy properties throw until ThreadManager has
		/// been set.
		/// </summary>
		public bool UseProxy
		{
			get
			{
				return this.dp.UseProxy;
			}
			set
			{
				this.dp.UseProxy = value;
			}
		}
		public string proxyName
		{
			get
			{
				return this.dp.proxyName;
			}
			set
			{
				this.dp.proxyName = value;
			}
		}
		public int proxyPort
		{
			get
			{
				return this.dp.proxyPort;
			}
			set
			{
				this.dp.proxyPort = value;
			}
		}
		public string proxyUser
		{
			get
			{
				return this.dp.proxyUser;
			}
			set
			{
				this.dp.proxyUser = value;
			}
		}
		public string proxyPass
		{
			get
			{
				return this.dp.proxyPass;
			}
			set
			{
				this.dp.proxyPass = value;
			}
		}
		/// <summary>
		/// Builds the controls only; the list stays empty until ThreadManager is assigned.
		/// </summary>
		public DownloadPanel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		public ThreadManager ThreadManager
		{
			get
			{
				return this.threadManager;
			}
			set
			{
				// A null value is ignored and leaves the current manager, list and DataProcess as
				// they are.
				if (value==null)
				{
					return;
				}
				this.threadManager=value;
				// Loads the stored queue before the DataProcess exists, so the first rows are
				// drawn as local changes with the OK icon.
				this.initData();
				this.dp=new DataProcess (value);
				this.threadManager.RegisterThread (dp);
				// Background changes from this DataProcess reach the list through dataItemChanged.
				dp.downLoadHandler+=new DownLoadEventHandler (dataItemChanged);
			}
		}
		/// <summary>
		/// Hands the panel to the DataProcess as its IDataItemConsumer, then asks it to start.
		/// </summary>
		public void startBackground()
		{
			if (this.dp!=null)
			{
				dp.AddConsumer (this);
				this.dp.RequestStart ();
			}

		}
		/// <summary>
		/// Returns the live id-to-item table rather than a copy, so callers see later additions and
		/// removals.
		/// </summary>
		public Hashtable getDataItems()
		{
			return this.downLoadCache;
		}
		/// <summary>
		/// Always passes local as false, so the change is drawn as background progress and the row
		/// can become oldMainProcess.
		/// </summary>
		public void dataItemChanged (Object sender,DownLoadEventArg dle)
		{
			this.updateList (dle.Item,false,dle.CHANGETYPE);
		}
		protected delegate void updateListDelegate (DownLoadItem dli,Boolean local,DownLoadEventArg.MODE mode);
		/// <summary>
		/// Callable from any thread; off the UI thread it runs updateListInvoke through
		/// Control.Invoke, which blocks the caller until the UI thread has applied the change.
		/// </summary>
		public void updateList (DownLoadItem dli,Boolean local,DownLoadEventArg.MODE mode)
		{
			if (this.InvokeRequired)
			{
				updateListDelegate update=new updateListDelegate (this.updateListInvoke);
				object[] param=new Object[3];
				param [0]=dli;
				param [1]=local;
				param [2]=mode;
				this.Invoke (update,param);
				return ;
			}
			this.updateListInvoke (dli,local,mode);
		}
		/// <summary>
		/// Finds the row whose Tag equals the item id by linear scan; an id with no row is ignored,
		/// and DataChanged fires only once the item has reached COMPLETE.
		/// </summary>
		protected void updateListInvoke (DownLoadItem dli,Boolean local,DownLoadEventArg.MODE mode)
		{
			ListViewItem lvi=null;
			foreach (ListViewItem lviTest in this.seriesList.Items)
			{
				if (lviTest.Tag.ToString ().Equals (dli.id))
				{
					lvi=lviTest;
					break;
				}
			}
			if (lvi!=null)
			{
				setListViewDetails (lvi,dli,local);
				if (dli.dstate==DownLoadState.COMPLETE && this.DataChanged!=null)
				{
					this.DataChanged (this,new DownLoadEventArg (dli,mode));
				}
			}
		}

		/// <summary>
		/// Values are indexes into imageList1, assigned to each row's ImageIndex.
		/// </summary>
		protected enum ICONMEANING {COMPLETED=0,ERROR=1,OK=2,DOWNLOADING=3,ATTENTION=4};
		/// <summary>
		/// Replaces the cache with every stored row, highest priority first, and appends a list row
		/// for each, drawn with local set so the icons show OK rather than DOWNLOADING.
		/// </summary>
		public void initData ()
		{
			this.downLoadCache=new Hashtable ();
			SqlConnection connection=null;
			SqlDataReader reader = null;
			try
			{
				connection=DatabasePool.checkOut ();
				String select="select id,isPaused,state,priority,extrainfo from DownloadTable order by priority desc ";
				SqlCommand sc=new SqlCommand (select,connection);
				reader=sc.ExecuteReader ();
				while (reader.Read ())
				{
					// A row that fails to read, such as one with a NULL column that GetString
					// rejects or an id already in the cache that Hashtable.Add rejects, is skipped
					// and the rest still load.
					try
					{
						String id=reader.GetString (0);
						
						String paused=reader.GetString (1);
						// Only the exact text "Y" counts as paused; any other value, such as "N"
						// or "y", loads as not paused.
						bool isPaused=paused.Equals ("Y");
						DownLoadState dstate=DownLoadItem.getDownLoadState (reader.GetInt32 (2));
						int priority=reader.GetInt32 (3);
						String extraInfo=reader.GetString (4);
						DownLoadItem dli=new DownLoadItem ();
						dli.id=id;
						dli.isPaused=isPaused;
						dli.dstate=dstate;
						dli.Priority=priority;
						dli.extraInfo=extraInfo;
						this.downLoadCache.Add (id,dli);
						ListViewItem lvi=this.seriesList.Items.Add (id);
						setListViewDetails (lvi,dli,true);
					}
					catch (Exception ex)
					{

					}
					
				}
				// The reader is closed before the connection goes back to the pool, so the next
				// borrower gets a connection with no open reader.
				reader.Close ();
				DatabasePool.checkIn (connection);
			}
			catch (Exception ex)
			{
				// On failure the reader, if opened, is still closed and the connection returned;
				// the rows loaded so far stay in the list and cache.
				if (reader!=null)
				{
					reader.Close (); 
				}
				DatabasePool.checkIn (connection);
			}
		}
		/// <summary>
		/// Makes the item the highest priority by giving it the current maximum and moving every
		/// nonzero priority above its old value down by one, so the values stay packed. Example:
		/// A=5, B=4, C=3, D=2; moving C (res 3, max 5) turns A into 4 and B into 3, then C into 5,
		/// giving C, A, B, D. Rows with priority 0 are never renumbered.
		/// </summary>
		public bool addToTopOfQueue (String id)
		{
			SqlConnection connection=null;
			SqlTransaction st=null;
			try
			{
				connection=DatabasePool.checkOut ();
				String getPri="select priority from DownloadTable where id=@id";
				String getMax="select max(priority) from DownloadTable";
				SqlCommand sc=new SqlCommand (getMax,connection);
				int max=1;
				try
				{
					// An empty table makes MAX return NULL, the cast throws, and the call reports
					// failure without changes.
					max=(int)sc.ExecuteScalar ();
				}
				catch (Exception ex)
				{
					DatabasePool.checkIn (connection);
					return false;
				}
				sc=new SqlCommand (getPri,connection);
				sc.Parameters.AddWithValue ("@id",id);
				int res=-1;
				try
				{
					// A missing row yields a null scalar whose cast throws, leaving res at -1.
					res=(int)sc.ExecuteScalar ();
				}
				catch (Exception ex)
				{
					res=-1;
				}
				// Already at the top, at priority 0, or not found: nothing is written and the call
				// reports success.
				if (res==max || res==0 || res==-1)
				{
					DatabasePool.checkIn (connection);
					return true;
				}
				
				
				// The id stays a parameter: sc still carries the @id value added for the lookup,
				// and both updates reuse it.
				String setPriority="update DownloadTable set priority="+max+" where id = @id";
				String increase="update DownloadTable set priority=priority-1 where priority!=0 AND priority>"+res+" AND id != @id";
				// Both updates share one transaction, so a failure in either is rolled back and
				// priorities are never left half shifted.
				st=connection.BeginTransaction ();
				sc.Transaction=st;
				sc.CommandText=increase;
				sc.ExecuteNonQuery ();
				sc.CommandText=setPriority;
				sc.ExecuteNonQuery ();
				st.Commit ();
				DatabasePool.checkIn (connection);
				return true;
			}
			catch (Exception ex)
			{
				if (st!=null)
				{
					st.Rollback ();
				}
				DatabasePool.checkIn (connection);
				return false;
			}
		}
		/// <summary>
		/// Exchanges the priorities of two items in one transaction; for example id1 at 4 and id2
		/// at 3 end with id1 at 3 and id2 at 4. Both parameters are attached up front so one
		/// command serves both lookups and both updates; if either id has no row, the cast throws
		/// before the transaction begins and nothing changes.
		/// </summary>
		public bool swapItems (String id1,String id2)
		{
			SqlConnection connection=null;
			SqlTransaction st=null;
			try
			{
				connection=DatabasePool.checkOut ();
				String getPri="select priority from DownloadTable where id=@id1";
				SqlCommand sc=new SqlCommand (getPri,connection);
				sc.Parameters.AddWithValue ("@id1",id1);
				sc.Parameters.AddWithValue ("@id2",id2);
				int val1=(int)sc.ExecuteScalar ();
				getPri="select priority from DownloadTable where id=@id2";
				sc.CommandText=getPri;
				int val2=(int)sc.ExecuteScalar ();
				st=connection.BeginTransaction ();
				String query1="update DownLoadTable set priority="+val1+" where id=@id2";
				String query2="update DownLoadTable set priority="+val2+" where id=@id1";
				sc.Transaction=st;
				sc.CommandText=query1;
				sc.ExecuteNonQuery ();
				sc.CommandText=query2;
				sc.ExecuteNonQuery ();
				st.Commit ();
				DatabasePool.checkIn (connection);
				return true;
			}
			catch (Exception ex)
			{
				if (st!=null)
				{
					st.Rollback ();
				}
				DatabasePool.checkIn (connection);
				return false;
			}
		}
		/// <summary>
		/// Sets a row's status text and icon from the item's state and pause flag, then stamps the
		/// id into Tag, which is how every other method finds the row. local true means the change
		/// came from this panel or the stored queue and shows the OK icon; false means a background
		/// update, which shows DOWNLOADING and usually records the row as oldMainProcess. Returns
		/// false if anything throws, leaving the row partly updated.
		/// </summary>
		protected bool  setListViewDetails (ListViewItem lvi,DownLoadItem dli,Boolean local)
		{
			try
			{
				// Background updates first reset the previous active row to OK; for example a
				// RETRIEVING update for row X while Y was active turns Y to OK, then X to
				// DOWNLOADING with text Retrieving, and X becomes oldMainProcess.
				if (this.oldMainProcess!=null  && local==false)
				{
					oldMainProcess.ImageIndex=(int) ICONMEANING.OK;
				}
				// Rows added by id have one subitem; the status column needs a second before
				// SubItems[1] can be written.
				if (lvi.SubItems.Count==1)
				{
					lvi.SubItems.Add ("");

				}
				// ABORTED, FAILED and COMPLETE are end states, so a background update for them
				// clears oldMainProcess.
				if (dli.dstate==DownLoadState.ABORTED)
				{
					if (local==false)
					{
						this.oldMainProcess=null;
					}
					lvi.SubItems [1].Text="Aborted";
					lvi.ImageIndex=(int)ICONMEANING.ERROR;

				}
				else
				{
					if (dli.dstate==DownLoadState.FAILED)
					{
						if (local==false)
						{
							oldMainProcess=null;
						}
						// For FAILED, extraInfo holds the failure text shown after the label.
						lvi.SubItems [1].Text="Failed: "+dli.extraInfo;
						lvi.ImageIndex=(int)ICONMEANING.ERROR;
					}
					else
					{
						if (dli.dstate==DownLoadState.DOWNLOADED)
						{
							// A paused DOWNLOADED item waits for the import dialog that a double
							// click opens, so it shows the ATTENTION icon.
							if (dli.isPaused==false)
							{
								if (local==false)
								{
									this.oldMainProcess=lvi;
								}
								if (local==true)
								{
									lvi.ImageIndex=(int) ICONMEANING.OK;
								}
								else
								{
									lvi.ImageIndex=(int)ICONMEANING.DOWNLOADING;
								}

								// For DOWNLOADED, extraInfo holds the downloaded file path.
								lvi.SubItems [1].Text="Downloaded to "+dli.extraInfo;
							}
							else
							{
								lvi.ImageIndex=(int) ICONMEANING.ATTENTION;
								lvi.SubItems [1].Text="Input required (file parsing)";
							}
						}
						else
						{
							if (dli.dstate==DownLoadState.COMPLETE)
							{
								if (local==false)
								{
									oldMainProcess=null;
								}
								lvi.SubItems [1].Text="Completed";
								lvi.ImageIndex=(int) ICONMEANING.COMPLETED;
							}
							else
							{
								if (dli.dstate==DownLoadState.LOADED)
								{
									if (dli.isPaused==false)
									{

										if (local==false)
										{
											this.oldMainProcess=lvi;
										}
										if (local==true)
										{
											lvi.ImageIndex=(int) ICONMEANING.OK;
										}
										else
										{
											lvi.ImageIndex=(int) ICONMEANING.DOWNLOADING;
										}

										lvi.SubItems [1].Text="Loaded into database";
									}
									else
									{
										lvi.ImageIndex=(int) ICONMEANING.ATTENTION;
										lvi.SubItems [1].Text="Input required (data selection)";
									}

								}
								else
								{
									// NONE switches the icon but, unlike the other active states,
									// does not record the row as oldMainProcess.
									if (dli.dstate==DownLoadState.NONE)
									{
										lvi.SubItems [1].Text="Awaiting Processing";
										if (local==true)
										{
											lvi.ImageIndex=(int) ICONMEANING.OK;
										}
										else
										{
											lvi.ImageIndex=(int) ICONMEANING.DOWNLOADING;
										}

									}
									else
									{
										if (dli.dstate==DownLoadState.RETRIEVING)
										{
											if (local==false)
											{
												this.oldMainProcess=lvi;
											}
											lvi.SubItems [1].Text="Retrieving";
											if (local==true)
											{
												lvi.ImageIndex=(int) ICONMEANING.OK;
											}
											else
											{
												lvi.ImageIndex=(int) ICONMEANING.DOWNLOADING;
											}

										}
										else
										{
											if (dli.dstate==DownLoadState.PARSED)
											{
												if (dli.isPaused==false)
												{
													if (local==false)
													{
														this.oldMainProcess=lvi;
													}

													if (local==true)
													{
														lvi.ImageIndex=(int) ICONMEANING.OK;
													}
													else
													{
														lvi.ImageIndex=(int)ICONMEANING.DOWNLOADING;
													}

													if (local==true)
													{
														lvi.SubItems [1].Text="Awaiting data loading";
													}
													else
													{
														lvi.SubItems [1].Text="Loading data";
													}
												}
												else
												{
													// A paused PARSED item clears oldMainProcess even
													// for local changes; its double click opens a header
													// selection dialog.
													oldMainProcess=null;
													lvi.ImageIndex=(int) ICONMEANING.ATTENTION;
													lvi.SubItems [1].Text="Parsing information required";
												}
											}
											else
											{
												// A state matched by none of these branches keeps
												// its previous text and icon; only the Tag below is
												// set.
												if (dli.dstate==DownLoadState.CONVERTED)
												{
													if (local==false)
													{
														this.oldMainProcess=lvi;
													}

													lvi.SubItems [1].Text="Parsing file";
													if (local==true)
													{
														lvi.ImageIndex=(int) ICONMEANING.OK;
													}
													else
													{
														lvi.ImageIndex=(int) ICONMEANING.DOWNLOADING;
													}
												}
											}
										}
									}
								}
							}
						}					
					}
				}
				// Tag is written last, so a row just created by Items.Add gets its id here.
				lvi.Tag=dli.id;
				return true;
			}
			catch(Exception ex)
			{
				return false;
			}
		}
		/// <summary>
		/// Moves the item to the lowest nonzero priority by adding one to every other nonzero
		/// priority and setting the item to 1; values keep their relative order but may leave gaps.
		/// Example: A=3, B=2, C=1; moving B gives A=4, C=2, B=1, so the order becomes A, C, B. Rows
		/// at priority 0 are never changed.
		/// </summary>
		public bool addToBottomOfQueue (String id)
		{
			SqlConnection connection=null;
			SqlTransaction st=null;
			try
			{
				connection=DatabasePool.checkOut ();
				String getPri="select priority from DownloadTable where id=@id";
				SqlCommand sc=new SqlCommand (getPri,connection);
				sc.Parameters.AddWithValue ("@id",id);
				int res=-1;
				try
				{
					res=(int)sc.ExecuteScalar ();
				}
				catch (Exception ex)
				{
					res=-1;
				}
				// Priority 0 is left alone and reported as success; an id with no row (res -1) is
				// reported as failure.
				if (res==0)
				{
					DatabasePool.checkIn (connection);
					return true;
				}
				if (res==-1)
				{
					DatabasePool.checkIn (connection);
					return false;
				}
				String setPriority="update DownloadTable set priority=1 where id = @id";
				String increase="update DownloadTable set priority=priority+1 where priority!=0 AND id != @id";
				// One transaction keeps the shift and the new value together and rolls both back
				// on failure.
				st=connection.BeginTransaction ();
				sc.Transaction=st;
				sc.CommandText=increase;
				sc.ExecuteNonQuery ();
				sc.CommandText=setPriority;
				sc.ExecuteNonQuery ();
				st.Commit ();
				DatabasePool.checkIn (connection);
				return true;
			}
			catch (Exception ex)
			{
				if (st!=null)
				{
					st.Rollback ();
				}
				DatabasePool.checkIn (connection);
				return false;
			}
		}
		/// <summary>
		/// Removes a queued item: stops it in the DataProcess, deletes its stored record and, if
		/// that succeeded, its meta information and list row, then drops it from the cache and
		/// raises DataChanged with a null item. An item with no list row returns false and nothing
		/// else happens.
		/// </summary>
		public bool RemoveDataItem (DownLoadItem dli)
		{
			try
			{
				ListViewItem lvi=null;
				for (int i=0;i<this.seriesList.Items.Count;i++)
				{
					ListViewItem lviTest=this.seriesList.Items [i];
					String id=this.seriesList.Items [i].Tag.ToString ();
					if (dli.id.Equals (id))
					{
						lvi=lviTest;
						break;
					}
				}
				if (lvi==null)
				{
					return false;
				}
				// The abort is requested before the stored record is deleted.
				this.dp.AbortItem (dli.id);
				if (DownLoadItem.removeDownLoadItem (dli.id)==true)
				{
					DownLoadItem.removeAllMetaInformation (dli.id);
					this.seriesList.BeginUpdate ();
					seriesList.Items.Remove (lvi);
					this.seriesList.EndUpdate ();
				}
				// The cache entry and the event are handled even when the stored record could not
				// be removed.
				if (this.downLoadCache.ContainsKey (dli.id))
				{
					this.downLoadCache.Remove (dli.id);
				}
				if (this.DataChanged!=null)
				{
					this.DataChanged (this, new DownLoadEventArg (null, DownLoadEventArg.MODE.BOTH));
				}
				return true;
			}
			catch (Exception ex)
			{
				return false;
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DownloadPanel));
			this.upButton = new System.Windows.Forms.Button();
			this.downButton = new System.Windows.Forms.Button();
			this.topButton = new System.Windows.Forms.Button();
			this.bottomButton = new System.Windows.Forms.Button();
			this.deleteButton = new System.Windows.Forms.Button();
			this.seriesList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.restartButton = new System.Windows.Forms.Button();
			this.abortButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// upButton
			// 
			this.upButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.upButton.Location = new System.Drawing.Point(288, 80);
			this.upButton.Name = "upButton";
			this.upButton.Size = new System.Drawing.Size(48, 23);
			this.upButton.TabIndex = 1;
			this.upButton.Text = "Up";
			this.upButton.Click += new System.EventHandler(this.upButton_Click);
			// 
			// downButton
			// 
			this.downButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.downButton.Location = new System.Drawing.Point(288, 128);
			this.downButton.Name = "downButton";
			this.downButton.Size = new System.Drawing.Size(48, 23);
			this.downButton.TabIndex = 2;
			this.downButton.Text = "Down";
			this.downButton.Click += new System.EventHandler(this.downButton_Click);
			// 
			// topButton
			// 
			this.topButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.topButton.Location = new System.Drawing.Point(288, 40);
			this.topButton.Name = "topButton";
			this.topButton.Size = new System.Drawing.Size(48, 23);
			this.topButton.TabIndex = 3;
			this.topButton.Text = "Top";
			this.topButton.Click += new System.EventHandler(this.topButton_Click);
			// 
			// bottomButton
			// 
			this.bottomButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bottomButton.Location = new System.Drawing.Point(288, 176);
			this.bottomButton.Name = "bottomButton";
			this.bottomButton.Size = new System.Drawing.Size(48, 23);
			this.bottomButton.TabIndex = 4;
			this.bottomButton.Text = "Bottom";
			this.bottomButton.Click += new System.EventHandler(this.bottomButton_Click);
			// 
			// deleteButton
			// 
			this.deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.deleteButton.Location = new System.Drawing.Point(208, 296);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.TabIndex = 5;
			this.deleteButton.Text = "Delete";
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// seriesList
			// 
			this.seriesList.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.seriesList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.columnHeader1,
																						 this.columnHeader2});
			this.seriesList.FullRowSelect = true;
			this.seriesList.GridLines = true;
			this.seriesList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.seriesList.HideSelection = false;
			this.seriesList.Location = new System.Drawing.Point(8, 8);
			this.seriesList.Name = "seriesList";
			this.seriesList.Size = new System.Drawing.Size(272, 272);
			this.seriesList.SmallImageList = this.imageList1;
			this.seriesList.TabIndex = 6;
			this.seriesList.View = System.Windows.Forms.View.Details;
			this.seriesList.DoubleClick += new System.EventHandler(this.seriesList_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "SeriesId";
			this.columnHeader1.Width = 94;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Progress";
			this.columnHeader2.Width = 161;
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// restartButton
			// 
			this.restartButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.restartButton.Location = new System.Drawing.Point(16, 296);
			this.restartButton.Name = "restartButton";
			this.restartButton.TabIndex = 7;
			this.restartButton.Text = "Retry";
			this.restartButton.Click += new System.EventHandler(this.restartButton_Click);
			// 
			// abortButton
			// 
			this.abortButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.abortButton.Location = new System.Drawing.Point(104, 296);
			this.abortButton.Name = "abortButton";
			this.abortButton.TabIndex = 8;
			this.abortButton.Text = "Stop";
			this.abortButton.Click += new System.EventHandler(this.abortButton_Click);
			// 
			// DownloadPanel
			// 
			this.Controls.Add(this.abortButton);
			this.Controls.Add(this.restartButton);
			this.Controls.Add(this.seriesList);
			this.Controls.Add(this.deleteButton);
			this.Controls.Add(this.bottomButton);
			this.Controls.Add(this.topButton);
			this.Controls.Add(this.downButton);
			this.Controls.Add(this.upButton);
			this.Name = "DownloadPanel";
			this.Size = new System.Drawing.Size(352, 328);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Hosts the panel alone in a form with a fresh ThreadManager; startBackground is not
		/// called, so the queue is shown but no processing starts.
		/// </summary>
		public static void aMain (String[] args)
		{
			Form form=new Form ();
			form.Size=new Size (440,340);
			DownloadPanel dPanel=new DownloadPanel ();
			dPanel.ThreadManager=new ThreadManager ();
			dPanel.Size=new Size (400,300);
			dPanel.Location=new Point (5,5);
			dPanel.Anchor=((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right));
			form.Controls.Add (dPanel);
			Application.Run (form);
		}
		/// <summary>
		/// The selection is copied into an array first because removing rows while enumerating
		/// SelectedItems would change that collection. For each item it requests an abort, deletes
		/// the file named by extraInfo if it exists, removes meta information and the stored
		/// record, and drops the row only when the record removal succeeded; one DataChanged with a
		/// null item follows.
		/// </summary>
		private void deleteButton_Click(object sender, System.EventArgs e)
		{

			if (this.seriesList.SelectedItems.Count==0)
			{
				return;
			}
			ListViewItem []lviA=new ListViewItem [this.seriesList.SelectedItems.Count];
			int a=this.seriesList.SelectedItems.Count-1;
			foreach (ListViewItem lvi in this.seriesList.SelectedItems)
			{
				lviA [a--]=lvi;
			}
			for (int i=0;i<lviA.Length;i++)
			{
				ListViewItem lvi=lviA [i];
				String id=lviA [i].Tag.ToString ();
				this.dp.AbortItem (id);
				// Any error reading the item or deleting its file is ignored so the rest of the
				// removal still runs.
				try
				{
					DownLoadItem dli=DownLoadItem.getDownLoadItem (id);
					if (File.Exists (dli.extraInfo))
					{
						File.Delete (dli.extraInfo);
					}
				}
				catch (Exception ex)
				{
				}
				DownLoadItem.removeAllMetaInformation (id);
				if (DownLoadItem.removeDownLoadItem (id)==true)
				{
					this.seriesList.BeginUpdate ();
					seriesList.Items.Remove (lvi);
					this.seriesList.EndUpdate ();
				}
				if (this.downLoadCache.ContainsKey (id))
				{
					this.downLoadCache.Remove (id);
				}
			}
			if (this.DataChanged!=null)
			{
				this.DataChanged (this, new DownLoadEventArg (null, DownLoadEventArg.MODE.BOTH));
			}
		}

		protected delegate bool consumeDataItemDelegate (DownLoadItem dli,DictionaryEntry [] metaInfo);
		/// <summary>
		/// Returns false for an id already in the list or cache; otherwise replaces its meta
		/// information with metaInfo, stores the item, puts it at the bottom of the queue and
		/// appends its row, drawn as a local change. Any exception yields false.
		/// </summary>
		public bool ConsumeDataItem(DownLoadItem dli,DictionaryEntry [] metaInfo)
		{
			// The parse stage queues platforms from its worker thread; like updateList, the call is
			// marshalled to the UI thread, the only one that may touch the list.
			if (this.InvokeRequired)
			{
				// Invoke returns the boxed bool produced by the call on the UI thread.
				return (bool)this.Invoke (new consumeDataItemDelegate (this.ConsumeDataItem),new object[] {dli,metaInfo});
			}
			try
			{
				foreach (ListViewItem tlvi in this.seriesList.Items)
				{
					if (tlvi.Tag.ToString ().Equals (dli.id))
					{
						return false;
					}
				}
				if (this.downLoadCache.ContainsKey (dli.id))
				{
					return false;
				}
				// Old meta information for this id is cleared first, so only the entries in
				// metaInfo remain; a null metaInfo leaves none.
				DownLoadItem.removeAllMetaInformation (dli.id);
				if (metaInfo!=null)
				{
					for (int i=0;i<metaInfo.Length;i++)
					{
						DownLoadItem.setMetaInformation (dli.id, metaInfo[i]);
					}
				}
				DownLoadItem.setDownLoadItem (dli.id, dli);
				// The row and cache entry are added only once the queue position has been stored.
				if (this.addToBottomOfQueue(dli.id)==true)
				{
					ListViewItem lvi=this.seriesList.Items.Add (dli.id);
					setListViewDetails (lvi,dli,true);
					this.downLoadCache.Add (dli.id,dli);
					
					return true;
				}
				else
				{
					return false;
				}
				
			}
			catch (Exception ex)
			{
				return false;
			}
		}
		/// <summary>
		/// Same queueing as ConsumeDataItem but without marshalling and without touching meta
		/// information, so callers such as the import path set the meta entries first; duplicates
		/// and errors end silently.
		/// </summary>
		public void addDataItem (DownLoadItem dli)
		{
			try
			{
				foreach (ListViewItem tlvi in this.seriesList.Items)
				{
					if (tlvi.Tag.ToString ().Equals (dli.id))
					{
						return;
					}
				}
				if (this.downLoadCache.ContainsKey (dli.id))
				{
					return;
				}
				DownLoadItem.setDownLoadItem (dli.id, dli);
				if (this.addToBottomOfQueue(dli.id)==true)
				{
					ListViewItem lvi=this.seriesList.Items.Add (dli.id);
					setListViewDetails (lvi,dli,true);
					this.downLoadCache.Add (dli.id,dli);
					return;
				}
			}
			catch (Exception ex)
			{
				return;
			}
		}
		/// <summary>
		/// The selection is stored in reverse because SelectedItems lists rows in index order, and
		/// sending the lowest row to the top first, then each higher one, keeps their relative
		/// order. Example: A=5, B=4, C=3, D=2 with B and D selected: D goes to 5 (A 4, B 3, C 2),
		/// then B goes to 5 (D 4, A 3), giving B, D, A, C in both the table and the list.
		/// </summary>
		private void topButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this.seriesList.SelectedItems.Count==0)
				{
					return;
				}
				ListViewItem []lviA=new ListViewItem [this.seriesList.SelectedItems.Count];
				int a=this.seriesList.SelectedItems.Count-1;
				foreach (ListViewItem lvi in this.seriesList.SelectedItems)
				{
					lviA [a--]=lvi;
				}
				this.seriesList.BeginUpdate ();
				for (int i=0;i<lviA.Length;i++)
				{
					String keyValue=lviA [i].Tag.ToString ();
					// A row moves only when the database update succeeded, so the list keeps
					// matching the table.
					if (addToTopOfQueue (keyValue)==true)
					{
						ListViewItem lvi1=lviA [i];
						seriesList.Items.Remove (lvi1);
						seriesList.Items.Insert (0, lvi1);
					}
				}
				this.seriesList.EndUpdate ();
			}
			catch (Exception ex)
			{this.seriesList.EndUpdate ();}
		}

		/// <summary>
		/// Here the selection keeps its order: each item is sent to the bottom in turn, so the
		/// first selected ends above the later ones. Example: A=3, B=2, C=1 with A and B selected:
		/// A gives B=3, C=2, A=1, then B gives C=3, A=2, B=1, so the order becomes C, A, B.
		/// </summary>
		private void bottomButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this.seriesList.SelectedItems.Count==0)
				{
					return;
				}
				ListViewItem []lviA=new ListViewItem [this.seriesList.SelectedItems.Count];
				int a=0;
				foreach (ListViewItem lvi in this.seriesList.SelectedItems)
				{
					lviA [a++]=lvi;
				}
				this.seriesList.BeginUpdate ();
				for (int i=0;i<lviA.Length;i++)
				{
					String keyValue=lviA [i].Tag.ToString ();
					if (addToBottomOfQueue (keyValue)==true)
					{
						ListViewItem lvi1=lviA [i];
						this.seriesList.Items.Remove (lvi1);
						this.seriesList.Items.Add (lvi1);
					}
				}
				this.seriesList.EndUpdate ();
			}
			catch (Exception ex)
			{this.seriesList.EndUpdate ();}
		}

		/// <summary>
		/// Indexes are captured before any move, and rows are handled bottom-most first so a moved
		/// row does not land on a selected row still waiting. Example: A, B, C, D with B and C
		/// selected: C swaps with D giving A, B, D, C, then B swaps with D giving A, D, B, C.
		/// </summary>
		private void downButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this.seriesList.SelectedItems.Count==0)
				{
					return;
				}
				ListViewItem []lviA=new ListViewItem [this.seriesList.SelectedItems.Count];
				int a=this.seriesList.SelectedItems.Count-1;

				int []indexes=new int [lviA.Length];
				foreach (ListViewItem lvi in this.seriesList.SelectedItems)
				{
					indexes [a]=lvi.Index;
					lviA [a--]=lvi;
				}
				this.seriesList.BeginUpdate ();
				for (int i=0;i<lviA.Length;i++)
				{
					// The last row has nothing below it and is skipped.
					if (indexes [i]<this.seriesList.Items.Count -1)
					{
						int curIndex=indexes [i];
						ListViewItem lvi1=lviA [i];
						ListViewItem lvi2=this.seriesList.Items [curIndex+1];
						// The two priorities are exchanged in the table first; only then are both
						// rows removed and reinserted in swapped places.
						if (this.swapItems (lvi1.Tag.ToString (),lvi2.Tag.ToString ())==true)
						{
							this.seriesList.Items.Remove (lvi1);
							this.seriesList.Items.Remove (lvi2);
							this.seriesList.Items.Insert (curIndex,lvi2);
							this.seriesList.Items.Insert (curIndex+1,lvi1);
						}
					}
				}
				this.seriesList.EndUpdate ();
		}
			catch (Exception ex)
			{this.seriesList.EndUpdate ();}
}

		/// <summary>
		/// Rows are handled top-most first, the first row is skipped, and each selected row swaps
		/// with the row above. Example: A, B, C, D with B and C selected: B swaps with A giving B,
		/// A, C, D, then C swaps with A giving B, C, A, D.
		/// </summary>
		private void upButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this.seriesList.SelectedItems.Count==0)
				{
					return;
				}
				ListViewItem []lviA=new ListViewItem [this.seriesList.SelectedItems.Count];
				int a=0;
				int []indexes=new int [lviA.Length];
				foreach (ListViewItem lvi in this.seriesList.SelectedItems)
				{
					indexes [a]=lvi.Index;
					lviA [a++]=lvi;
				}
				this.seriesList.BeginUpdate ();
				for (int i=0;i<lviA.Length;i++)
				{
					if (indexes [i]!=0)
					{
						int curIndex=indexes [i];
						ListViewItem lvi1=lviA [i];
						ListViewItem lvi2=this.seriesList.Items [curIndex-1];
						if (this.swapItems (lvi1.Tag.ToString (),lvi2.Tag.ToString ())==true)
						{
							this.seriesList.Items.Remove (lvi1);
							this.seriesList.Items.Remove (lvi2);
							this.seriesList.Items.Insert (curIndex-1,lvi1);
							this.seriesList.Items.Insert (curIndex,lvi2);
						}
					}
				}
				this.seriesList.EndUpdate ();
			}
			catch (Exception ex)
			{this.seriesList.EndUpdate ();}
		}

		/// <summary>
		/// Runs on double click and acts on the first selected row only. A paused DOWNLOADED item
		/// opens the import dialog; a paused PARSED item opens the header selection dialog chosen
		/// by its type meta entry; other states do nothing. Choices are stored as type and header
		/// meta entries and the item is unpaused.
		/// </summary>
		private void seriesList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.seriesList.SelectedItems.Count==0)
				return;
			ListViewItem lvi=this.seriesList.SelectedItems [0];
			if (lvi.Tag!=null)
			{
				try
				{
					DownLoadItem dli=DownLoadItem.getDownLoadItem (lvi.Tag.ToString ());
					try
					{
						// extraInfo holds the temp file path in the paused DOWNLOADED and PARSED
						// states; without the file no dialog can work, so the item is marked
						// FAILED with a message asking for a restart.
						if (dli.isPaused && (dli.dstate==DownLoadState.DOWNLOADED || dli.dstate==DownLoadState.PARSED) && File.Exists (dli.extraInfo)==false)
						{
							// The item is read again before being marked FAILED, then redrawn with
							// local false.
							dli=DownLoadItem.getDownLoadItem(dli.id);
							dli.dstate=DownLoadState.FAILED;
							dli.extraInfo="Restart required as temp file has been deleted";
							if (DownLoadItem.setDownLoadItem (dli.id, dli)==true)
							{
								setListViewDetails (lvi,dli,false);
							}
							return;
						}
						if (dli.isPaused==true && dli.dstate==DownLoadState.DOWNLOADED)
						{
							//loading must be performed
							ImportForm f=new ImportForm();
							f.FileName=dli.extraInfo;
							f.ShowDialog();
							// A null LastForm means the import dialog ended without a result form,
							// and the item stays paused.
							if (f.LastForm==null)
							{
								return;
							}
							if (f.LastForm.DialogResult==DialogResult.OK)
							{
								// An OK result comes from an EnsureOKForm, whose flags say whether
								// the file was registered as a dataset, a platform or both.
								EnsureOKForm eof=(EnsureOKForm)f.LastForm;
								// Dataset registration turns this item into an unpaused PARSED
								// dataset item; its previous type and header entries are replaced
								// by the dataset headers.
								if (eof.RegisterDataset)
								{
									dli.isPaused=false;
									dli.dstate=DownLoadState.PARSED;
									DownLoadItem.removeAllMetaInformation (dli.id,"type");
									DownLoadItem.removeAllMetaInformation (dli.id,"header");
									DownLoadItem.setMetaInformation (dli.id, new DictionaryEntry ("type", "dataset"));
									for (int i=0;i<eof.DataSetHeaders.Length;i++)
									{
										DownLoadItem.setMetaInformation (dli.id, new DictionaryEntry ("header", eof.DataSetHeaders [i]));
									}
									if (DownLoadItem.setDownLoadItem (dli.id, dli)==true)
									{
										setListViewDetails (lvi,dli,true);
									}
								}
								// Platform-only registration does the same with type platform and
								// the platform headers.
								if (eof.RegisterDataset==false && eof.RegisterPlatform==true)
								{
									dli.isPaused=false;
									dli.dstate=DownLoadState.PARSED;
									DownLoadItem.removeAllMetaInformation (dli.id,"type");
									DownLoadItem.removeAllMetaInformation (dli.id,"header");
									DownLoadItem.setMetaInformation (dli.id, new DictionaryEntry ("type", "platform"));
									for (int i=0;i<eof.PlatformHeaders.Length;i++)
									{
										DownLoadItem.setMetaInformation (dli.id, new DictionaryEntry ("header", eof.PlatformHeaders [i]));
									}
									if (DownLoadItem.setDownLoadItem (dli.id, dli)==true)
									{
										setListViewDetails (lvi,dli,true);
									}
								}
								// With both flags set, this item was already turned into the
								// dataset above, and a second item is queued for the platform,
								// named by platformIdName with PlatformFile as its file; its meta
								// entries are set before addDataItem, which leaves them in place.
								if (eof.RegisterDataset==true && eof.RegisterPlatform==true)
								{
									DownLoadItem ndli=new DownLoadItem ();
									ndli.id=eof.platformIdName;
									ndli.extraInfo=eof.PlatformFile;
									ndli.isPaused=false;
									ndli.dstate=DownLoadState.PARSED;
									DownLoadItem.removeAllMetaInformation (ndli.id,"type");
									DownLoadItem.removeAllMetaInformation (ndli.id,"header");
									DownLoadItem.setMetaInformation (ndli.id, new DictionaryEntry ("type", "platform"));
									for (int i=0;i<eof.PlatformHeaders.Length;i++)
									{
										DownLoadItem.setMetaInformation (ndli.id, new DictionaryEntry ("header", eof.PlatformHeaders [i]));
									}
									addDataItem (ndli);
								}
							}
						}
						else
						{
							if (dli.isPaused==true && dli.dstate==DownLoadState.PARSED)
							{
								//load the temp data into the "platform table
								//extra info is the temp file name
								if (dli.parsedObject==null)
								{
									try
									{
										dli.parsedObject=new GEOParser (dli.extraInfo, false);
									}
									catch (Exception)
									{
										//file error so reset item
										dli.dstate=DownLoadState.NONE;
										dli.isPaused=false;
										DownLoadItem.setDownLoadItem(dli.id,dli);
										return;
									}
								}
								DictionaryEntry []types=DownLoadItem.getMetaInformation (dli.id, "type");
								// Without a type entry no dialog can be chosen, and the item stays
								// paused.
								if (types.Length==0)
								{
									return;
								}
								String type=types[0].Value.ToString ();
								if (type.Equals ("sample"))
								{
									com.elvanex.dialogs.SeriesSelectionDialog ssd=new com.elvanex.dialogs.SeriesSelectionDialog ();
									ssd.setParsed (dli.parsedObject);
									if (ssd.ShowDialog()==DialogResult.OK)
									{
										// Each root header maps to an array of subheaders, stored
										// as one header entry per pair joined by a tab; root R
										// with subheaders x and y stores R, tab, x and R, tab, y.
										Hashtable headers=ssd.getHeaders();

										foreach( string rootHeader in headers.Keys )
										{
											string []subHeaders=(string []) headers[rootHeader];
											foreach( string strHdr in subHeaders) {
												DownLoadItem.setMetaInformation (dli.id, new DictionaryEntry ("header", rootHeader+"\t"+strHdr));
											}
				
										}
										// The state stays PARSED, so clearing the pause and
										// redrawing as local shows Awaiting data loading; the
										// headers are added to any existing header entries rather
										// than replacing them.
										dli.isPaused=false;
										if (DownLoadItem.setDownLoadItem (dli.id, dli)==true)
										{
											setListViewDetails (lvi,dli,true);
										}
									}
								}
								if (type.Equals ("platform"))
								{
									PlatformSelectionDialog psd=new PlatformSelectionDialog ();
									psd.setParsed (dli.parsedObject);
									if (psd.ShowDialog()==DialogResult.OK)
									{
										String []headers=psd.getHeaders ();
										foreach (String str in headers)
										{
											DownLoadItem.setMetaInformation (dli.id, new DictionaryEntry ("header", str));
										}
										dli.isPaused=false;
										if (DownLoadItem.setDownLoadItem (dli.id, dli)==true)
										{
											setListViewDetails (lvi,dli,true);
										}
									}
								}
								if (type.Equals ("dataset"))
								{
									DatasetSelectionDialog dsd=new DatasetSelectionDialog();
									dsd.setParsed (dli.parsedObject);
									if (dsd.ShowDialog ()==DialogResult.OK)
									{
										string []headers=dsd.getHeaders ();
										// An empty dataset selection leaves the item paused.
										if (headers.Length!=0)
										{
											for (int i=0;i<headers.Length;i++)
											{
												DownLoadItem.setMetaInformation (dli.id, new DictionaryEntry ("header", headers [i]));
											}
											dli.isPaused=false;
											if (DownLoadItem.setDownLoadItem (dli.id, dli)==true)
											{
												setListViewDetails (lvi,dli,true);
											}
										}
									}
								}				
							}
						}
					}
					catch (Exception ex)
					{
						// Any error while handling the dialogs marks the item FAILED and redraws
						// it as a background change, which also resets the previous active row.
						dli=DownLoadItem.getDownLoadItem (dli.id);
						dli.dstate=DownLoadState.FAILED;
						if (DownLoadItem.setDownLoadItem (dli.id, dli)==true)
						{
							setListViewDetails (lvi,dli,false);
						}
					}
				}
				catch (Exception ex)
				{
				}
			}
		}

		/// <summary>
		/// For each selected item it deletes the file named by extraInfo if it exists, stores
		/// ABORTED, redraws the row, then asks the DataProcess to abort it.
		/// </summary>
		private void abortButton_Click(object sender, System.EventArgs e)
		{
			//stop the load or download (pretty much the same)
			if (this.seriesList.SelectedItems.Count==0)
			{
				return;
			}
			ListViewItem []lviA=new ListViewItem [this.seriesList.SelectedItems.Count];
			int a=this.seriesList.SelectedItems.Count-1;
			foreach (ListViewItem lvi in this.seriesList.SelectedItems)
			{
				lviA [a--]=lvi;
			}
			for (int i=0;i<lviA.Length;i++)
			{
				ListViewItem lvi=lviA [i];
				String keyValue=lviA [i].Tag.ToString ();
				DownLoadItem dli=DownLoadItem.getDownLoadItem (keyValue);
				try
				{
					if (File.Exists (dli.extraInfo))
					{
						File.Delete (dli.extraInfo);
					}
				}
				catch (Exception ex)
				{
				}
				// The state is stored before the abort request; file deletion errors are ignored.
				dli.dstate=DownLoadState.ABORTED;
				if (DownLoadItem.setDownLoadItem (keyValue, dli)==true)
				{
					setListViewDetails (lvi,dli,true);
				}
				this.dp.AbortItem (keyValue);
			}
			
		}

		/// <summary>
		/// Resets each selected item to NONE and unpaused so it shows Awaiting Processing, after
		/// deleting the file named by extraInfo; the DataProcess is not called here.
		/// </summary>
		private void restartButton_Click(object sender, System.EventArgs e)
		{
			if (this.seriesList.SelectedItems.Count==0)
			{
				return;
			}
			ListViewItem []lviA=new ListViewItem [this.seriesList.SelectedItems.Count];
			int a=this.seriesList.SelectedItems.Count-1;
			foreach (ListViewItem lvi in this.seriesList.SelectedItems)
			{
				lviA [a--]=lvi;
			}
			for (int i=0;i<lviA.Length;i++)
			{
				ListViewItem lvi=lviA [i];
				String keyValue=lviA [i].Tag.ToString ();
				DownLoadItem dli=DownLoadItem.getDownLoadItem (keyValue);
				try
				{
					if (File.Exists (dli.extraInfo))
					{
						File.Delete (dli.extraInfo);
					}
				}
				catch (Exception ex)
				{
				}
				// The file is already deleted when a COMPLETE item is met; the return shows the
				// message and skips every later selected item, while earlier ones stay reset.
				if (dli.dstate==DownLoadState.COMPLETE)
				{
					MessageBox.Show ("If you wish to restart a job that has completed, you should delete and then resubmit it","Job is Complete");
					return;
				}
				dli.dstate=DownLoadState.NONE;
				dli.isPaused=false;
				
				if (DownLoadItem.setDownLoadItem (keyValue, dli)==true)
				{
					setListViewDetails (lvi,dli,true);
				}
			}

		}
	}
}
