/*
 * Shows GEO series and datasets in two lists: those linked to a local group ("Local") and those
 * found only in the cache table ("In GEO"). initData moves onto the UI thread, rewrites the
 * cache's priority flags from the Groups table and then refills both lists. Rows are coloured by
 * dirty, new or processing state, and the processing state comes from DownloadPanel. The Title
 * column behaves as a link: the mouse handlers work out which column is under the pointer, open a
 * GEO query page and record visited accessions in urlCache. Header clicks sort through the two
 * ListSorter instances, Remove deletes group links and reloads on a worker thread, and
 * setDescription rewrites one row from a parsed GEOSeries or GEODataset.
 */
namespace com.elvanex.geo
{
	using System;
	using System.Data.SqlClient;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Threading;
	using System.Text;
	
	using com.elvanex.util;

	public partial class GroupEditPanel : System.Windows.Forms.UserControl, IDataChanged
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ListView retrievedList;
		private System.Windows.Forms.ListView noneRetrievedList;
		private System.Windows.Forms.Button retrieveButton;
		/// <summary>
		/// Raised by the Remove handler after the group links are deleted and the reload thread has
		/// been started.
		/// </summary>
		public event System.EventHandler	DataChanged;
		protected delegate void voidDelegate();
		/// <summary>
		/// Supplies, through getDataItems, the accessions currently being processed; when it is
		/// null, or returns null, no row gets the processing colour.
		/// </summary>
		public IDataItemConsumer DownloadPanel;
	
		/// <summary>
		/// Underlined font given to the Title sub-item of every row, so that it looks like a link.
		/// </summary>
		protected System.Drawing.Font UrlFont = new System.Drawing.Font( System.Drawing.FontFamily.GenericSansSerif,
			8, System.Drawing.FontStyle.Underline);
		protected System.Drawing.Color visitedColor = System.Drawing.Color.Purple;
		protected System.Drawing.Color unvisitedColor = System.Drawing.Color.Blue;
		/// <summary>
		/// Accession mapped to the link that was opened for it; a row whose accession is a key gets
		/// visitedColor on its Title after each reload.
		/// </summary>
		protected System.Collections.Hashtable urlCache = new System.Collections.Hashtable();
		/// <summary>
		/// Index of the Title column in both lists, the only column that reacts to clicks and hover
		/// as a link.
		/// </summary>
		protected int URLCOLUMN = 1;

		/// <summary>
		/// Background for cache rows flagged new in the "In GEO" list, and for dirty rows in the
		/// "Local" list.
		/// </summary>
		protected System.Drawing.Color newColor = System.Drawing.Color.AliceBlue;
		protected System.Drawing.Color normalColor = System.Drawing.Color.LightGray;
		protected System.Drawing.Color dirtyColor = System.Drawing.Color.Firebrick;
		/// <summary>
		/// Background for accessions returned by DownloadPanel; it takes precedence over newColor
		/// when a row is both.
		/// </summary>
		protected System.Drawing.Color processingColor = System.Drawing.Color.CadetBlue;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ColumnHeader columnHeader8;
		private System.Windows.Forms.ColumnHeader columnHeader9;
		/// <summary>
		/// Sorter for the "In GEO" list; topListSorter does the same job for the "Local" list.
		/// </summary>
		protected ListSorter lvwColumnSorter;
		private System.Windows.Forms.ColumnHeader columnHeader10;
		private System.Windows.Forms.ColumnHeader columnHeader11;
		private System.Windows.Forms.ColumnHeader columnHeader12;
		private System.Windows.Forms.Button button2;
		protected ListSorter topListSorter;
		
			private System.ComponentModel.Container components = null;

		/// <summary>
		/// Both lists share the same link handlers, and each list gets its own sorter, so their
		/// sort states are independent.
		/// </summary>
		public GroupEditPanel()
		{
			this.InitializeComponent();
			this.noneRetrievedList.MouseUp      += new System.Windows.Forms.MouseEventHandler(hyperLinkActivated);
			this.noneRetrievedList.MouseMove    += new MouseEventHandler(hyperLinkCursor);
			this.noneRetrievedList.MouseLeave   += new System.EventHandler(mouseLeave);

			this.retrievedList.MouseUp      += new MouseEventHandler(hyperLinkActivated);
			this.retrievedList.MouseMove    += new MouseEventHandler(hyperLinkCursor);
			this.retrievedList.MouseLeave   += new System.EventHandler( mouseLeave);

			this.lvwColumnSorter = new ListSorter();
			this.noneRetrievedList.ListViewItemSorter = this.lvwColumnSorter;

			this.topListSorter = new ListSorter();
			this.retrievedList.ListViewItemSorter = this.topListSorter;

		}

