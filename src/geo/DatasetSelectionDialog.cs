/*
 * Modal dialog that wraps a DataSetSelectionPanel with OK and Cancel buttons. A caller passes a
 * parsed GEO result to setParsed, shows the form, and then reads the dataset id and the checked
 * header names back through getId and getHeaders. Enter maps to OK and Escape to Cancel through
 * AcceptButton and CancelButton.
 */
namespace com.elvanex.geo
{
	using System.ComponentModel;
	using System.Windows.Forms;

	public class DatasetSelectionDialog : System.Windows.Forms.Form
	{
        #region Windows UI
		private DataSetSelectionPanel dataSetSelectionPanel1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;

        #endregion


		private System.ComponentModel.Container components = null;
		
		public DatasetSelectionDialog()
		{
            InitializeComponent();

		}
		
		public void setParsed(GEOParser geoParser)
		{
			dataSetSelectionPanel1.initData(geoParser);
		}
		
		public string getId()
		{
			return dataSetSelectionPanel1.Id;
		}
		
		public string [] getHeaders()
		{
			return dataSetSelectionPanel1.getHeaders();
		}
		
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


		private void InitializeComponent()
		{
            this.dataSetSelectionPanel1 = new com.elvanex.geo.DataSetSelectionPanel();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // dataSetSelectionPanel1
            // 
            this.dataSetSelectionPanel1.Location = new System.Drawing.Point(8, 8);
            this.dataSetSelectionPanel1.Name = "dataSetSelectionPanel1";
            this.dataSetSelectionPanel1.Size = new System.Drawing.Size(440, 336);
            this.dataSetSelectionPanel1.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(352, 352);
            this.button1.Name = "button1";
            this.button1.TabIndex = 1;
            this.button1.Text = "Cancel";
            // 
            // button2
            // 
            this.button2.DialogResult = DialogResult.OK;
            this.button2.Location = new System.Drawing.Point(256, 352);
            this.button2.Name = "button2";
            this.button2.TabIndex = 2;
            this.button2.Text = "OK";
            // 
            // DatasetSelectionDialog
            // 
            this.AcceptButton = this.button2;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(448, 390);
            this.ControlBox = false;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.dataSetSelectionPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DatasetSelectionDialog";
            this.Text = "DatasetSelectionDialog";
            this.ResumeLayout(false);

		}



	}
}
