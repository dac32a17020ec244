/*
 * initData fills two checkable lists from a parsed series. In sampleList each sample gets a gray
 * row followed by one blue row for every header after the first, and the sample row's Tag holds
 * those header rows. seriesList holds the header names that every sample has at the same position.
 * Checking a sample row sets all its header rows; checking a series row sets every sampleList row
 * with that text. getHeaders then collects the checked header rows for each sample id. Headers
 * named VALUE, in any case, start checked.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;


namespace com.elvanex.geo
{
	/// <summary>
	/// Lists the parsed series' samples and their columns, each with a check box; the checked
	/// columns of each sample are the data to load.
	/// </summary>
	public class SeriesSelectionPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox seriesBox;
		private System.Windows.Forms.GroupBox sampleBox;
		private System.Windows.Forms.ListView sampleList;
		private System.Windows.Forms.ColumnHeader nameCol;
		private System.Windows.Forms.ColumnHeader DescriptionCol;
		private System.Windows.Forms.ListView seriesList;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		/// <summary>
		/// Id of the first series; set by initData.
		/// </summary>
		public string Id;
		/// <summary>
		/// Maps each sample row's text to a string[] of its checked header names. Samples with
		/// nothing checked are absent from the result.
		/// </summary>
		public Hashtable getHeaders()
		{
			Hashtable				headersBySample		= new Hashtable();
			foreach (ListViewItem row in sampleList.Items)
			{
				// Header rows have no Tag and are skipped; only sample rows carry their header
				// rows.
				if (row.Tag == null)
					continue;
				if (row.Tag is ListViewItem[])
				{
					ListViewItem[]		headerRows			= (ListViewItem[])row.Tag;
					ArrayList			headerlist	= new ArrayList();
					// Two sample rows with the same text share one entry: the earlier array is
					// taken back and extended. For example, two "GSM1" rows that each have VALUE
					// checked give {"VALUE","VALUE"}.
					if (headersBySample.ContainsKey(row.Text))
					{
						headerlist					= new ArrayList((string[])headersBySample[row.Text]);
						headersBySample.Remove(row.Text);
					}
					for (int x = 0; x < headerRows.Length; x++)
					{
						if (headerRows[x].Checked)
							headerlist.Add(headerRows[x].Text);
					}
					if (headerlist.Count > 0)
					{
						string[]		headers		= new string[headerlist.Count];
						Array.Copy(headerlist.ToArray(),0,headers,0,headers.Length);
						headersBySample.Add(row.Text, headers);
					}
				}
			}
			return headersBySample;
		}
		private System.ComponentModel.Container components = null;

		public SeriesSelectionPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		/// <summary>
		/// Needs at least one series and one sample, because index 0 of each is read without a
		/// check.
		/// </summary>
		public void initData(GEOParser geoParser)
		{
			GEOSeries			geoSeries				= geoParser.Series[0];
			Id										= geoSeries.Id;
			StringBuilder		sb						= new StringBuilder();
			sb.Append("Series: ");
			for (int i = 0; i < geoParser.Series.Length; i++)
			{
				if (i != 0) 
					sb.Append(", ");
				sb.Append(geoParser.Series[i].Id);
			}
			seriesBox.Text							= sb.ToString();
			seriesList.Items.Clear();
			sampleList.Items.Clear();
			GEOSample[] samples						= geoParser.Samples;
			// The headers every sample has at the same position are the series' common columns.
			string[]			commonList			= (string[])samples[0].Headers.Clone();
			commonList[0]							= null;
			for (int i = 0; i < samples.Length;i++)
			{
				ListViewItem			sampleRow			= sampleList.Items.Add(samples[i].Id);
				sampleRow.SubItems.Add(samples[i].Title);
				sampleRow.BackColor						= Color.LightGray;
				// One row per header after the first, so a sample with only one header gets an
				// empty array.
				ListViewItem[]			sublist		= new ListViewItem[samples[i].Headers.Length - 1];
				sampleRow.Tag								= sublist;
				for (int j = 1; j < samples[i].Headers.Length; j++)
				{
					// Positions beyond sample 0's headers are never common. For example, with
					// {ID_REF,VALUE,ABS_CALL} and {ID_REF,VALUE}, position 2 is cleared by the
					// loop after this one, leaving VALUE.
					if (j < commonList.Length && !samples[i].Headers[j].Equals(commonList[j]))
					{
						commonList[j]				= null;
					}
					sublist[j-1]					= sampleList.Items.Add(samples[i].Headers[j]);
					// LibraryInfo is read at the same index, so it must have at least as many
					// entries as Headers.
					sublist[j-1].SubItems.Add(samples[i].LibraryInfo[j]);
					sublist[j-1].BackColor			= Color.AliceBlue;
				}
				// A position this sample does not have is not common either.
				for (int j = samples[i].Headers.Length; j < commonList.Length; j++)
					commonList[j]					= null;
			}
			for (int i = 0; i < commonList.Length; i++)
			{
				if (commonList[i] != null)
				{
					ListViewItem		lvi			= seriesList.Items.Add(commonList[i]);
					lvi.Tag							= commonList[i];
					// VALUE starts checked in the series list and on every sample's VALUE row.
					if (commonList[i].ToUpper().Equals("VALUE"))
					{
						lvi.Checked					= true;
						foreach (ListViewItem item in sampleList.Items)
						{
							if (item.Text.ToUpper().Equals("VALUE"))
								item.Checked		= true;
						}
					}
				}
			}

		}
		/// <summary>
		/// During ItemCheck the item's Checked state has not yet changed, so the new state comes
		/// from args.NewValue.
		/// </summary>
		public void samplesChecked(object sender, ItemCheckEventArgs args)
		{
			ListViewItem					sampleRow				= sampleList.Items[args.Index];
			if (sampleRow.Tag != null && sampleRow.Tag is ListViewItem[])
			{
				foreach (ListViewItem headerRow in (ListViewItem[])sampleRow.Tag)
				{
					headerRow.Checked			= args.NewValue == CheckState.Checked;
				}
			}
		}
		/// <summary>
		/// Matches on exact row text, so it reaches each sample's header row of that name.
		/// </summary>
		public void seriesChecked(object sender, ItemCheckEventArgs args)
		{
			ListViewItem		seriesRow					= seriesList.Items[args.Index];
			string				header				= seriesRow.Text;
			foreach (ListViewItem row in sampleList.Items)
			{
				if (row.Text.Equals(header))
				{
					row.Checked			= args.NewValue == CheckState.Checked;
				}
			}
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
			this.seriesBox = new System.Windows.Forms.GroupBox();
			this.sampleBox = new System.Windows.Forms.GroupBox();
			this.sampleList = new System.Windows.Forms.ListView();
			this.nameCol = new System.Windows.Forms.ColumnHeader();
			this.DescriptionCol = new System.Windows.Forms.ColumnHeader();
			this.seriesList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.seriesBox.SuspendLayout();
			this.sampleBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// seriesBox
			// 
			this.seriesBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.seriesBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.seriesList});
			this.seriesBox.Location = new System.Drawing.Point(8, 32);
			this.seriesBox.Name = "seriesBox";
			this.seriesBox.Size = new System.Drawing.Size(360, 88);
			this.seriesBox.TabIndex = 1;
			this.seriesBox.TabStop = false;
			this.seriesBox.Text = "Series";
			// 
			// sampleBox
			// 
			this.sampleBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.sampleBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.sampleList});
			this.sampleBox.Location = new System.Drawing.Point(8, 128);
			this.sampleBox.Name = "sampleBox";
			this.sampleBox.Size = new System.Drawing.Size(360, 200);
			this.sampleBox.TabIndex = 2;
			this.sampleBox.TabStop = false;
			this.sampleBox.Text = "Samples";
			// 
			// sampleList
			// 
			this.sampleList.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.sampleList.CheckBoxes = true;
			this.sampleList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.nameCol,
																						 this.DescriptionCol});
			this.sampleList.GridLines = true;
			this.sampleList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.sampleList.Location = new System.Drawing.Point(16, 24);
			this.sampleList.Name = "sampleList";
			this.sampleList.Size = new System.Drawing.Size(330, 160);
			this.sampleList.TabIndex = 0;
			this.sampleList.View = System.Windows.Forms.View.Details;
			this.sampleList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.samplesChecked);
			// 
			// nameCol
			// 
			this.nameCol.Text = "Name";
			this.nameCol.Width = 92;
			// 
			// DescriptionCol
			// 
			this.DescriptionCol.Text = "Description";
			this.DescriptionCol.Width = 202;
			// 
			// seriesList
			// 
			this.seriesList.CheckBoxes = true;
			this.seriesList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.columnHeader1});
			this.seriesList.GridLines = true;
			this.seriesList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.seriesList.Location = new System.Drawing.Point(16, 16);
			this.seriesList.Name = "seriesList";
			this.seriesList.Size = new System.Drawing.Size(330, 56);
			this.seriesList.TabIndex = 0;
			this.seriesList.View = System.Windows.Forms.View.Details;
			this.seriesList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.seriesChecked);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 300;
			// 
			// SeriesSelectionPanel
			// 
			this.AutoScroll = true;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.sampleBox,
																		  this.seriesBox});
			this.Name = "SeriesSelectionPanel";
			this.Size = new System.Drawing.Size(392, 336);
			this.seriesBox.ResumeLayout(false);
			this.sampleBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		/// <summary>
		/// Stand-alone host; it parses GSE100.txt from the working directory.
		/// </summary>
		public static void aMain(string[] args)
		{
			Form		form		= new Form();
			form.Size				= new Size(440,340);
			SeriesSelectionPanel		ssp		= new SeriesSelectionPanel();
			GEOParser	gp		= new GEOParser("GSE100.txt", false);
			ssp.initData(gp);
			ssp.Size	= new Size(400,300);
			ssp.Location		= new Point(5,5);
			ssp.Anchor			= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			form.Controls.Add(ssp);
			Application.Run(form);
		}
	}
}
