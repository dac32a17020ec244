/*
 * Shows two platform lists: local platforms that have a stored description, and platforms that
 * appear only in the GEO cache table. Each row is coloured by its state, and the second column is
 * drawn as a link. initData first rewrites the cache flags, then reads the dirty, new and GEO-only
 * ids and fills both lists, painting ids reported by DownloadPanel in the processing colour. The
 * mouse handlers find the column under the pointer by summing column widths, and a click on the
 * link column opens the platform's GEO page and records it in urlCache. Remove deletes the
 * selected local platforms, raises DataChanged and reloads on a worker thread, which initData
 * marshals back onto the UI thread.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Threading;
using System.Runtime.CompilerServices;

using com.elvanex.util;

namespace com.elvanex.geo
{
	/// <summary>
	/// The platforms tab: the platforms loaded locally and those GEO offers, each linked to its GEO
	/// page, with Retrieve, Update and Remove.
	/// </summary>
	public partial class PlatformEditPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// An underlined font which, together with the visited and unvisited colours, makes the
		/// second column look like a hyperlink in both lists.
		/// </summary>
		protected System.Drawing.Font UrlFont = new System.Drawing.Font(FontFamily.GenericSansSerif,8,FontStyle.Underline);
		protected System.Drawing.Color visitedColor=Color.Purple;
		protected System.Drawing.Color unvisitedColor=Color.Blue;
		/// <summary>
		/// Maps each platform id whose page has been opened to its URL. It outlives reloads, so
		/// initData paints those links in the visited colour.
		/// </summary>
		protected Hashtable urlCache=new Hashtable();

		/// <summary>
		/// newColor also marks dirty local platforms. processingColor marks ids held by
		/// DownloadPanel and overrides newColor wherever both apply.
		/// </summary>
		protected System.Drawing.Color newColor=Color.AliceBlue;
		protected System.Drawing.Color normalColor=Color.LightGray;
		protected System.Drawing.Color dirtyColor=Color.Firebrick;
		protected System.Drawing.Color processingColor=Color.CadetBlue;

		/// <summary>
		/// Backing delegate for DataChanged; the synchronized add and remove accessors lock on the
		/// instance while changing it.
		/// </summary>
		private EventHandler dataChanged;
		public event EventHandler DataChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { dataChanged+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { dataChanged-=value; }
		}

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ListView retrievedList;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ListView noneRetrievedList;
		private System.Windows.Forms.Button retrieveButton;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Optional source of the ids currently being processed, read through getDataItems. A null
		/// panel or a null table is treated as an empty set.
		/// </summary>
		public IDataItemConsumer DownloadPanel;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		/// <summary>
		/// Index of the column that acts as the link. Both mouse handlers set it to 1 before using
		/// it, which is the second column in either list.
		/// </summary>
		protected int URLCOLUMN=1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Button button2;
		
		

		public PlatformEditPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Both lists share the same three handlers, and each handler tells them apart by the
			// sender.
			noneRetrievedList.MouseUp+=new MouseEventHandler(hyperLinkActivated);
			noneRetrievedList.MouseMove+=new MouseEventHandler(hyperLinkCursor);
			noneRetrievedList.MouseLeave+=new System.EventHandler(this.mouseLeave);

			retrievedList.MouseUp+=new MouseEventHandler(hyperLinkActivated);
			retrievedList.MouseMove+=new MouseEventHandler(hyperLinkCursor);
			retrievedList.MouseLeave+=new System.EventHandler(this.mouseLeave);
		}

	
		public void mouseLeave(object sender, System.EventArgs args)
		{
			if (sender is ListView )
			{
				this.Cursor=Cursors.Arrow;
			}

		}

		public void hyperLinkActivated(object sender, MouseEventArgs args)
		{
			if (sender is ListView )
			{
				ListView lb=(ListView)sender;

				if (lb==retrievedList)
				{
					URLCOLUMN=1;
				}
				else 
				{
					URLCOLUMN=1;
				}

				// Returns when nothing is selected, which also guarantees that Items[0] exists on
				// the next line.
				if (lb.SelectedItems==null || lb.SelectedItems.Count==0) return;


				try
				{
					// Makes X relative to the first item's left edge so it can be compared with
					// the running sum of column widths in getColumnSelected.
					int X=args.X-lb.Items[0].Bounds.Left;

					int col=this.getColumnSelected(lb,X);
					if (col!=URLCOLUMN) return;

					// a hyperlink has been clicked 

					string pfId=lb.SelectedItems[0].Text;
					if (pfId.Length==0) return;

					string externalURL="http://www.ncbi.nlm.nih.gov/geo/query/acc.cgi?";
					// The id is lowercased for the acc parameter. The URL is rebuilt on every
					// click, whether or not the id is already cached.
					externalURL+="acc="+pfId.ToLower();
					externalURL+="&targ=self";
					externalURL+="&view=quick&form=html";

					OpenURL.ToURL(externalURL);

					// Guarded because Hashtable.Add throws on a duplicate key.
					if (!urlCache.ContainsKey(pfId))
					{
						urlCache.Add(pfId,externalURL);
					}

					// Repaints the clicked link at once; later reloads get the same colour from
					// urlCache.
					lb.SelectedItems[0].SubItems[URLCOLUMN].ForeColor=this.visitedColor;
				}
				catch (System.Exception e)
				{
					System.Windows.Forms.MessageBox.Show(e.ToString(),"Error");
				}
			}
		}


		protected void hyperLinkCursor(object sender, MouseEventArgs args)
		{
			try
			{
				if (sender is ListView)
				{
					ListView lb=(ListView)sender;
					if (lb==retrievedList)
					{
						URLCOLUMN=1;
					}
					else 
					{
						URLCOLUMN=1;
					}



					// On an empty list, Items[0] throws and the catch below falls back to the
					// arrow cursor.
					int X=args.X-lb.Items[0].Bounds.Left;
					int col=this.getColumnSelected(lb,X);
					if (col!=URLCOLUMN)
					{
						this.Cursor=Cursors.Arrow;
						return;
					}

					int totalItems=lb.Items.Count;
					for (int i=0;i<totalItems;i++)
					{
						Rectangle rect=lb.Items[i].Bounds;
						int Y=args.Y;
						// The hand cursor appears only when the pointer lies strictly inside a
						// row's vertical extent. If no row matches, the cursor is left as it was.
						if (Y<rect.Bottom && Y>rect.Top)
						{
							this.Cursor=Cursors.Hand;
							return;
						}
					}
				}

			}
			catch (System.Exception)
			{
				this.Cursor=Cursors.Arrow;
			}
		}

		/// <summary>
		/// Repaints every row of both lists in either normalColor or processingColor, depending on
		/// DownloadPanel. The new and dirty colours set by initData are not restored here.
		/// </summary>
		public void  resetSelected()
		{
		
			Hashtable downloaded=null;
			if (this.DownloadPanel!=null)
			{
				downloaded=this.DownloadPanel.getDataItems();
			}

			if (downloaded==null)
			{
				downloaded=new Hashtable();
			}

			//set color for the first list
			foreach (ListViewItem item in this.retrievedList.Items)
			{
				string id=item.Text;
				Color color=normalColor;

				if (downloaded.ContainsKey(id))
				{
					color=this.processingColor;
				}


				// Each subitem is painted separately because initData turns off
				// UseItemStyleForSubItems, so the row colour alone would not reach them.
				foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
				{
					subItem.BackColor=color;
				}

			}

			foreach (ListViewItem item in this.noneRetrievedList.Items)
			{
				string id=item.Text;
				Color color=normalColor;

				if (downloaded.ContainsKey(id))
				{
					color=this.processingColor;
				}


				foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
				{
					subItem.BackColor=color;
				}

			}

		}

		/// <summary>
		/// Walks the columns, adding up their widths, and returns the first column whose right edge
		/// lies beyond X. With widths 60 and 173, X=100 passes 60 and stops at 233, giving 1.
		/// </summary>
		protected int getColumnSelected(ListView lb, int X)
		{
			int start=0;


			for (int i=0; i<lb.Columns.Count;i++)
			{
				int endX=start+lb.Columns[i].Width;

				start=endX;
				


				if (X<endX )
				{
					return i;
				}
			}

			// Returned when X is at or past the right edge of the last column, for example X=250
			// in the example above.
			return -1;
		}

		/// <summary>
		/// Reloads both lists from the database; called from a worker thread after a removal, it
		/// marshals itself onto the UI thread first, and the panel stays disabled until it finishes.
		/// </summary>
		public void initData()
		{
			// Invoke blocks the calling worker thread until the whole reload has run on the UI
			// thread.
			if (InvokeRequired)
			{
				Invoke(new ThreadStart(initData));
				return;
			}
			SqlConnection cnx=null;
			SqlDataReader rdr=null;


			// Keeps the user from clicking while the lists are being rebuilt; it is turned back on
			// at the end on both paths.
			this.Enabled=false;
		

			try
			{
				cnx=DatabasePool.checkOut();
				// Platforms with a stored description are local ('t'), all others only in GEO ('f').
				string sql="update GEOSeriesLogCache set priorityflag='t' "
					+ "where reltype in ('platform') and "
					+ "exists(select iddbname from DatabaseDescriptions "
					+ " where  GEOSeriesLogCache.seriesid=iddbname)";
				SqlCommand command=new SqlCommand(sql,cnx);
			
				// The flags are written before any reads because notRetrievedQuery and newQuery
				// select on priorityflag.
				command.ExecuteNonQuery();
				sql="update GEOSeriesLogCache set priorityflag='f' "
					+ "where reltype in ('platform') and "
					+ "not exists(select iddbname from DatabaseDescriptions "
					+ " where  GEOSeriesLogCache.seriesid=iddbname)"	;
				command.CommandText=sql;
				command.ExecuteNonQuery();



				// The local platforms with their descriptions
				string retrievedQuery="select iddbname,d.description from DatabaseDescriptions d, GEOSeriesLogCache c "
					+ "where c.seriesid=d.iddbname and c.reltype in ('platform')";
				// The platforms whose cache rows are dirty
				string dirtyQuery="select seriesid from GEOSeriesLogCache where isDirty='t' and reltype='platform'";
				// The platforms only in GEO
				string notRetrievedQuery="select seriesid from GEOSeriesLogCache where priorityflag='f' and reltype in ('platform') group by seriesid";
				// The platforms new in GEO
				string newQuery="select distinct(seriesid) from "
					+ " GEOSeriesLogCache where priorityflag='f' and newflag='t' and reltype in ('platform')";
			
			
				// Both tables are used only as sets of ids, so their values are left null.
				Hashtable newIds=new Hashtable();
				Hashtable dirtyIds=new Hashtable();

				Hashtable processingIds=null;

				if (this.DownloadPanel!=null)
				{
					processingIds=this.DownloadPanel.getDataItems();
				}

				if (processingIds==null)
				{
					processingIds=new Hashtable ();
				}


				command=new SqlCommand(dirtyQuery,cnx);
				rdr=command.ExecuteReader();
				while (rdr.Read())
				{
					// A platform with several dirty rows is listed here once per row, so the key is
					// set rather than added.
					dirtyIds[rdr.GetString(0)]=null;
				}
				// Every reader is closed before the next command runs, because the connection
				// allows only one open reader at a time.
				rdr.Close();

				command.CommandText=newQuery;
				rdr=command.ExecuteReader();
				while (rdr.Read())
				{
					// Add cannot meet a duplicate here, since newQuery selects distinct ids.
					newIds.Add(rdr.GetString(0),null);
				}
				rdr.Close();

				noneRetrievedList.BeginUpdate();
				noneRetrievedList.Items.Clear();
			
				// The group by yields each GEO-only platform once, so each appears in one row.
				command.CommandText=notRetrievedQuery;
				rdr=command.ExecuteReader();
				while (rdr.Read())
				{
					string id=rdr.GetString(0);
					Color color=normalColor;

					ListViewItem item=noneRetrievedList.Items.Add(id);
				

					// A new platform gets newColor, but processingColor overrides it when
					// DownloadPanel holds the id.
					if (newIds.ContainsKey(id))
					{
						color=this.newColor;
					}

					if (processingIds.ContainsKey(id))
					{
						color=this.processingColor;
					}

					item.UseItemStyleForSubItems=false;
					item.BackColor=color;
					// The second column repeats the id and is styled as the link for this list.
					ListViewItem.ListViewSubItem subItem=item.SubItems.Add(id);
					subItem.BackColor=color;
					subItem.Font=UrlFont;

					if (urlCache.ContainsKey(id))
					{
						subItem.ForeColor=this.visitedColor;
					}
					else 
					{
						subItem.ForeColor=this.unvisitedColor;
					}

				}
				rdr.Close();

				noneRetrievedList.EndUpdate();

		

				command.CommandText=retrievedQuery;
				rdr=command.ExecuteReader();
				retrievedList.BeginUpdate();
				retrievedList.Items.Clear();
				while (rdr.Read())
				{
					string id=rdr.GetString(0);

					// Falls back to the id when the description is empty or cannot be read as a
					// string.
					string descr=id;
					try
					{
						descr=rdr.GetString(1);
						if (descr==null || descr.Length==0)
						{
							descr=id;
						}
					}
					catch (System.Exception )
					{
					}

					Color color=normalColor;

					ListViewItem item=retrievedList.Items.Add(id);
				
					// Dirty local platforms are shown in newColor, and processing again takes
					// precedence.
					if (dirtyIds.ContainsKey(id))
					{
						color=newColor;
					}

					if (processingIds.ContainsKey(id))
					{
						color=this.processingColor;
					}

					item.BackColor=color;
					item.UseItemStyleForSubItems=false;

					ListViewItem.ListViewSubItem subItem=item.SubItems.Add(descr);
					subItem.BackColor=color;

					if (urlCache.ContainsKey(id))
					{
						subItem.ForeColor=this.visitedColor;
					}
					else 
					{
						subItem.ForeColor=this.unvisitedColor;
					}
					subItem.Font=UrlFont;

					if (processingIds.ContainsKey(id))
					{
						item.BackColor=this.processingColor;
					}

				}
				rdr.Close();
				retrievedList.EndUpdate();
		

				DatabasePool.checkIn(cnx);
			}
			catch (System.Exception)
			{
				// Any failure is swallowed. The reader is closed, the connection is returned and
				// both lists leave update mode, possibly only partly filled.
				if (rdr!=null)
				{
					rdr.Close();
				}
				DatabasePool.checkIn(cnx);
				retrievedList.EndUpdate();
				noneRetrievedList.EndUpdate();
			}
		
			

			// Reached on both the success path and the failure path.
			this.Enabled=true;
		}

		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.retrievedList = new System.Windows.Forms.ListView();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.noneRetrievedList = new System.Windows.Forms.ListView();
			this.retrieveButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.button2);
			this.groupBox1.Controls.Add(this.button1);
			this.groupBox1.Controls.Add(this.retrievedList);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(360, 144);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Local";
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.Location = new System.Drawing.Point(264, 112);
			this.button1.Name = "button1";
			this.button1.TabIndex = 1;
			this.button1.Text = "Update";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// retrievedList
			// 
			this.retrievedList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.retrievedList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.columnHeader4,
																							 this.columnHeader6});
			this.retrievedList.FullRowSelect = true;
			this.retrievedList.GridLines = true;
			this.retrievedList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.retrievedList.Location = new System.Drawing.Point(16, 16);
			this.retrievedList.Name = "retrievedList";
			this.retrievedList.Size = new System.Drawing.Size(328, 88);
			this.retrievedList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.retrievedList.TabIndex = 0;
			this.retrievedList.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Platform";
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Description";
			this.columnHeader6.Width = 173;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Platform";
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Description";
			this.columnHeader3.Width = 168;
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.noneRetrievedList);
			this.groupBox2.Controls.Add(this.retrieveButton);
			this.groupBox2.Location = new System.Drawing.Point(12, 180);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(360, 160);
			this.groupBox2.TabIndex = 3;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "In GEO";
			// 
			// noneRetrievedList
			// 
			this.noneRetrievedList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.noneRetrievedList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								 this.columnHeader1,
																								 this.columnHeader3});
			this.noneRetrievedList.FullRowSelect = true;
			this.noneRetrievedList.GridLines = true;
			this.noneRetrievedList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.noneRetrievedList.Location = new System.Drawing.Point(16, 24);
			this.noneRetrievedList.Name = "noneRetrievedList";
			this.noneRetrievedList.Size = new System.Drawing.Size(328, 96);
			this.noneRetrievedList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.noneRetrievedList.TabIndex = 0;
			this.noneRetrievedList.View = System.Windows.Forms.View.Details;
			// 
			// retrieveButton
			// 
			this.retrieveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.retrieveButton.Location = new System.Drawing.Point(264, 128);
			this.retrieveButton.Name = "retrieveButton";
			this.retrieveButton.TabIndex = 2;
			this.retrieveButton.Text = "Retrieve";
			this.retrieveButton.Click += new System.EventHandler(this.retrieveButton_Click);
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button2.Location = new System.Drawing.Point(32, 112);
			this.button2.Name = "button2";
			this.button2.TabIndex = 2;
			this.button2.Text = "Remove";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// PlatformEditPanel
			// 
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Name = "PlatformEditPanel";
			this.Size = new System.Drawing.Size(384, 352);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	
		private void button2_Click(object sender, System.EventArgs e)
		{
			// Remove only acts when at least one local row is selected.
			if (this.retrievedList.SelectedItems.Count==0) return;

			Hashtable deleted=new Hashtable();
			foreach(ListViewItem item in this.retrievedList.SelectedItems)
			{
				try
				{
					string id=item.Text;
					// An id is tried once, and only successful deletes are recorded; an exception
					// on one item is swallowed so the rest still run.
					if (!deleted.ContainsKey(id) && DatabasePool.deletePlatformById(id))
					{
						deleted.Add(id,item);
					}
				}
				catch (System.Exception )
				{
				}
			} // end foreach

			// The parent window hears that the data changed, then the lists reload.
			this.dataChanged(this, EventArgs.Empty);
			// The reload runs on a new thread, and initData hands itself back to the UI thread
			// through Invoke.
			ThreadStart t = new ThreadStart(this.initData);
			Thread thread = new Thread(t);
			thread.Start();
		}


	}
}
