/*
 * Modal dialog that hosts a SeriesSelectionPanel. The caller hands it a parsed file through
 * setParsed, shows it, and on OK reads back the series id and, for each sample, the checked
 * columns. Enter and Escape map to OK and Cancel, and the close box is hidden.
 */
using System.Collections;
using com.elvanex.geo;

namespace com.elvanex.dialogs
{
	/// <summary>
	/// Lets the user check, for each sample of a parsed series, the data columns to load.
	/// </summary>
	public class SeriesSelectionDialog : System.Windows.Forms.Form
	{
		private com.elvanex.geo.SeriesSelectionPanel seriesSelectionPanel1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public SeriesSelectionDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Null until setParsed has run, because the panel's Id is set only by initData.
		/// </summary>
		public string getId()
		{
			return seriesSelectionPanel1.Id;
		}
		/// <summary>
		/// Reads the panel's current check boxes, so call it after the dialog closes with OK.
		/// </summary>
		public Hashtable getHeaders()
		{
			return seriesSelectionPanel1.getHeaders();
		}
		public void setParsed(GEOParser geoParser)
		{
			seriesSelectionPanel1.initData(geoParser);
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
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.seriesSelectionPanel1 = new com.elvanex.geo.SeriesSelectionPanel();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // seriesSelectionPanel1
            // 
            this.seriesSelectionPanel1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right);
            this.seriesSelectionPanel1.AutoScroll = true;
            this.seriesSelectionPanel1.Location = new System.Drawing.Point(8, 8);
            this.seriesSelectionPanel1.Name = "seriesSelectionPanel1";
            this.seriesSelectionPanel1.Size = new System.Drawing.Size(392, 336);
            this.seriesSelectionPanel1.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(288, 352);
            this.button1.Name = "button1";
            this.button1.TabIndex = 1;
            this.button1.Text = "Cancel";
            // 
            // button2
            // 
            this.button2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button2.Location = new System.Drawing.Point(184, 352);
            this.button2.Name = "button2";
            this.button2.TabIndex = 2;
            this.button2.Text = "OK";
            // 
            // SeriesSelectionDialog
            // 
            this.AcceptButton = this.button2;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(408, 390);
            this.ControlBox = false;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.seriesSelectionPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SeriesSelectionDialog";
            this.Text = "Series Selection";
            this.ResumeLayout(false);
        }
		#endregion
	}
}
