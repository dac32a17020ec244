/*
 * A two-list picker dialog: the constructor fills the left and right lists, the select and
 * deselect buttons move highlighted items between them, and the accept button snapshots the
 * right-hand list into two parallel arrays read back through Selected and SelectedObjects. Both
 * arrays stay null until accept has been clicked.
 */
using System;
using System.Windows.Forms;

using com.elvanex.model;

namespace com.elvanex.dialogs
{
	public partial class LoadDialog : System.Windows.Forms.Form
	{
		#region IMembers
		private System.Windows.Forms.ListBox UnselectedList;
		private System.Windows.Forms.ListBox SelectedList;

		private System.Windows.Forms.Button DeselectButton;
		private System.Windows.Forms.Button SelectButton;
		private System.Windows.Forms.Button LDAcceptButton;
		private System.Windows.Forms.Button LDCancelButton;

		protected String [] results;
		protected Object [] objectResults;
		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox firstCheckBox;

		/// <summary>
		/// Setting either checkbox property also forces the checkbox visible.
		/// </summary>
		public bool CheckBoxState {
			set {
				this.firstCheckBox.Visible = true;
				this.firstCheckBox.Checked = value;
			}
			get {
				return this.firstCheckBox.Checked;
			}
		}

		public String CheckBoxText {
			set {
				this.firstCheckBox.Visible = true;
				this.firstCheckBox.Text = value;
			}
			get {
				return this.firstCheckBox.Text;
			}
		}

		private System.ComponentModel.Container components = null;

		public LoadDialog(Object [] unselected, Object [] selected)
		{
			InitializeComponent();
			// Either array may be null, which leaves that list empty.
			if (unselected != null) {
				this.UnselectedList.Items.AddRange(unselected);
			}
			if (selected != null) {
				this.SelectedList.Items.AddRange(selected);
			}
		}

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

		#region selecting
		private void SelectButton_Click(object sender, System.EventArgs e)
		{
			ListBox.SelectedObjectCollection selected = this.UnselectedList.SelectedItems;
			ListBox.ObjectCollection from = this.UnselectedList.Items;
			ListBox.ObjectCollection to = this.SelectedList.Items;
			
			// The highlighted items are copied out first because removing them from the list also
			// shrinks SelectedItems, which would break iteration over the live collection.
			Object [] items = new System.Object[selected.Count];
			selected.CopyTo(items,0);
			for (int i = 0; i < items.Length; i++) {
				from.Remove(items[i]);
				to.Add(items[i]);
			}
		}

		private void DeselectButton_Click(object sender, System.EventArgs e)
		{
			ListBox.SelectedObjectCollection selected = this.SelectedList.SelectedItems;
			ListBox.ObjectCollection to = this.UnselectedList.Items;
			ListBox.ObjectCollection from = this.SelectedList.Items;
			
			// Same snapshot as in SelectButton_Click, moving items in the opposite direction.
			Object [] items = new System.Object[selected.Count];
			selected.CopyTo(items,0);
			for (int i = 0; i < items.Length; i++) {
				from.Remove(items[i]);
				to.Add(items[i]);
			}
		}
		#endregion

		#region accept
		private void LDAcceptButton_Click(object sender, System.EventArgs e)
		{
			ListBox.ObjectCollection selected = this.SelectedList.Items;
			this.results = new String[selected.Count];
			this.objectResults = new Object[selected.Count];
			for (int i = 0; i < results.Length; i++) {

				// Library items contribute their id rather than their display text, and anything
				// else contributes ToString, so results[i] and objectResults[i] always describe
				// the same item.
				if (selected[i] is com.elvanex.model.Library) {
					results[i] = ((Library)selected[i]).id;
				} else {
					results[i] = selected[i].ToString();
				}
				objectResults[i] = selected[i];
			}
		}
		#endregion

		/// <summary>
		/// Order matches the right-hand list at accept time, index for index with Selected.
		/// </summary>
		public Object [] SelectedObjects {
			get {
				return objectResults;
			}
		}
		public String [] Selected {
			get {
				return results;
			}
		}
	}
}
