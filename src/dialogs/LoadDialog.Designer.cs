namespace com.elvanex.dialogs
{
	public partial class LoadDialog
	{
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.UnselectedList = new System.Windows.Forms.ListBox();
			this.SelectedList = new System.Windows.Forms.ListBox();
			this.SelectButton = new System.Windows.Forms.Button();
			this.DeselectButton = new System.Windows.Forms.Button();
			this.LDAcceptButton = new System.Windows.Forms.Button();
			this.LDCancelButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.firstCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Available";
			// 
			// UnselectedList
			// 
			this.UnselectedList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.UnselectedList.HorizontalScrollbar = true;
			this.UnselectedList.IntegralHeight = false;
			this.UnselectedList.Location = new System.Drawing.Point(8, 28);
			this.UnselectedList.Name = "UnselectedList";
			this.UnselectedList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.UnselectedList.Size = new System.Drawing.Size(200, 264);
			this.UnselectedList.TabIndex = 1;
			// 
			// SelectButton
			// 
			this.SelectButton.Location = new System.Drawing.Point(220, 120);
			this.SelectButton.Name = "SelectButton";
			this.SelectButton.TabIndex = 2;
			this.SelectButton.Text = "Select >>";
			this.SelectButton.Click += new System.EventHandler(this.SelectButton_Click);
			// 
			// DeselectButton
			// 
			this.DeselectButton.Location = new System.Drawing.Point(220, 152);
			this.DeselectButton.Name = "DeselectButton";
			this.DeselectButton.TabIndex = 3;
			this.DeselectButton.Text = "<< Deselect";
			this.DeselectButton.Click += new System.EventHandler(this.DeselectButton_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(308, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(200, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "Selected";
			// 
			// SelectedList
			// 
			this.SelectedList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.SelectedList.HorizontalScrollbar = true;
			this.SelectedList.IntegralHeight = false;
			this.SelectedList.Location = new System.Drawing.Point(308, 28);
			this.SelectedList.Name = "SelectedList";
			this.SelectedList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.SelectedList.Size = new System.Drawing.Size(200, 264);
			this.SelectedList.TabIndex = 5;
			// 
			// firstCheckBox
			// 
			this.firstCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.firstCheckBox.Location = new System.Drawing.Point(8, 303);
			this.firstCheckBox.Name = "firstCheckBox";
			this.firstCheckBox.Size = new System.Drawing.Size(300, 24);
			this.firstCheckBox.TabIndex = 6;
			this.firstCheckBox.Visible = false;
			// 
			// LDAcceptButton
			// 
			this.LDAcceptButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.LDAcceptButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.LDAcceptButton.Location = new System.Drawing.Point(348, 304);
			this.LDAcceptButton.Name = "LDAcceptButton";
			this.LDAcceptButton.TabIndex = 7;
			this.LDAcceptButton.Text = "Accept";
			this.LDAcceptButton.Click += new System.EventHandler(this.LDAcceptButton_Click);
			// 
			// LDCancelButton
			// 
			this.LDCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.LDCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.LDCancelButton.Location = new System.Drawing.Point(433, 304);
			this.LDCancelButton.Name = "LDCancelButton";
			this.LDCancelButton.TabIndex = 8;
			this.LDCancelButton.Text = "Cancel";
			// 
			// LoadDialog
			// 
			this.AcceptButton = this.LDAcceptButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.LDCancelButton;
			this.ClientSize = new System.Drawing.Size(516, 336);
			this.Controls.Add(this.LDCancelButton);
			this.Controls.Add(this.LDAcceptButton);
			this.Controls.Add(this.firstCheckBox);
			this.Controls.Add(this.SelectedList);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.DeselectButton);
			this.Controls.Add(this.SelectButton);
			this.Controls.Add(this.UnselectedList);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoadDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "LoadDialog";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