		/// <summary>
		/// Puts back the arrow cursor that hyperLinkCursor may have left as a hand when the pointer
		/// leaves a list.
		/// </summary>
		public void mouseLeave(object sender, EventArgs args)
		{
			if (sender is ListView)
			{
				this.Cursor = Cursors.Arrow;
			}
		}
		/// <summary>
		/// Opens the GEO page for the first selected row when the mouse is released over the Title
		/// column, then marks that Title as visited.
		/// </summary>
		public void hyperLinkActivated(object sender, MouseEventArgs args)
		{
			if (sender is ListView)
			{
			ListView lView = ( System.Windows.Forms.ListView)sender;
			if( lView == retrievedList)
				this.URLCOLUMN = 1;
			else
				this.URLCOLUMN = 1;

			// Returns when nothing is selected; past this point the list has at least one item, so
			// Items[0] is valid.
			if( lView.SelectedItems == null || lView.SelectedItems.Count == 0)
				return;
			try
			{
				// Subtracting the first item's left edge turns the control-relative X into a
				// position along the columns, which takes horizontal scrolling into account.
				int column = this.getColumnSelected( lView, args.X - lView.Items[0].Bounds.Left);
				if( column != this.URLCOLUMN) 
					return;
				string acc = lView.SelectedItems[0].Text;
				if( acc.Length == 0) 
					return;
				string url = "http://www.ncbi.nlm.nih.gov/geo/query/acc.cgi?";
				url = url + "acc=" + acc.ToLower();
				url += "&targ=self";
				url += "&view=quick&form=html";
				OpenURL.ToURL( url);
				// The link is stored only the first time, so opening the same accession again adds
				// no duplicate key.
				if( !this.urlCache.ContainsKey( acc))
					this.urlCache.Add( acc, url);
				lView.SelectedItems[0].SubItems[this.URLCOLUMN].ForeColor = this.visitedColor;
			}
			catch( Exception e)
			{
				MessageBox.Show( e.ToString(), "Error");
			}
			}
		}
		/// <summary>
		/// Shows a hand only when the pointer is in the Title column and strictly inside some row's
		/// vertical bounds. Over the Title column between rows the cursor is left as it was.
		/// </summary>
		protected void hyperLinkCursor( object sender, MouseEventArgs args)
		{
			try
			{
			if (sender is ListView)
			{
			ListView lView = ( ListView)sender;
					if( lView == retrievedList)
						this.URLCOLUMN = 1;
					else
						this.URLCOLUMN = 1;
					// On an empty list Items[0] throws; the catch below then sets the arrow
					// cursor.
					int column = this.getColumnSelected(lView, args.X - lView.Items[0].Bounds.Left);
					if( column != URLCOLUMN) 
					{
						this.Cursor = Cursors.Arrow;
						return;
					}
					for( int i = 0; i < lView.Items.Count; i++)
					{
						Rectangle rect = lView.Items[i].Bounds;
						if( (args.Y < rect.Bottom) && ( args.Y > rect.Top))
						{
							this.Cursor = System.Windows.Forms.Cursors.Hand;
							return;
						}
					}
				}

			}
			catch (Exception e)
			{
				this.Cursor = Cursors.Arrow;
			}
		}
		/// <summary>
		/// Recolours every row of both lists as either processing or normal, using DownloadPanel's
		/// current items. The new/dirty colouring applied by initDataInvoke is replaced here until
		/// the next reload.
		/// </summary>
		public void resetSelected()
		{
			Hashtable processList = null;
			if( this.DownloadPanel != null)
				processList = this.DownloadPanel.getDataItems();
			if( processList == null)
				processList = new Hashtable();

			foreach( ListViewItem item in this.retrievedList.Items)
			{
				string itemText = item.Text;
				Color c = this.normalColor;
				if( processList.ContainsKey( itemText))
				{
					c = this.processingColor;
				}
				foreach( ListViewItem.ListViewSubItem subItem in item.SubItems)
				{
					subItem.BackColor = c;
				}
			}
			foreach( ListViewItem item in this.noneRetrievedList.Items)
			{
				string itemText = item.Text;
				Color c = this.normalColor;
				if( processList.ContainsKey( itemText))
				{
					c = this.processingColor;
				}
				foreach( ListViewItem.ListViewSubItem subItem in item.SubItems)
				{
					subItem.BackColor = c;
				}
			}
		} // end of resetSelected()
 
