/*
 * A fixed modal dialog that wraps a PlatformSelectionPanel with OK and Cancel buttons, which set
 * its DialogResult. setParsed fills the panel from a parser. After the dialog closes, getId and
 * getHeaders return the panel's platform id and checked column names.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace com.elvanex.geo
{
	/// <summary>
	/// Modal column picker for a parsed platform, around a PlatformSelectionPanel.
	/// </summary>
	public class PlatformSelectionDialog : System.Windows.Forms.Form
	{
		private PlatformSelectionPanel platformSelectionPanel1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		public string getId()
		{
			return platformSelectionPanel1.Id;
		}

		public string[] getHeaders()
		{
			return platformSelectionPanel1.Headers;
		}

		/// <summary>
		/// Only the first platform of the parser is shown; a parser with no platforms leaves the
		/// panel unchanged.
		/// </summary>
		public void setParsed(GEOParser geoParser)
		{
			platformSelectionPanel1.initData(geoParser);
		} 

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PlatformSelectionDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.platformSelectionPanel1 = new PlatformSelectionPanel();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// platformSelectionPanel1
			// 
			this.platformSelectionPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.platformSelectionPanel1.Name = "platformSelectionPanel1";
			this.platformSelectionPanel1.Size = new System.Drawing.Size(424, 384);
			this.platformSelectionPanel1.TabIndex = 0;
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(328, 392);
			this.button1.Name = "button1";
			this.button1.TabIndex = 1;
			this.button1.Text = "Cancel";
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.Location = new System.Drawing.Point(232, 392);
			this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button2.Name = "button2";
			this.button2.TabIndex = 2;
			this.button2.Text = "OK";
			// 
			// platformSelectionDialog
			// 
			this.AcceptButton = this.button2;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button1;
			this.ClientSize = new System.Drawing.Size(424, 430);
			this.ControlBox = false;
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.platformSelectionPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PlatformSelectionDialog";
			this.Text = "PlatformSelectionDialog";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
