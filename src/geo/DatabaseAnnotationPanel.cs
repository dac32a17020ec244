/*
 * Lets a user pick, in place, the value in the second column of the lower list. A mouse-up on that
 * column records the row in editedItem and lays the hidden combo box over the cell. Picking from
 * the combo box, or leaving it, copies its text into that row. Choosing "New..." opens
 * ComplexPathEditorDialog instead and sets editing, which silences both combo handlers until the
 * next mouse-up clears it.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using com.elvanex.widgets;

using com.elvanex.geo.qtl;
namespace com.elvanex.geo {
	/// <summary>
	/// The annotation databases and, below them, each platform's default annotation, chosen in place
	/// from a drop-down list.
	/// </summary>
	public class DatabaseAnnotationPanel : UserControl {
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.GroupBox groupBox2;
		public ComboBox exampleBox;
		public MyListView embeddedList;
		protected ListViewItem editedItem;
		/// <summary>
		/// Stays true from a "New..." choice until the next row click, so combo events fired in
		/// between change nothing.
		/// </summary>
		protected bool editing = false;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public DatabaseAnnotationPanel() {
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			// Built after InitializeComponent because its size is taken from groupBox2, which
			// exists only after that call.
			embeddedList = new MyListView();
			embeddedList.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
			ColumnHeader nameHeader = new ColumnHeader();
			ColumnHeader annotationHeader = new ColumnHeader();
			nameHeader.Text = "Name";
			nameHeader.Width = 57;
			annotationHeader.Text = "Default Annotation";
			annotationHeader.Width = 150;
			embeddedList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				nameHeader, annotationHeader});
			embeddedList.GridLines = true;
			embeddedList.Location = new System.Drawing.Point(8, 15);
			embeddedList.Name = "listView2";
			// Fills the group box less its margins: for the designer's 360 by 168 box this gives
			// 344 by 118.
			embeddedList.Size = new System.Drawing.Size(groupBox2.Size.Width - 16, groupBox2.Height - 50);			
			embeddedList.FullRowSelect = true;
			embeddedList.View = System.Windows.Forms.View.Details;
			embeddedList.MouseUp += new MouseEventHandler(embeddedMouseUp);
			ListViewItem placeholder = embeddedList.Items.Add("woof");
			placeholder.SubItems.Add("Cat");
			groupBox2.Controls.Add(embeddedList);
			exampleBox = new ComboBox();
			exampleBox.Visible=false;
			exampleBox.Items.Add("woof");
			exampleBox.Items.Add("bark");
			exampleBox.Items.Add("new");
			exampleBox.Leave += new EventHandler(comboLeave);
			exampleBox.SelectedIndexChanged += new EventHandler(comboSelection);
			groupBox2.Controls.Add(exampleBox);			
		}
		public void comboLeave(object sender, EventArgs e) {
			if (editing)
				return; //we are setting this and it is still exiting
			if (!exampleBox.Visible)
				return; //don't update
			// This is an exact, case-sensitive match; the dialog's result is not read, and the row
			// is left unchanged.
			if (exampleBox.Text.Equals("New...")) {
				editing=true;
				ComplexPathEditorDialog dialog = new ComplexPathEditorDialog();
				dialog.ShowDialog();
				dialog.Dispose();
				exampleBox.Visible =false;
			} else
				editedItem.SubItems[1].Text = exampleBox.Text;
		}
		public void comboSelection(object sender, EventArgs e) {
			if (editing)
				return; //we are setting this and it is still exiting
			if (exampleBox.Text.Equals("New...")) {
				editing=true;
				ComplexPathEditorDialog dialog = new ComplexPathEditorDialog();
				dialog.ShowDialog();
				dialog.Dispose();
				exampleBox.Visible =false;
			} else {
				editedItem.SubItems[1].Text = exampleBox.Text;
				exampleBox.Visible =false;
			}
		}
		/// <summary>
		/// The combo box belongs to groupBox2, not to the list, so the cell rectangle is found in
		/// list coordinates and then moved by the list's position. For example, x 57 becomes 65
		/// with the list at (8, 15).
		/// </summary>
		protected void embeddedMouseUp(object sender, MouseEventArgs e) {
			MyListView list = (MyListView)sender;
			ListViewItem li = list.GetItemAt(e.X,e.Y);
			if (li != null) {
				editedItem = li;
				Rectangle rectangleBounds = li.Bounds;
				// Bounds go negative when the list is scrolled sideways; with column widths 57 and
				// 150 and no scroll, the second column spans x 57 to 207.
				int offset1 = list.Columns[0].Width + rectangleBounds.Left;
				int offset2 = offset1 + list.Columns[1].Width;
				// Clicks outside the second column still set editedItem but show no box.
				if (e.X > offset2)
					return;
				if (e.X < offset1)
					return;
				if (offset2 < 0)
					return;
				// Clip to the visible list: a column starting off the left edge begins at x 2, and
				// one running past the right edge stops at the list width.
				if (offset1 < 0) {
					if(offset2 > list.Width) {
						rectangleBounds.Width = list.Width;
						rectangleBounds.X = 0;
					} else {
						rectangleBounds.Width = offset2 - 2;
						rectangleBounds.X = 2;
					}
				} else {
					if(offset2 > list.Width) {
						rectangleBounds.Width = list.Width - offset1;
						rectangleBounds.X = offset1;
					} else {
						rectangleBounds.Width = (offset2 - offset1);
						rectangleBounds.X = offset1;
					}
				}
				rectangleBounds.Y += list.Top;
				rectangleBounds.X += list.Left;
				exampleBox.Bounds = rectangleBounds;
				exampleBox.Items.Clear();
				exampleBox.Items.AddRange(new object[] {"woof",
     "bark", "New..."});
				exampleBox.Text = li.SubItems[1].Text;
				exampleBox.Visible=true;
				exampleBox.BringToFront();
				exampleBox.Focus();
				editing=false;			
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Places the upper group box at (16, 24) and the lower one at (16, 184); the lower one is
		/// anchored on all sides, so it grows with the control.
		/// </summary>
		private void InitializeComponent() {
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.listView1});
			this.groupBox1.Location = new System.Drawing.Point(16, 24);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(360, 144);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Annotations";
			// 
			// listView1
			// 
			this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2,
																						this.columnHeader3,
																						this.columnHeader4});
			this.listView1.GridLines = true;
			this.listView1.Location = new System.Drawing.Point(0, 16);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(352, 120);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 57;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Description";
			this.columnHeader2.Width = 140;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Prefix";
			this.columnHeader3.Width = 142;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Postfix";
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Location = new System.Drawing.Point(16, 184);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(360, 168);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Platforms";
			// 
			// DatabaseAnnotationPanel
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox2,
																		  this.groupBox1});
			this.Name = "DatabaseAnnotationPanel";
			this.Size = new System.Drawing.Size(400, 368);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

	    /// <summary>
	    /// Hosts the panel in a 440 by 340 form and blocks in the message loop until that form
	    /// closes.
	    /// </summary>
	    public static void aMain(string[] args) {
			Form f = new Form();
			f.Size = new Size(440,340);
			DatabaseAnnotationPanel panel = new DatabaseAnnotationPanel();
			panel.Size = new Size(400,300);
			panel.Location = new Point(5,5);
			panel.Anchor = AnchorStyles.Left |AnchorStyles.Right |AnchorStyles.Bottom|AnchorStyles.Top;
	
			f.Controls.Add(panel);
	
			Application.Run(f);
		}
	}
}