		/// <summary>
		/// Walks the running total of column widths and returns the first column whose right edge
		/// is past X. With widths 70 and 173, X = 100 fails 100 &lt; 70, then passes 100 &lt; 243
		/// and returns 1. X past the last column returns -1.
		/// </summary>
		protected int getColumnSelected(ListView lb, int X)
		{
			int columnWidth = 0;
			for( int column = 0; column < lb.Columns.Count; column++)
			{
				columnWidth += lb.Columns[column].Width;
				if( X < columnWidth) return column;
			}
			return -1;
		}	// end of getColumnSelected()

		/// <summary>
		/// Can be called from any thread; when the control belongs to another thread, the refresh
		/// runs synchronously on that thread through Invoke.
		/// </summary>
		public void initData( )
		{
			if( this.InvokeRequired)
			{
				this.Invoke( new voidDelegate( this.initDataInvoke));
				return;
			}
			this.initDataInvoke( );
		} // end of initData()
		

		/// <summary>
		/// Disables the panel while the database work runs and re-enables it on both the success
		/// and error paths.
		/// </summary>
		protected void initDataInvoke( )
		{
			this.Enabled = false;
			SqlConnection dbConnection = null;
			SqlDataReader dbReader = null;
			try
			{
				dbConnection = DatabasePool.checkOut( );
				// The two updates mark series and dataset rows with priorityflag 't' when their
				// seriesid is a Groups source, and 'f' otherwise. They must run before the selects
				// below, because the "In GEO" query keeps only the 'f' rows.
				string dbCommand = "update GEOSeriesLogCache set priorityflag='t' where reltype in ('series','dataset')" +
					" and exists(select GEOSeriesLogCache.seriesid from Groups " + 
					" where " + 
					" GEOSeriesLogCache.seriesid=Groups.source)";
				SqlCommand thisCommand = new SqlCommand( dbCommand, dbConnection);	
				thisCommand.ExecuteNonQuery( );

				dbCommand = "update GEOSeriesLogCache set priorityflag='f' where reltype in ('series','dataset')" +
					" and not exists(select GEOSeriesLogCache.seriesid from Groups " +
					" where " + 
					" GEOSeriesLogCache.seriesid=Groups.source)";
				thisCommand.CommandText = dbCommand;
				thisCommand.ExecuteNonQuery( );

				// One row is returned for each grouping of groupname, source and the descriptive
				// fields, so a series in several groups can appear more than once. Column 4 here
				// is count(*) for the grouping, not a stored sample count.
				string getRetrievedField = "select source,g.description,c.description,c.type,count(*),c.keyword from Groups g, GEOSeriesLogCache c " +
					" where c.seriesid=g.source " +
					" and c.reltype in ('series','dataset')" +
					" group by groupname,source,g.description,c.description,c.type,c.keyword";
		
				// Dirty accessions; in the "Local" list they get newColor.
				string getUpdateField = "select seriesid from GEOSeriesLogCache where isDirty='t'";

				string getNoneRetrievedField = "select seriesid,title,description,type,noSamples,keyword from GEOSeriesLogCache " +
					" where priorityflag='f'" +
					" and reltype in ('series','dataset')";
				// Accessions flagged new among the ungrouped rows; in the "In GEO" list they get
				// newColor.
				string getNewUpdateField = "select distinct(seriesid) from  GEOSeriesLogCache where reltype in ('series','dataset')" + 
					" and priorityflag='f' and newflag='t'";
				Hashtable updateCache = new Hashtable();
				Hashtable newUpdateCache = new Hashtable();
				Hashtable processCache = null;
				if( this.DownloadPanel != null)
					processCache = this.DownloadPanel.getDataItems();
				if( processCache == null)
					processCache = new Hashtable( );

				// A fresh command is created for the reads; the same connection is reused, and
				// each reader is closed before the next command runs.
				thisCommand = new SqlCommand( getUpdateField, dbConnection);
				dbReader = thisCommand.ExecuteReader();
				while( dbReader.Read())
				{
					// A series with several dirty rows is listed here once per row, so the key is
					// set rather than added.
					updateCache[ dbReader.GetString( 0)] = null;
				}
				dbReader.Close();

				thisCommand.CommandText = getNewUpdateField;
				dbReader = thisCommand.ExecuteReader();
				while( dbReader.Read())
				{
					newUpdateCache.Add( dbReader.GetString( 0), null);
				}
				dbReader.Close();

				// Get the list of those series that are not downloaded.
				this.noneRetrievedList.Enabled = false;
				this.noneRetrievedList.BeginUpdate( );
				this.noneRetrievedList.Items.Clear( );

				thisCommand.CommandText = getNoneRetrievedField;
				dbReader = thisCommand.ExecuteReader( );
				while( dbReader.Read( ))
				{
					// Each optional field sits in its own try, so a NULL or mistyped value, which
					// makes the typed getter throw, falls back to its default without dropping the
					// row.
					string seriesID = dbReader.GetString( 0);
					string title = seriesID;
					try
					{
						title = dbReader.GetString( 1);
						if( title == null || title.Length == 0)
							title = seriesID;
					}
					catch( Exception e){}
					// Column 2 of the query is the description, and it is displayed in the last
					// ("Description") column. Column 3 is the type and goes in the "Type" column.
					string description = "None";
					try
					{
						description = dbReader.GetString( 2);
						if( description == null || description.Length == 0)
							description = "None";
					}
					catch( Exception e){}
					string seriesType = "None";
					try
					{
						seriesType = dbReader.GetString( 3);
						if( seriesType == null || seriesType.Length == 0)
							seriesType = "None";
					}
					catch( Exception e){}
					int noSamples = 0;
					try
					{
						noSamples = dbReader.GetInt32( 4);
					}
					catch( Exception e){}
					string keyword = "";
					try
					{
						keyword = dbReader.GetString( 5);
					}
					catch( Exception e){}

					Color color = this.normalColor;
					ListViewItem lvi = this.noneRetrievedList.Items.Add( seriesID);
					if( newUpdateCache.ContainsKey( seriesID))
					{
						color = this.newColor;
					}
					if( processCache.ContainsKey( seriesID))
					{
						color = this.processingColor;
					}
					
					// Must be false for the per-sub-item back colours, fonts and fore colours set
					// below to show.
					lvi.UseItemStyleForSubItems = false;
					lvi.BackColor = color;
					// Sub-items are added in column order: Title, Type, No Samples, Keyword,
					// Description. setDescription and the sorters depend on these indices.
					ListViewItem.ListViewSubItem lvsi = lvi.SubItems.Add( title);
					lvsi.BackColor = color;
					lvsi.Font = this.UrlFont;
					if( this.urlCache.ContainsKey( seriesID))
						lvsi.ForeColor = this.visitedColor;
					else
						lvsi.ForeColor = this.unvisitedColor;
					lvsi = lvi.SubItems.Add( seriesType);
					lvsi.BackColor = color;
					lvsi = lvi.SubItems.Add( noSamples.ToString());
					lvsi.BackColor = color;
					lvsi = lvi.SubItems.Add( keyword);
					lvsi.BackColor = color;
					lvsi = lvi.SubItems.Add( description);
					lvsi.BackColor = color;
				}
				dbReader.Close( );
				// BeginUpdate and EndUpdate bracket the refill so the list redraws once instead of
				// once per row.
				this.noneRetrievedList.EndUpdate( );
				this.noneRetrievedList.Enabled = true;
		
				// Now get the list of those series that are downloaded.
				thisCommand.CommandText = getRetrievedField;
				dbReader = thisCommand.ExecuteReader();

				this.retrievedList.BeginUpdate();
				this.retrievedList.Items.Clear();
				while( dbReader.Read())
				{
					string seriesID = dbReader.GetString( 0);
					string title = seriesID;
					try
					{
						title = dbReader.GetString( 1);
						if( title == null || title.Length == 0)
							title = seriesID;
					}
					catch( Exception e){}
					string description = "None";
					try
					{
						description = dbReader.GetString( 2);
						if( description == null || description.Length == 0)
							description = "None";
					}
					catch( Exception e){}
					string seriesType = "None";
					try
					{
						seriesType = dbReader.GetString( 3);
						if( seriesType == null || seriesType.Length == 0)
							seriesType = "None";
					}
					catch( Exception e){}
					int noSamples = 0;
					try
					{
						noSamples = dbReader.GetInt32( 4);
					}
					catch( Exception e){}
					string keyword = "";
					try
					{
						keyword = dbReader.GetString( 5);
					}
					catch( Exception e){}

					Color color = this.normalColor;
					ListViewItem lvi = this.retrievedList.Items.Add( seriesID);

					if( updateCache.ContainsKey( seriesID))
					{	
						color = this.newColor;
					}
					if( processCache.ContainsKey( seriesID))
					{
						color = this.processingColor;
					}
					lvi.BackColor = color;
					lvi.UseItemStyleForSubItems = false;
					ListViewItem.ListViewSubItem lvsi = lvi.SubItems.Add( title);
					lvsi.BackColor = color;
					if( this.urlCache.ContainsKey( seriesID))
						lvsi.ForeColor = this.visitedColor;
					else
						lvsi.ForeColor = this.unvisitedColor;
					lvsi.Font = this.UrlFont;
					if( processCache.ContainsKey( seriesID))
						lvi.BackColor = this.processingColor;
					lvsi = lvi.SubItems.Add( seriesType);
					lvsi.BackColor = color;
					lvsi = lvi.SubItems.Add( noSamples.ToString());
					lvsi.BackColor = color;
					lvsi = lvi.SubItems.Add( keyword);
					lvsi.BackColor = color;
					lvsi = lvi.SubItems.Add( description);
					lvsi.BackColor = color;
				}
				dbReader.Close();
				this.retrievedList.EndUpdate();
		
				// Hands back the pooled connection on success; the catch below hands it back on
				// failure.
				DatabasePool.checkIn(dbConnection);
				}
			catch( Exception e )
			{
				if( dbReader != null)
					dbReader.Close();
				DatabasePool.checkIn( dbConnection);
				this.retrievedList.EndUpdate();
				this.noneRetrievedList.EndUpdate();
				this.noneRetrievedList.Enabled = true;
			}
			this.Enabled = true;
		} // end of initDataInvoke()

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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.button1 = new System.Windows.Forms.Button();
			this.retrievedList = new System.Windows.Forms.ListView();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader12 = new System.Windows.Forms.ColumnHeader();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.noneRetrievedList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
			this.retrieveButton = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.button2,
																					this.button1,
																					this.retrievedList});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(360, 144);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Local";
			// 
			// button1
			// 
			this.button1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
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
																							this.columnHeader6,
																							this.columnHeader10,
																							this.columnHeader5,
																							this.columnHeader11,
																							this.columnHeader12});
			this.retrievedList.FullRowSelect = true;
			this.retrievedList.GridLines = true;
			this.retrievedList.Location = new System.Drawing.Point(16, 16);
			this.retrievedList.Name = "retrievedList";
			this.retrievedList.Size = new System.Drawing.Size(328, 88);
			this.retrievedList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.retrievedList.TabIndex = 0;
			this.retrievedList.View = System.Windows.Forms.View.Details;
			this.retrievedList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.retrievedList_ColumnClick);
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Experiment";
			this.columnHeader4.Width = 70;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Title";
			this.columnHeader6.Width = 173;
			// 
			// columnHeader10
			// 
			this.columnHeader10.Text = "Type";
			this.columnHeader10.Width = 100;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "No Samples";
			this.columnHeader5.Width = 78;
			// 
			// columnHeader11
			// 
			this.columnHeader11.Text = "Keyword";
			this.columnHeader11.Width = 100;
			// 
			// columnHeader12
			// 
			this.columnHeader12.Text = "Description";

			this.columnHeader12.Width = 160;
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.noneRetrievedList,
																					this.retrieveButton});
			this.groupBox2.Location = new System.Drawing.Point(8, 176);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(360, 160);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "In GEO";
			// 
			// noneRetrievedList
			// 
			this.noneRetrievedList.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.noneRetrievedList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								this.columnHeader1,
																								this.columnHeader3,
																								this.columnHeader7,
																								this.columnHeader2,
																								this.columnHeader8,
																								this.columnHeader9});
			this.noneRetrievedList.FullRowSelect = true;
			this.noneRetrievedList.GridLines = true;
			this.noneRetrievedList.Location = new System.Drawing.Point(16, 24);
			this.noneRetrievedList.Name = "noneRetrievedList";
			this.noneRetrievedList.Size = new System.Drawing.Size(328, 96);
			this.noneRetrievedList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.noneRetrievedList.TabIndex = 0;
			this.noneRetrievedList.View = System.Windows.Forms.View.Details;
			this.noneRetrievedList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.noneRetrievedList_ColumnClick);
			
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Experiment";
			this.columnHeader1.Width = 70;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Title";
			this.columnHeader3.Width = 168;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "Type";
			this.columnHeader7.Width = 100;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "No Samples";
			this.columnHeader2.Width = 78;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "Keyword";
			this.columnHeader8.Width = 100;
			// 
			// columnHeader9
			// 
			this.columnHeader9.Text = "Description";
			this.columnHeader9.Width = 160;
			// 
			// retrieveButton
			// 
			this.retrieveButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.retrieveButton.Location = new System.Drawing.Point(264, 128);
			this.retrieveButton.Name = "retrieveButton";
			this.retrieveButton.TabIndex = 2;
			this.retrieveButton.Text = "Retrieve";
			this.retrieveButton.Click += new System.EventHandler(this.retrieveButton_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(24, 112);
			this.button2.Name = "button2";
			this.button2.TabIndex = 2;
			this.button2.Text = "Remove";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// GroupEditPanel
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox1,
																		  this.groupBox2});
			this.Name = "GroupEditPanel";
			this.Size = new System.Drawing.Size(384, 352);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Hosts the panel in a bare form. initData runs before the form is shown, and no
		/// DownloadPanel is set, so no row is coloured as processing.
		/// </summary>
		public static void aMain(string[] args)
		{
			Form mainForm = new Form();
			mainForm.Size = new System.Drawing.Size(440, 340);
			GroupEditPanel panel = new GroupEditPanel();
			panel.initData();
			panel.Size = new System.Drawing.Size(400, 300);
			panel.Location = new System.Drawing.Point(5, 5);
			panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			mainForm.Controls.Add(panel);
			Application.Run(mainForm);
		}

		/// <summary>
		/// Finds the first row whose accession equals id, searching "In GEO" before "Local", and
		/// overwrites its display columns. An unknown id or any exception leaves the lists
		/// unchanged.
		/// </summary>
		public void setDescription( string id, object newObj)
		{
			try
			{
				ListViewItem lvi = null;
				foreach( ListViewItem item in this.noneRetrievedList.Items)
				{
					if( item.Text.Equals( id))
					{
						lvi = item;
						break;
					}
				}
				if( lvi == null)
				{
					foreach( ListViewItem item in this.retrievedList.Items)
					{
						if( item.Text.Equals( id))
						{
							lvi = item;
							break;
						}
					}
				}
				if( lvi == null)
					return;

				if( newObj is GEOSeries)
				{
					GEOSeries series = (GEOSeries)newObj;
					lvi.SubItems[1].Text = series.Title;
					lvi.SubItems[2].Text = series.Type;
					try
					{
						// A failure here leaves the old sample count, and the rest of the update
						// still runs.
						lvi.SubItems[3].Text = series.SampleIds.Length.ToString();
					}
					catch( Exception e)
					{}
					// Keywords are joined with ", "; for example ["a", "b"] becomes "a, b". A null
					// keyword array keeps the old text.
					if( series.Keyword != null)
					{
						StringBuilder bldr = new StringBuilder();
						for( int i = 0; i < series.Keyword.Length; i++)
						{
							if( i != 0)
								bldr.Append( ", ");
							bldr.Append( series.Keyword[i]);
						}
						lvi.SubItems[4].Text = bldr.ToString();
					}
					// Only the first description entry is shown.
					if( series.Description != null && series.Description.Length > 0)
						lvi.SubItems[5].Text = series.Description[0];
				}
				else if( newObj is GEODataset)
				{
					GEODataset dataset = (GEODataset)newObj;
					lvi.SubItems[1].Text = dataset.Title;
					// For datasets the array label goes in the Type column and the organism in the
					// Keyword column.
					lvi.SubItems[2].Text = dataset.ArrayLabel;
					lvi.SubItems[3].Text = dataset.TotalSamples.ToString();
					lvi.SubItems[4].Text = dataset.Organism;
					lvi.SubItems[5].Text = dataset.Description;
				}
			}
			catch( Exception e)
			{
			}
		}

		#region noneRetrievedList_ColumnClick
		/// <summary>
		/// Clicking the current sort column flips its direction, while clicking another column
		/// sorts it ascending. Column 3 (No Samples) is compared as a number, every other column as
		/// text.
		/// </summary>
		private void noneRetrievedList_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Determine if we clicked the same column.
			if (e.Column == lvwColumnSorter.SortColumn) 
			{
				// Reverse the current sort direction for this column.
				if (lvwColumnSorter.Order == System.Windows.Forms.SortOrder.Ascending) 
				{
					lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Descending;
				} 
				else 
				{
					lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
				}
			} 
			else 
			{
				// Set the column number that is to be sorted.
				lvwColumnSorter.SortColumn = e.Column;
				lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
			}

			if( lvwColumnSorter.SortColumn == 3)
			{
				lvwColumnSorter.IsNumeric = true;
			}
			else
			{
				lvwColumnSorter.IsNumeric = false;
			}

			// Perform the sort with these new sort options.
			this.noneRetrievedList.Sort();
		}
		#endregion

		#region retrievedList_ColumnClick
		/// <summary>
		/// Same toggle logic as the "In GEO" handler, applied to the "Local" list's own sorter.
		/// </summary>
		private void retrievedList_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Determine if we clicked the same column.
			if (e.Column == topListSorter.SortColumn) 
			{
				// Reverse the current sort direction for this column.
				if (topListSorter.Order == System.Windows.Forms.SortOrder.Ascending) 
				{
					topListSorter.Order = System.Windows.Forms.SortOrder.Descending;
				} 
				else 
				{
					topListSorter.Order = System.Windows.Forms.SortOrder.Ascending;
				}
			} 
			else 
			{
				// Set the column number that is to be sorted.
				topListSorter.SortColumn = e.Column;
				topListSorter.Order = System.Windows.Forms.SortOrder.Ascending;
			}

			if( topListSorter.SortColumn == 3)
			{
				topListSorter.IsNumeric = true;
			}
			else
			{
				topListSorter.IsNumeric = false;
			}

			// Perform the sort with these new sort options.
			this.retrievedList.Sort();
		}
		#endregion

		#region Event Handlers
	
		/// <summary>
		/// Deletes the group links of each selected accession, then reloads both lists. A failed
		/// deletion is ignored and the remaining rows are still processed.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			if( this.retrievedList.SelectedItems.Count == 0)
				return;
			this.Enabled = false;
			Hashtable removedList = new Hashtable();
			foreach( ListViewItem item in this.retrievedList.SelectedItems)
			{
				try
				{
					string id = item.Text;
					// removedList ensures each accession is deleted only once, even when it
					// appears in several selected rows.
					if( !removedList.ContainsKey( id))
					{
						DatabasePool.deleteAllGroupBySeries( id);
						removedList.Add( id, item);
					}
				}
				catch (Exception e1)
				{
				}
			}
			// The reload runs on a new thread, and initData marshals it back to the UI thread.
			// DataChanged is raised as soon as the thread starts, so listeners can run before the
			// lists are refilled.
			ThreadStart tstart = new ThreadStart( this.initData);
			Thread aThread = new Thread( tstart);
			aThread.Start();

			if( this.DataChanged != null)
				this.DataChanged( this, System.EventArgs.Empty);

			this.Enabled = true;
		}

		#endregion

	}
}
