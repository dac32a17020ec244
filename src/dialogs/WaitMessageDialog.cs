using System.Drawing;
using System.Windows.Forms;

namespace com.elvanex.dialogs
{
	/// <summary>
	/// A small window showing one message while start-up work runs. It has no buttons: the
	/// caller shows, refreshes and disposes it. The caller does this from a thread that runs no
	/// message loop, so the message is drawn by the form itself (Refresh paints the form at once
	/// but would leave a child label unpainted).
	/// </summary>
	public class WaitMessageDialog : System.Windows.Forms.Form
	{
		protected string message = "Please wait...";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public WaitMessageDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			RectangleF area = new RectangleF(16, 8, ClientSize.Width - 32, ClientSize.Height - 16);
			using (Brush brush = new SolidBrush(ForeColor))
			{
				e.Graphics.DrawString(message, Font, brush, area, format);
			}
			format.Dispose();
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
			// 
			// WaitMessageDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 80);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WaitMessageDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Please wait";
			this.TopMost = true;

		}
		#endregion
	}
}
