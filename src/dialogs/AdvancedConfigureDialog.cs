/*
 * Exposes an unlimited-memory flag, a memory limit and a fragment count as properties that the
 * caller sets before showing the dialog and reads back after OK. Integer setters go through
 * setClamped, so out-of-range numbers never reach NumericUpDown.Value. Ticking the check box
 * disables the memory box, but its value stays readable.
 */
using System.Windows.Forms;

namespace com.elvanex.dialogs
{
	/// <summary>
	/// Edits the database server's memory limit (in MB, or unlimited) and the maximum number of
	/// fragments. The boxes take 1 to int.MaxValue; other values are clamped when set.
	/// </summary>
	public class AdvancedConfigureDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox unlimitedCheckBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown memoryUpDown;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown fragmentsUpDown;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AdvancedConfigureDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Widens to decimal and pins the value into the box's Minimum..Maximum range before
		/// assigning, because NumericUpDown rejects values outside it. With these boxes, 0 becomes
		/// 1 and -5 becomes 1.
		/// </summary>
		protected static void setClamped(NumericUpDown box, int value)
		{
			decimal v = value;
			if (v < box.Minimum)
				v = box.Minimum;
			if (v > box.Maximum)
				v = box.Maximum;
			box.Value = v;
		}

		public bool UnlimitedMemory
		{
			get { return unlimitedCheckBox.Checked; }
			set { unlimitedCheckBox.Checked = value; }
		}

		public int MaxMemory
		{
			// Maximum is int.MaxValue, so the value fits the cast to int.
			get { return (int) memoryUpDown.Value; }
			set { setClamped(memoryUpDown, value); }
		}

		public int MaxFragments
		{
			get { return (int) fragmentsUpDown.Value; }
			set { setClamped(fragmentsUpDown, value); }
		}

		/// <summary>
		/// Only the enabled state follows the check box. MaxMemory keeps its number, so unticking
		/// brings back the previous limit.
		/// </summary>
		private void unlimitedCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			memoryUpDown.Enabled = !unlimitedCheckBox.Checked;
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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.unlimitedCheckBox = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.memoryUpDown = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.fragmentsUpDown = new System.Windows.Forms.NumericUpDown();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.memoryUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fragmentsUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.unlimitedCheckBox);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.memoryUpDown);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(296, 88);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Database server memory";
			// 
			// unlimitedCheckBox
			// 
			this.unlimitedCheckBox.Location = new System.Drawing.Point(16, 20);
			this.unlimitedCheckBox.Name = "unlimitedCheckBox";
			this.unlimitedCheckBox.Size = new System.Drawing.Size(200, 24);
			this.unlimitedCheckBox.TabIndex = 0;
			this.unlimitedCheckBox.Text = "Unlimited memory";
			this.unlimitedCheckBox.CheckedChanged += new System.EventHandler(this.unlimitedCheckBox_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 55);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(160, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Maximum memory (MB):";
			// 
			// memoryUpDown
			// 
			this.memoryUpDown.Location = new System.Drawing.Point(184, 52);
			this.memoryUpDown.Maximum = new decimal(int.MaxValue);
			this.memoryUpDown.Minimum = new decimal(1);
			this.memoryUpDown.Name = "memoryUpDown";
			this.memoryUpDown.Size = new System.Drawing.Size(96, 20);
			this.memoryUpDown.TabIndex = 2;
			this.memoryUpDown.Value = new decimal(512);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 115);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(160, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "Maximum fragments:";
			// 
			// fragmentsUpDown
			// 
			this.fragmentsUpDown.Location = new System.Drawing.Point(192, 112);
			this.fragmentsUpDown.Maximum = new decimal(int.MaxValue);
			this.fragmentsUpDown.Minimum = new decimal(1);
			this.fragmentsUpDown.Name = "fragmentsUpDown";
			this.fragmentsUpDown.Size = new System.Drawing.Size(96, 20);
			this.fragmentsUpDown.TabIndex = 2;
			this.fragmentsUpDown.Value = new decimal(10);
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(229, 152);
			this.button1.Name = "button1";
			this.button1.TabIndex = 4;
			this.button1.Text = "Cancel";
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button2.Location = new System.Drawing.Point(144, 152);
			this.button2.Name = "button2";
			this.button2.TabIndex = 3;
			this.button2.Text = "OK";
			// 
			// AdvancedConfigureDialog
			// 
			this.AcceptButton = this.button2;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button1;
			this.ClientSize = new System.Drawing.Size(312, 184);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.fragmentsUpDown);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdvancedConfigureDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Properties";
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.memoryUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fragmentsUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
