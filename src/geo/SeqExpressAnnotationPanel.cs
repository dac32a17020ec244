/*
 * Shows every annotation database from DatabasePool in one list. Names from getDatabases come
 * first as light blue rows, then mapping names not already listed as light gray rows; entries
 * whose Id is null are skipped, and each row's Tag holds its DatabaseInformation. Edit and Links
 * show a dialog on the selected row's information, save it only when it changed, and refresh that
 * row in place. Remove deletes the platform by Id and rebuilds the list. DataChanged is raised
 * after an edit or a removal, but not after a Links change. initData must run before Links,
 * because it sets the summary and database names that Links passes on.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using com.elvanex.util;
using com.elvanex.dialogs;

namespace com.elvanex.geo
{
	/// <summary>
	/// The annotation databases tab: each database's description, id, species, links and aliases,
	/// with Edit, Links and Remove.
	/// </summary>
	public class SeqExpressAnnotationPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised after an edit is saved and after a removal; subscribers are optional.
		/// </summary>
		public event System.EventHandler DataChanged;

		/// <summary>
		/// Used as a set of the names from getDatabases (all values are null); the selection
		/// handler uses it to enable Links.
		/// </summary>
		protected Hashtable				mainDbTable = new Hashtable();
		/// <summary>
		/// All mapping names, handed to the relationships dialog.
		/// </summary>
		protected string[]				allDatabases;
		/// <summary>
		/// Relationship summary from the pool, handed to the relationships dialog.
		/// </summary>
		protected string[][]			summary;

		private System.ComponentModel.Container components = null;
		private GroupBox groupBox1;
		private ListView listView1;
		private System.Windows.Forms.Button removeButton;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		private ColumnHeader columnHeader5;
		private Button button2;
		private Button button3;

		public SeqExpressAnnotationPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.removeButton = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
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
			this.groupBox1.Size = new System.Drawing.Size(416, 360);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Annotations";
			// 
			// listView1
			// 
			this.listView1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2,
																						this.columnHeader4,
																						this.columnHeader3,
																						this.columnHeader5});
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.Location = new System.Drawing.Point(8, 24);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(400, 328);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Description";
			this.columnHeader1.Width = 114;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Id";
			this.columnHeader2.Width = 57;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Species";
			this.columnHeader4.Width = 56;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Links";
			this.columnHeader3.Width = 139;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Alias";
			this.columnHeader5.Width = 142;
			// 
			// removeButton
			// 
			this.removeButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.removeButton.Location = new System.Drawing.Point(328, 376);
			this.removeButton.Name = "removeButton";
			this.removeButton.TabIndex = 1;
			this.removeButton.Text = "Remove";
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// button2
			// 
			this.button2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.button2.Location = new System.Drawing.Point(104, 376);
			this.button2.Name = "button2";
			this.button2.TabIndex = 3;
			this.button2.Text = "Links...";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.button3.Location = new System.Drawing.Point(16, 376);
			this.button3.Name = "button3";
			this.button3.TabIndex = 4;
			this.button3.Text = "Edit...";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// SeqExpressAnnotationPanel
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.button3,
																		  this.button2,
																		  this.removeButton,
																		  this.groupBox1});
			this.Name = "SeqExpressAnnotationPanel";
			this.Size = new System.Drawing.Size(432, 408);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion


		#region Initialization helper methods

		/// <summary>
		/// Rebuilds the whole list from the pool, so it can be called again after a removal. Both
		/// passes fill the five columns in the same order and join Links and Alias with ", ", e.g.
		/// {"a","b"} gives "a, b".
		/// </summary>
		public void initData() 
		{
			string[]	mainDb		= DatabasePool.getAllMappingNames();
			summary					= DatabasePool.getRelationshipSummary();
			allDatabases			= mainDb;

			string[]	dbs			= DatabasePool.getDatabases();
			
			// A new table on each call, so names no longer in the pool drop out. Hashtable.Add
			// throws if getDatabases returns the same name twice.
			mainDbTable				= new Hashtable();
			for (int i = 0; i < dbs.Length; i++) 
				mainDbTable.Add(dbs[i], null);

			// Input stays off while the list is refilled; BeginUpdate holds repainting until
			// EndUpdate.
			Enabled					= false;
			listView1.BeginUpdate();
			listView1.Items.Clear();
			for (int i = 0; i < dbs.Length; i++) 
			{
				DatabaseInformation	dbInfo	= DatabasePool.getDatabaseInformation(dbs[i]);
				// Entries without an Id get no row.
				if (dbInfo.Id != null)
				{
					ListViewItem	last	= listView1.Items.Add(dbInfo.Description);
					last.BackColor			= Color.LightBlue;
					last.SubItems.Add(dbInfo.Id);
					last.SubItems.Add(dbInfo.Species);
					StringBuilder sb		= new StringBuilder();
					for (int j = 0; j < dbInfo.Links.Length; j++) 
					{
						if (j != 0) 
							sb.Append(", ");
						sb.Append(dbInfo.Links[j]);
					}
					last.SubItems.Add(sb.ToString());
					sb						= new StringBuilder();
					for (int j = 0; j < dbInfo.Alias.Length; j++) 
					{
						if (j != 0) 
							sb.Append(", ");
						sb.Append(dbInfo.Alias[j]);
					}
					last.SubItems.Add(sb.ToString());
					// The handlers read the information back from Tag.
					last.Tag				= dbInfo;
				}
			}

			// Second pass adds only mapping names that the first pass has not already taken.
			for (int i = 0; i < mainDb.Length; i++) 
			{
				if (mainDbTable.ContainsKey(mainDb[i]))
					continue;
				DatabaseInformation	dbInfo	= DatabasePool.getDatabaseInformation(mainDb[i]);
				if (dbInfo.Id != null)
				{
					ListViewItem	last	= listView1.Items.Add(dbInfo.Description);
					last.BackColor			= Color.LightGray;
					last.SubItems.Add(dbInfo.Id);
					last.SubItems.Add(dbInfo.Species);
					StringBuilder sb		= new StringBuilder();
					for (int j = 0; j < dbInfo.Links.Length; j++) 
					{
						if (j != 0) 
							sb.Append(", ");
						sb.Append(dbInfo.Links[j]);
					}
					last.SubItems.Add(sb.ToString());
					sb						= new StringBuilder();
					for (int j = 0; j < dbInfo.Alias.Length; j++) 
					{
						if (j != 0) 
							sb.Append(", ");
						sb.Append(dbInfo.Alias[j]);
					}
					last.SubItems.Add(sb.ToString());
					last.Tag				= dbInfo;
				}
			}
			listView1.EndUpdate();
			Enabled					= true;
		}
		#endregion

		#region Update helper method 
		// called when changing a database information item.
		// no save, just updates list entry
		protected void updateListView(ListViewItem lvi, DatabaseInformation di) 
		{
			// Subitem indices follow the order of the columns as added: Description, Id, Species,
			// Links, Alias. The designer adds the Species header before the Links header, so index
			// 2 is Species and index 3 is Links.
			listView1.BeginUpdate();
			lvi.SubItems[0].Text	= di.Description;
			lvi.SubItems[1].Text	= di.Id;
			lvi.SubItems[2].Text	= di.Species;
			StringBuilder sb		= new StringBuilder();
			for (int j = 0; j < di.Links.Length; j++) 
			{
				if (j != 0) 
					sb.Append(", ");
				sb.Append(di.Links[j]);
			}
			lvi.SubItems[3].Text	= sb.ToString();
			sb						= new StringBuilder();
			for (int j = 0; j < di.Alias.Length; j++) 
			{
				if (j != 0) 
					sb.Append(", ");
				sb.Append(di.Alias[j]);
			}
			lvi.SubItems[4].Text	= sb.ToString();
			lvi.Tag					= di;
			listView1.EndUpdate();
		}

		#endregion
		#region test method
		
		/// <summary>
		/// Stand-alone host that shows the panel in a bare form; initData is called before Run so
		/// the list is filled when the form appears.
		/// </summary>
		[STAThread()]
		public static void aMain(string[] args) 
		{
			Form	form	= new Form();
			SeqExpressAnnotationPanel	panel	= new SeqExpressAnnotationPanel();
			panel.Anchor					= AnchorStyles.Top | AnchorStyles.Left  | AnchorStyles.Bottom | AnchorStyles.Right;
			form.Controls.Add(panel);
			form.Size						= new Size(442, 438);
			panel.Size						= new Size(432, 408);
			panel.initData();
			
			Application.Run(form);
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Edit: works on the first selected row and gives the dialog the species table and the
		/// row's information.
		/// </summary>
		private void button3_Click(object sender, System.EventArgs e) 
		{
			if (listView1.SelectedItems.Count == 0)
				return;

			ListViewItem						lvi		= listView1.SelectedItems[0];
			DatabaseInformationEditDialog		dialog	= new DatabaseInformationEditDialog();
			Hashtable							table	= DatabasePool.getSpeciesTable();
			dialog.SpeciesInfoTable						= table;
			dialog.DatabaseInformation					= (DatabaseInformation) lvi.Tag;
			if (dialog.ShowDialog() == DialogResult.OK) 
			{							
				// When the returned information Equals the row's Tag, nothing is saved and
				// DataChanged is not raised.
				if (lvi.Tag.Equals(dialog.DatabaseInformation))
					return;
				// save
				DatabasePool.setDatabaseInformation(dialog.DatabaseInformation, 1);
				// The row is refreshed only after the pool has been updated, then listeners are
				// told.
				this.updateListView(lvi, dialog.DatabaseInformation);
				if (DataChanged != null)
					DataChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// On an empty selection it returns early and leaves both buttons as they were; each click
		/// handler checks for an empty selection itself. Links is enabled only when the row's Id is
		/// a key of mainDbTable.
		/// </summary>
		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e) 
		{
			if (listView1.SelectedItems.Count == 0)
				return;
			ListViewItem		lvi		= listView1.SelectedItems[0];
			DatabaseInformation		di		= (DatabaseInformation) lvi.Tag;
			if (this.mainDbTable.ContainsKey(di.Id))
				button2.Enabled			= true;
			else
				button2.Enabled			= false;

			removeButton.Enabled		= true;
		}

		private void button2_Click(object sender, System.EventArgs e) 
		{
			if (listView1.SelectedItems.Count == 0)
				return;
			ListViewItem		lvi		= listView1.SelectedItems[0];
			DatabaseInformation		di		= (DatabaseInformation) lvi.Tag;
			// With no links, a message is shown instead of the dialog.
			if (di.Links == null || di.Links.Length == 0) 
			{
				MessageBox.Show("There are no annotation relationships loaded for " + di.Id,
					"No annotations", MessageBoxButtons.OK);
				return;
			}
			RelationshipsDialog			dialog	= new RelationshipsDialog();
			dialog.Summary						= summary;
			dialog.ComplexPaths					= DatabasePool.getComplexPaths();
			dialog.allDatabases					= allDatabases;
			dialog.DatabaseInformation			= (DatabaseInformation) lvi.Tag;
			// Saves only on OK with changed information; no DataChanged is raised on this path.
			if (dialog.ShowDialog() == DialogResult.OK && !lvi.Tag.Equals(dialog.DatabaseInformation)) 
			{
				DatabasePool.setDatabaseInformation(dialog.DatabaseInformation, 2);
				this.updateListView(lvi, dialog.DatabaseInformation);
			}
		}

		private void removeButton_Click(object sender, System.EventArgs e) 
		{
			if (listView1.SelectedItems.Count == 0)
				return;
			ListViewItem		lvi		= listView1.SelectedItems[0];
			DatabaseInformation		di		= (DatabaseInformation) lvi.Tag;
			// The row is removed at once, and initData below then rebuilds the list from the pool
			// after the deletion.
			listView1.Items.Remove(lvi);
			DatabasePool.deletePlatformById(di.Id);
			if (DataChanged != null)
				DataChanged(this, EventArgs.Empty);
	
			initData();
		}
		#endregion
	}
}
