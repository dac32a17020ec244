/*
 * Windows Forms dialog for building an ordered list of hops. The From and To lists are filled from
 * DatabasePool.getAllMappingNames, and Type offers "0" or "1". Each added row holds four texts:
 * from, to, type and a forward flag of "1" or "0". On OK the rows are read back in list order as
 * four-element string arrays and saved in one setComplexPath call. The dialog closes only when
 * that call succeeds.
 */
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using com.elvanex.util;

namespace com.elvanex.geo.qtl
{
	/// <summary>
	/// Edits a multi-hop path between annotation databases, one row per hop: db1, db2, type and
	/// forward navigation. OK saves the hops as a new path (no old ids) with
	/// DatabasePool.setComplexPath.
	/// </summary>
	public class ComplexPathEditorDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Holds the hops in order. Its column order (From, To, Type, Forward) is the SubItems
		/// order that button2_Click reads back.
		/// </summary>
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox fromComboBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox toComboBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox typeComboBox;
		private System.Windows.Forms.CheckBox forwardCheckBox;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button removeButton;
		/// <summary>
		/// button1 is Cancel and closes the dialog through its own DialogResult. button2 is OK and
		/// is handled in button2_Click.
		/// </summary>
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ComplexPathEditorDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// When no names come back, both combo boxes stay empty and addButton_Click refuses
			// every hop.
			string[] names = DatabasePool.getAllMappingNames();
			if (names != null)
			{
				fromComboBox.Items.AddRange(names);
				toComboBox.Items.AddRange(names);
			}
			// typeComboBox gets its two items in InitializeComponent, so index 0 selects "0" and a
			// hop never lacks a type.
			typeComboBox.SelectedIndex = 0;
		}

		private void addButton_Click(object sender, System.EventArgs e)
		{
			if (fromComboBox.SelectedItem == null || toComboBox.SelectedItem == null)
			{
				MessageBox.Show("Choose both databases of the hop", "Incomplete hop", MessageBoxButtons.OK);
				return;
			}
			// All three combo boxes use the DropDownList style, so a selected item is always one
			// of the strings added to its list.
			ListViewItem item = listView1.Items.Add((string) fromComboBox.SelectedItem);
			item.SubItems.Add((string) toComboBox.SelectedItem);
			item.SubItems.Add((string) typeComboBox.SelectedItem);
			item.SubItems.Add(forwardCheckBox.Checked ? "1" : "0");
			// the next hop usually starts where this one ends
			fromComboBox.SelectedItem = toComboBox.SelectedItem;
			// Clearing To means the next hop needs a new destination before Add will accept it.
			toComboBox.SelectedItem = null;
		}

		private void removeButton_Click(object sender, System.EventArgs e)
		{
			// FullRowSelect is set, so selecting a row removes the whole hop, and several selected
			// hops go at once.
			foreach (ListViewItem item in listView1.SelectedItems)
				listView1.Items.Remove(item);
		}

		/// <summary>
		/// The OK button has no DialogResult of its own: the dialog closes with OK only after the
		/// path is saved, and stays open when there is nothing to save or the save fails.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			if (listView1.Items.Count == 0)
			{
				MessageBox.Show("The path has no hops", "Empty path", MessageBoxButtons.OK);
				return;
			}
			string[][] hops = new string[listView1.Items.Count][];
			for (int i = 0; i < hops.Length; i++)
			{
				ListViewItem item = listView1.Items[i];
				// SubItems[0] is the item's own text, the From database, so each array is ordered
				// from, to, type, forward.
				hops[i] = new string[] {item.SubItems[0].Text, item.SubItems[1].Text, item.SubItems[2].Text, item.SubItems[3].Text};
			}
			if (!DatabasePool.setComplexPath(hops, new string[0]))
			{
				MessageBox.Show("Unable to save the path", "Save failed", MessageBoxButtons.OK);
				return;
			}
			// Setting DialogResult closes a dialog shown with ShowDialog and hands OK back to the
			// caller.
			DialogResult = DialogResult.OK;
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
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.fromComboBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.toComboBox = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.typeComboBox = new System.Windows.Forms.ComboBox();
			this.forwardCheckBox = new System.Windows.Forms.CheckBox();
			this.addButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2,
																						this.columnHeader3,
																						this.columnHeader4});
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.Location = new System.Drawing.Point(8, 8);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(392, 168);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "From";
			this.columnHeader1.Width = 120;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "To";
			this.columnHeader2.Width = 120;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Type";
			this.columnHeader3.Width = 50;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Forward";
			this.columnHeader4.Width = 60;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 187);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "From:";
			// 
			// fromComboBox
			// 
			this.fromComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fromComboBox.Location = new System.Drawing.Point(48, 184);
			this.fromComboBox.Name = "fromComboBox";
			this.fromComboBox.Size = new System.Drawing.Size(128, 21);
			this.fromComboBox.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(192, 187);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "To:";
			// 
			// toComboBox
			// 
			this.toComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.toComboBox.Location = new System.Drawing.Point(224, 184);
			this.toComboBox.Name = "toComboBox";
			this.toComboBox.Size = new System.Drawing.Size(128, 21);
			this.toComboBox.TabIndex = 4;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 219);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(40, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "Type:";
			// 
			// typeComboBox
			// 
			this.typeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.typeComboBox.Items.AddRange(new object[] {
															  "0",
															  "1"});
			this.typeComboBox.Location = new System.Drawing.Point(48, 216);
			this.typeComboBox.Name = "typeComboBox";
			this.typeComboBox.Size = new System.Drawing.Size(48, 21);
			this.typeComboBox.TabIndex = 6;
			// 
			// forwardCheckBox
			// 
			this.forwardCheckBox.Checked = true;
			this.forwardCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.forwardCheckBox.Location = new System.Drawing.Point(112, 214);
			this.forwardCheckBox.Name = "forwardCheckBox";
			this.forwardCheckBox.Size = new System.Drawing.Size(128, 24);
			this.forwardCheckBox.TabIndex = 7;
			this.forwardCheckBox.Text = "Forward navigation";
			// 
			// addButton
			// 
			this.addButton.Location = new System.Drawing.Point(248, 214);
			this.addButton.Name = "addButton";
			this.addButton.TabIndex = 8;
			this.addButton.Text = "Add";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// removeButton
			// 
			this.removeButton.Location = new System.Drawing.Point(325, 214);
			this.removeButton.Name = "removeButton";
			this.removeButton.TabIndex = 9;
			this.removeButton.Text = "Remove";
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(325, 256);
			this.button1.Name = "button1";
			this.button1.TabIndex = 11;
			this.button1.Text = "Cancel";
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.Location = new System.Drawing.Point(240, 256);
			this.button2.Name = "button2";
			this.button2.TabIndex = 10;
			this.button2.Text = "OK";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// ComplexPathEditorDialog
			// 
			this.AcceptButton = this.button2;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button1;
			this.ClientSize = new System.Drawing.Size(408, 288);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.forwardCheckBox);
			this.Controls.Add(this.typeComboBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.toComboBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.fromComboBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listView1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ComplexPathEditorDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Path Editor";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
