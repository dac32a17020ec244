using System.ComponentModel;
using System.Windows.Forms;

namespace com.elvanex.import
{
	public class WizardMainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		// state
		protected WizardMainForm nextForm;
		protected WizardMainForm previousForm;
		protected WizardMainForm lastForm;
		public object Tag;

		protected bool isLast=false;
		/// <summary>
		/// Setting this also sets it on every earlier step through the previousForm chain, so each
		/// step knows the final form.
		/// </summary>
		public WizardMainForm LastForm
		{
			get
			{
				return lastForm;
			}
			set
			{
				if (previousForm!=null)
					previousForm.LastForm =value;
				lastForm = value;
			}
			}
		private System.Windows.Forms.Button button3;
			
		/// <summary>
		/// Marking a step last turns Next into an enabled Finish button.
		/// </summary>
		public bool IsLast
		{ get {
				  return isLast;
			  }
			set
			{
				isLast = value;
				if (isLast)
				{
					LastForm=this;
					button1.Text="Finish";
					button1.Enabled = true;
				}
			}
		}

		public WizardMainForm NextForm 
		{
			get 
			{
				return nextForm;
			}
			set
			{ 
				nextForm = value;
				button1.Enabled=(nextForm!=null);
			}
		}
		public WizardMainForm PreviousForm
		{
			get
			{
				return previousForm;
			}
			// A form linked in as previous inherits the last form this step already knows.
			set
			{
				previousForm = value;
				if (lastForm!=null)
				previousForm.LastForm = lastForm;
				button2.Enabled=(previousForm!=null);
			}
		}
		private System.ComponentModel.Container components = null;
		public static string NoItem="<none>"; 
		public WizardMainForm()
		{
			InitializeComponent();
			Closing +=new CancelEventHandler(StopClosing);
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


		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Enabled = false;
			this.button1.Location = new System.Drawing.Point(136, 288);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 32);
			this.button1.TabIndex = 0;
			this.button1.Text = "Next >>";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Enabled = false;
			this.button2.Location = new System.Drawing.Point(8, 288);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(88, 32);
			this.button2.TabIndex = 1;
			this.button2.Text = "<< Previous";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(232, 288);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(75, 32);
			this.button3.TabIndex = 2;
			this.button3.Text = "Cancel";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// WizardMainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(317, 336);
			this.ControlBox = false;
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WizardMainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "SeperatorForm";
			this.ResumeLayout(false);

		}
		#endregion

		virtual protected bool performTransition()
		{
			return true;
		}
		virtual protected bool performBackTransition()
		{
			return true;
		}
		/// <summary>
		/// performTransition can veto the move and keep this step showing. The last step hides
		/// itself and sets OK. Any other step passes its Tag on to the next step, links itself as
		/// that step's previous form, copies its own position and size to the next form, and opens
		/// it modally. When that modal loop ends and this step was not shown again by Back, it takes
		/// on the result of the steps after it, which ends its own modal loop too.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			if (!performTransition())
				return;
			if (isLast)
			{
				Visible=false;
				DialogResult= DialogResult.OK;
				return;
			}
			DialogResult = DialogResult.None;
			nextForm.Tag=Tag;
			nextForm.PreviousForm = this;
			nextForm.Location = this.Location;
			nextForm.Size=this.Size;
			Visible = false;
			nextForm.ShowDialog();
			if (!Visible) DialogResult = nextForm.DialogResult;
		}

		/// <summary>
		/// The step being returned to decides whether going back is allowed. That step is shown
		/// and enabled again (Mono leaves a re-shown step disabled).
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			if (!previousForm.performBackTransition())
				return;
			DialogResult = DialogResult.None;
			previousForm.Location = this.Location;
			previousForm.Size=this.Size;
			previousForm.Visible=true;
			previousForm.Enabled = true;
			Visible = false;
		}
		/// <summary>
		/// A step that is not last resets DialogResult to None while closing.
		/// </summary>
		public void StopClosing(object sender, CancelEventArgs args)
		{
			if(!IsLast)
			{
				DialogResult = DialogResult.None;
			}
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			Visible=false;
			DialogResult=DialogResult.Cancel;
		}
	}
}
