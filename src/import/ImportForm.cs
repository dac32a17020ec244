/*
 * First step of the import wizard. Setting FileName shows a preview of the file, and the format
 * controls push the delimiter choice and header flag straight into the SeperatorForm that follows.
 * performTransition then hands it the file name.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace com.elvanex.import
{
	public class ImportForm : WizardMainForm
	{
		#region IMembers
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.RadioButton csvCheck;
		private System.Windows.Forms.RadioButton tsvCheck;
		private System.Windows.Forms.CheckBox hasHeaderBox;
		private System.Windows.Forms.GroupBox groupBox1;
		protected String fileName;
		private System.Windows.Forms.Panel panel2;

		protected SeperatorForm seperatorForm;
		#endregion

		protected override bool performTransition() {
			this.seperatorForm.FileName = this.FileName;
			return true;
		}
		private System.ComponentModel.Container components = null;

		public ImportForm()
		{
			InitializeComponent();

			seperatorForm = new SeperatorForm();
			NextForm = seperatorForm;
		}


		public String FileName {
			get {

				return this.fileName;
			}

			set {
				this.fileName = value;
				if (this.fileName == null) {
					return;
				}

				// The preview holds at most the first ten lines; if the file does not exist, the
				// previous preview is left in the list.
				if (File.Exists(fileName)) {
					StreamReader sr = File.OpenText(fileName);
					this.listBox1.Items.Clear();
					for (int i = 0; i < 10; i++) {
						String line = sr.ReadLine();
						if (line == null) {
							break;
						}
						this.listBox1.Items.Add(line);
					}
					sr.Close();
				}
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

		#region main
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.hasHeaderBox = new System.Windows.Forms.CheckBox();
			this.tsvCheck = new System.Windows.Forms.RadioButton();
			this.csvCheck = new System.Windows.Forms.RadioButton();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.panel2,
																				 this.groupBox1});
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(324, 336);
			this.panel1.TabIndex = 0;
			// 
			// panel2
			// 
			this.panel2.AutoScroll = true;
			this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.listBox1});
			this.panel2.Location = new System.Drawing.Point(8, 112);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(304, 168);
			this.panel2.TabIndex = 6;
			// 
			// listBox1
			// 
			this.listBox1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.listBox1.HorizontalScrollbar = true;
			this.listBox1.Location = new System.Drawing.Point(1, 1);
			this.listBox1.Name = "listBox1";
			this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this.listBox1.Size = new System.Drawing.Size(295, 160);
			this.listBox1.TabIndex = 0;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.hasHeaderBox,
																					this.tsvCheck,
																					this.csvCheck});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(304, 96);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Format of file";
			// 
			// hasHeaderBox
			// 
			this.hasHeaderBox.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.hasHeaderBox.Checked = true;
			this.hasHeaderBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.hasHeaderBox.Location = new System.Drawing.Point(176, 24);
			this.hasHeaderBox.Name = "hasHeaderBox";
			this.hasHeaderBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.hasHeaderBox.Size = new System.Drawing.Size(112, 24);
			this.hasHeaderBox.TabIndex = 3;
			this.hasHeaderBox.Text = "Includes Header";
			this.hasHeaderBox.CheckedChanged += new System.EventHandler(this.hasHeaderBox_CheckedChanged);
			// 
			// tsvCheck
			// 
			this.tsvCheck.Checked = true;
			this.tsvCheck.Location = new System.Drawing.Point(16, 64);
			this.tsvCheck.Name = "tsvCheck";
			this.tsvCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.tsvCheck.Size = new System.Drawing.Size(120, 24);
			this.tsvCheck.TabIndex = 2;
			this.tsvCheck.TabStop = true;
			this.tsvCheck.Text = "Tab Seperated";
			this.tsvCheck.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.tsvCheck.CheckedChanged += new System.EventHandler(this.tsvCheck_CheckedChanged);
			// 
			// csvCheck
			// 
			this.csvCheck.Location = new System.Drawing.Point(16, 24);
			this.csvCheck.Name = "csvCheck";
			this.csvCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.csvCheck.Size = new System.Drawing.Size(120, 24);
			this.csvCheck.TabIndex = 1;
			this.csvCheck.Text = "Comma Seperated";
			this.csvCheck.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.csvCheck.CheckedChanged += new System.EventHandler(this.csvCheck_CheckedChanged);
			// 
			// ImportForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(319, 338);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel1});
			this.Name = "ImportForm";
			this.Text = "File Format";
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Events
		/// <summary>
		/// Runs the form on its own for the file given as the first argument, and does nothing when
		/// no argument is passed.
		/// </summary>
		private static void aMain(String[] args) {
			ImportForm form = new ImportForm();
			if (args.Length == 0) {
				return;
			}
			form.FileName = args[0];
			Application.Run(form);
		}
		#endregion

		/// <summary>
		/// The two radio buttons share a group box, so switching one fires both handlers, and each
		/// writes the same value to TabSeperated.
		/// </summary>
		private void tsvCheck_CheckedChanged(object sender, System.EventArgs e) {
			this.seperatorForm.TabSeperated = this.tsvCheck.Checked;
		}

		private void csvCheck_CheckedChanged(object sender, System.EventArgs e) {
			this.seperatorForm.TabSeperated = !this.csvCheck.Checked;
		}

		private void hasHeaderBox_CheckedChanged(object sender, System.EventArgs e) {
			this.seperatorForm.ContainsHeader = this.hasHeaderBox.Checked;
		}
	}
}
