/*
 * Lists the columns of the first platform in a parsed GEO file as checkable rows, each showing its
 * name, description and whether it holds links. The ID column and a description column are left
 * out. Columns that hold URLs start checked, and Headers returns the names that are checked at the
 * moment it is read, in list order.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace com.elvanex.geo
{
	/// <summary>
	/// Lists the columns of a parsed platform, each with a check box; the checked ones are the
	/// platform's annotations to load.
	/// </summary>
	public class PlatformSelectionPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox platformBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by initData from the first platform; it stays null until a parser with at least one
		/// platform is loaded.
		/// </summary>
		public string Id;

		private System.Windows.Forms.ListView platformList;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;

		public PlatformSelectionPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public string[] Headers
		{
			get
			{
				ArrayList list=new ArrayList();
				foreach (ListViewItem item in this.platformList.Items)
				{
					if (item.Checked)
					{
						list.Add(item.Text);
					}

				}

				string[] headers=new string[list.Count];
				// Copies the checked names into a string array; it is empty when nothing is
				// checked.
				Array.Copy(list.ToArray(),0,headers,0,headers.Length);
				
				return headers;
			}
		}

		public  void initData(GEOParser geoParser)
		{
			// With no platforms, both the list and Id stay as they were.
			if (geoParser.Platforms==null || geoParser.Platforms.Length==0)
			{
				return;
			}

			GEOPlatform platform=geoParser.Platforms[0];
			this.Id=platform.Id;
			
			// The ID column defaults to index 0 when no header matches, and descInd stays -1 when
			// there is no description column. Later matches overwrite earlier ones.
			int idInd=0;
			int descInd=-1;
			for (int i=0; i<platform.Headers.Length; i++)
			{
				if (platform.Headers[i].ToUpper().Equals("ID"))
				{
					idInd=i;
				}
				else if (platform.Headers[i].ToUpper().StartsWith("DESCR"))
				{
					descInd=i;
				}
			}

			this.platformList.BeginUpdate();
			this.platformList.Items.Clear();
			for (int i=0;i< platform.Headers.Length; i++ )
			{
				// For headers ID, ACC, Description and URL, the list shows ACC and URL.
				if (i!=idInd && i!=descInd)
				{
					ListViewItem item=     this.platformList.Items.Add(platform.Headers[i]);
					// Tag keeps the column's index in the original header array, since skipped
					// columns make list positions differ from it.
					item.Tag=i;
					item.SubItems.Add(platform.HeaderDescriptions[i]);
					if (platform.HasUrls[i])
					{
						item.Checked=true;
						item.SubItems.Add("Yes");
					}
					else 
					{
						item.Checked=false;
						item.SubItems.Add("No");
					}
				}
			}
			this.platformList.EndUpdate();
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
			this.platformBox = new System.Windows.Forms.GroupBox();
			this.platformList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.platformBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// platformBox
			// 
			this.platformBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.platformBox.Controls.Add(this.platformList);
			this.platformBox.Location = new System.Drawing.Point(8, 8);
			this.platformBox.Name = "platformBox";
			this.platformBox.Size = new System.Drawing.Size(320, 304);
			this.platformBox.TabIndex = 0;
			this.platformBox.TabStop = false;
			this.platformBox.Text = "Platform";
			// 
			// platformList
			// 
			this.platformList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.platformList.CheckBoxes = true;
			this.platformList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.columnHeader1,
																						   this.columnHeader2,
																						   this.columnHeader3});
			this.platformList.GridLines = true;
			this.platformList.Location = new System.Drawing.Point(8, 24);
			this.platformList.Name = "platformList";
			this.platformList.Size = new System.Drawing.Size(304, 272);
			this.platformList.TabIndex = 0;
			this.platformList.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 72;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Description";
			this.columnHeader2.Width = 152;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "WebLink";
			this.columnHeader3.Width = 61;
			// 
			// PlatformSelectionPanel
			// 
			this.Controls.Add(this.platformBox);
			this.Name = "PlatformSelectionPanel";
			this.Size = new System.Drawing.Size(336, 328);
			this.platformBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
