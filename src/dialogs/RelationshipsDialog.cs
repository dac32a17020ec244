using System;
using System.Collections;

using com.elvanex.util;

namespace com.elvanex.dialogs
{
	/// <summary>
	/// Shows the links of one database and lets the user choose its default link. Set Summary,
	/// ComplexPaths, allDatabases and DatabaseInformation before showing; the list is built when
	/// the window loads. OK builds a new DatabaseInformation with the chosen DefaultLink.
	/// </summary>
	public class RelationshipsDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label linksLabel;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox defaultComboBox;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		/// <summary>
		/// The single-hop links, each {db1, db2} (DatabasePool.getRelationshipSummary).
		/// </summary>
		public string[][] Summary;
		/// <summary>
		/// id to {id, db1, db2, type, forwardnav, path} (DatabasePool.getComplexPaths); may be
		/// null.
		/// </summary>
		public Hashtable ComplexPaths;
		/// <summary>
		/// The names of all annotation databases (DatabasePool.getAllMappingNames).
		/// </summary>
		public string[] allDatabases;

		protected DatabaseInformation info = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RelationshipsDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public DatabaseInformation DatabaseInformation
		{
			get { return info; }
			set { info = value; }
		}

		/// <summary>
		/// Lists the direct links (Summary rows starting at this database), then the multi-hop
		/// paths: ComplexPaths rows of type 0 from this database whose path goes on to further
		/// rows, followed through their path ids. The default link can be any link target.
		/// </summary>
		private void RelationshipsDialog_Load(object sender, System.EventArgs e)
		{
			if (info == null)
				return;
			linksLabel.Text = "Links of " + info.Id + ":";
			ArrayList targets = new ArrayList();
			if (info.Links != null)
				foreach (string link in info.Links)
					addTarget(targets, link);
			listView1.BeginUpdate();
			if (Summary != null)
			{
				foreach (string[] pair in Summary)
				{
					if (String.Compare(pair[0], info.Id, true) != 0)
						continue;
					listView1.Items.Add(pair[1]).SubItems.Add("direct");
					addTarget(targets, pair[1]);
				}
			}
			if (ComplexPaths != null)
			{
				foreach (string[] row in ComplexPaths.Values)
				{
					if (row[3] != "0" || row[5] == "-1" || String.Compare(row[1], info.Id, true) != 0)
						continue;
					listView1.Items.Add(row[2]).SubItems.Add(route(row[5]));
					addTarget(targets, row[2]);
				}
			}
			listView1.EndUpdate();
			if (info.DefaultLink != null)
				addTarget(targets, info.DefaultLink);
			defaultComboBox.Items.AddRange(targets.ToArray());
			foreach (string target in targets)
				if (info.DefaultLink != null && String.Compare(target, info.DefaultLink, true) == 0)
					defaultComboBox.SelectedItem = target;
		}

		protected static void addTarget(ArrayList targets, string name)
		{
			if (name == null || name.Length == 0)
				return;
			foreach (string t in targets)
				if (String.Compare(t, name, true) == 0)
					return;
			targets.Add(name);
		}

		/// <summary>
		/// The hops from the row with id first to the row whose path is -1, as "a > b > c".
		/// </summary>
		protected string route(string first)
		{
			string text = null;
			string id = first;
			for (int i = 0; i < ComplexPaths.Count && id != "-1"; i++)
			{
				string[] row = (string[]) ComplexPaths[id];
				if (row == null)
					break;
				text = text == null ? row[1] + " > " + row[2] : text + " > " + row[2];
				id = row[5];
			}
			return text == null ? "" : text;
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			DatabaseInformation result = new DatabaseInformation();
			result.Id = info.Id;
			result.Description = info.Description;
			result.Species = info.Species;
			result.Alias = info.Alias;
			result.Links = info.Links;
			result.UrlParts = info.UrlParts;
			result.DefaultLink = defaultComboBox.SelectedItem == null ? info.DefaultLink : (string) defaultComboBox.SelectedItem;
			info = result;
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
			this.linksLabel = new System.Windows.Forms.Label();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.defaultComboBox = new System.Windows.Forms.ComboBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// linksLabel
			// 
			this.linksLabel.Location = new System.Drawing.Point(8, 8);
			this.linksLabel.Name = "linksLabel";
			this.linksLabel.Size = new System.Drawing.Size(392, 16);
			this.linksLabel.TabIndex = 0;
			this.linksLabel.Text = "Links:";
			// 
			// listView1
			// 
			this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2});
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.Location = new System.Drawing.Point(8, 28);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(392, 204);
			this.listView1.TabIndex = 1;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Database";
			this.columnHeader1.Width = 100;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Route";
			this.columnHeader2.Width = 270;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.Location = new System.Drawing.Point(8, 247);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Default link:";
			// 
			// defaultComboBox
			// 
			this.defaultComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.defaultComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.defaultComboBox.Location = new System.Drawing.Point(96, 244);
			this.defaultComboBox.Name = "defaultComboBox";
			this.defaultComboBox.Size = new System.Drawing.Size(160, 21);
			this.defaultComboBox.TabIndex = 3;
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(325, 280);
			this.button1.Name = "button1";
			this.button1.TabIndex = 5;
			this.button1.Text = "Cancel";
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button2.Location = new System.Drawing.Point(240, 280);
			this.button2.Name = "button2";
			this.button2.TabIndex = 4;
			this.button2.Text = "OK";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// RelationshipsDialog
			// 
			this.AcceptButton = this.button2;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button1;
			this.ClientSize = new System.Drawing.Size(408, 312);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.defaultComboBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.linksLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RelationshipsDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Relationships";
			this.Load += new System.EventHandler(this.RelationshipsDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
