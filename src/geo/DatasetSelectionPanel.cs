/*
 * User control that lists the headers of the first dataset in a parsed GEO file as checkable rows
 * and returns the names that are still checked. initData fills the list and getHeaders reads it
 * back. Id comes from that dataset and stays null when the parser holds no datasets.
 */
namespace com.elvanex.geo
{
	using System;
	using System.Collections ;
	using System.Windows.Forms;

	public class DataSetSelectionPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        public string Id = null;
		private System.ComponentModel.Container components = null;
		
		public DataSetSelectionPanel()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Walks every row in list order and collects the text of each checked row. When nothing is
		/// checked it returns an empty array, not null.
		/// </summary>
		public string []getHeaders()
		{
			ArrayList headers = new ArrayList();
			System.Collections.IEnumerator ienum = this.listView1.Items.GetEnumerator();
			while(ienum.MoveNext())
			{
				ListViewItem item = (ListViewItem) ienum.Current;
				if(item.Checked)
				{
					headers.Add(item.Text);
				}
			}
			string[] checkedNames = new string[headers.Count];
			Array.Copy( headers.ToArray(), 0, checkedNames, 0, checkedNames.Length);
			return checkedNames;
		}

		public void initData(GEOParser geoParser)
		{
			if (geoParser.Datasets.Length == 0)
				return;

			this.listView1.BeginUpdate();
			
			GEODataset ds = geoParser.Datasets[0];
			this.Id = ds.Id;
			// Starts at index 2, so the first two headers are never listed. Each listed header
			// shows the Libraries entry at the same index as its description and starts checked.
			// With four headers, only headers 2 and 3 appear.
			for (int index = 2; index < ds.Headers.Length; index++)
			{
				ListViewItem item = this.listView1.Items.Add(ds.Headers[index]);
				item.SubItems.Add(ds.Libraries[index]);
				item.Checked = true;
			}

			this.listView1.EndUpdate();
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


		private void InitializeComponent()
		{
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                    this.listView1});
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(328, 280);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Dataset";
            // 
            // listView1
            // 
            this.listView1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                         this.columnHeader1,
                                                                                         this.columnHeader2});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(8, 16);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(312, 256);
            this.listView1.TabIndex = 0;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 90;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Description";
            this.columnHeader2.Width = 180;
            // 
            // DataSetSelectionPanel
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.groupBox1});
            this.Name = "DataSetSelectionPanel";
            this.Size = new System.Drawing.Size(344, 296);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}




	}
}
