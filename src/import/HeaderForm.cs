/*
 * Second step of the import wizard. The Headers setter lays out one row per column: a button
 * showing the column name, an equals label and a drop-down of roles. alterHeader lets the user
 * rename a column, and performTransition validates the chosen roles and copies the column indices
 * and file settings into the EnsureOKForm that follows. The role names live in possibleHeaders,
 * and the static ints index into it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace com.elvanex.import
{
	public class HeaderForm : WizardMainForm
	{
		/// <summary>
		/// Indices into possibleHeaders; ID, DATA, IGNORE, DESCRIPTION and MAPPPING name its five
		/// entries.
		/// </summary>
		public static int ID = 0;
		public static int ID2 = -1;
		public static int DATA = 1;
		public static int IGNORE = 2;
		public static int DESCRIPTION = 3;
		public static int MAPPPING = 4;
		public static int MAPPINGSCORE = -1;
		public static String [] possibleHeaders = new String [] {"Id","Data","Ignore","Description","Mapping"};

		protected String [] headers;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Panel headerPanel;
		public String FileName;

		protected String [] mappings;
		protected ComboBox [] cbs;
		protected Label [] equalLabel;
		public bool HasHeader = false;
		public char Delimiter = '\t';
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		protected EnsureOKForm eform = null;

		public HeaderForm()
		{
			InitializeComponent();

			eform = new EnsureOKForm();
			this.NextForm = eform;
		}

		/// <summary>
		/// Reads each drop-down back into mappings, then rejects the choice with a message box when
		/// there is no Id column, no Data, Mapping or Description column, more than one Id, or more
		/// than one Description. The checks run in that order, and only the first failure is
		/// reported. This relies on the Headers setter having built mappings and cbs.
		/// </summary>
		protected override bool performTransition() {
			bool hasMapping = false;
			bool hasId = false;
			bool hasData = false;
			bool hasDescription = false;
			int idCount = 0;
			int descCount = 0;
			ArrayList mappingCols = new ArrayList();
			int descCol = -1;
			// Starts at 0 but is always overwritten, since the method returns early unless some
			// column was marked Id.
			int idCol = 0;
			ArrayList dataCols = new ArrayList();

			for (int i = 0; i < this.mappings.Length; i++) {
				this.mappings[i] = this.cbs[i].Text;
				if (MAPPPING != -1 && mappings[i].Equals(possibleHeaders[MAPPPING])) {
					hasMapping = true;
					mappingCols.Add(i);
				}

				if (mappings[i].Equals(possibleHeaders[ID])) {
					hasId = true;
					idCol = i;
					idCount++;
				}

				if (mappings[i].Equals(possibleHeaders[DATA])) {
					hasData = true;
					dataCols.Add(i);
				}

				if (mappings[i].Equals(possibleHeaders[DESCRIPTION])) {
					hasDescription = true;
					descCol = i;
					descCount++;
				}
			}

			if (!hasId) {
				MessageBox.Show("You need to specify an id column");
				return false;
			}

			if (!hasData && !hasMapping && !hasDescription) {
				MessageBox.Show("You need to specify a mapping, description or data column");
				return false;
			}

			if (idCount > 1) {
				MessageBox.Show("You can only specify one id column");
				return false;
			}

			if (descCount > 1) {
				MessageBox.Show("You can only specify one descriptionCount column");
				return false;
			}

			eform.idCol = idCol;
			eform.descCol = descCol;
			eform.mappingCols = new int [mappingCols.Count];
			// Array.Copy unboxes the ArrayList's boxed ints into the int array.
			Array.Copy(mappingCols.ToArray(),eform.mappingCols, eform.mappingCols.Length);
			eform.dataCols = new int[dataCols.Count];
			Array.Copy(dataCols.ToArray(),eform.dataCols,eform.dataCols.Length);

			eform.fileName = this.FileName;
			eform.Delimiter = this.Delimiter;
			eform.hasData = hasData;
			eform.hasDescription = hasDescription;
			eform.hasMapping = hasMapping;
			eform.Headers = this.headers;
			eform.HasHeader = this.HasHeader;
			return true;
		}

		public void alterHeader(object sender, EventArgs args) {
			if (sender is Button) {
				Button button = (Button) sender;

				// Tag holds the row index assigned when the Headers setter built this button.
				int idx = (int) button.Tag;
				com.elvanex.dialogs.TextBoxDialog dialog = new com.elvanex.dialogs.TextBoxDialog();
				dialog.TitleText = "New Header";
				dialog.LabelText = button.Text;
				if (dialog.ShowDialog() == DialogResult.OK) {
				
					String text = dialog.LabelText;
					if (text != null && text.Length > 0) {
						button.Text = text;
						headers[idx] = text;
						Graphics g = this.CreateGraphics();
						// Only this row is resized to fit its new text plus 14 pixels; the other
						// rows keep the shared maximum width. The label and drop-down are shifted
						// to stay 15 and 30 pixels past the button.
						int width =(int) g.MeasureString(headers[idx], this.Font).Width + 14;
						g.Dispose();
						button.Size = new Size(width, button.Height);
						button.Invalidate();

						this.equalLabel[idx].Location = new Point(width +15, this.equalLabel[idx].Location.Y);
						this.cbs[idx].Location = new Point(width + 30 + this.equalLabel[idx].Width, this.cbs[idx].Location.Y);
						Invalidate();
						this.Refresh();
					}
				}
			}
		}


		public String [] Headers {
			set {
				this.headers = value;
				if (this.headers == null) {
					return;
				}
				// Old row controls are disposed before clearing, since Clear alone only detaches
				// them.
				for (int i = this.headerPanel.Controls.Count - 1; i >= 0; i--) {
					this.headerPanel.Controls[i].Dispose();
				}
				this.headerPanel.Controls.Clear();
				Graphics g = this.headerPanel.CreateGraphics();

				int curY = 10;
				// Chosen roles survive only when the column count is unchanged; otherwise every
				// column resets to Ignore.
				if (mappings == null || mappings.Length != headers.Length) {
					mappings = new String[headers.Length];
					for (var i = 0; i < this.mappings.Length; i++) {
						mappings[i] = possibleHeaders [IGNORE];
					}
				}
				

				//get the width - for the alteration
				int maxWidth = 0;
				// All buttons share the widest header's width so the labels and drop-downs line
				// up. For example, headers measuring 40, 62 and 55 pixels give maxWidth 76, which
				// puts the equals label at x 91 and the drop-down at 106 plus the label width.
				for (int i = 0; i < this.headers.Length; i++) {					
					int width2 = (int) g.MeasureString(headers[i], this.Font).Width + 14;
					if (maxWidth< width2) {
						maxWidth = width2;
					}
				}
				this.cbs = new ComboBox[this.headers.Length];
				equalLabel = new Label[this.headers.Length];
				int height = 25;
				for (int i = 0; i < this.headers.Length; i++) {
					Button button = new Button();
					button.Text = headers[i];
					button.Tag = i;
					button.Location = new Point(10,curY);
					int width = maxWidth;
					button.Size = new Size(width, 20);
					button.RightToLeft = RightToLeft.Yes;
					button.Click += new EventHandler(alterHeader);

					this.equalLabel[i] = new Label();
					this.equalLabel[i].Text = "=";
					this.equalLabel[i].Location = new Point(width +15, curY);
					this.equalLabel[i].Width = (int)g.MeasureString("=", this.Font).Width + 4; 

					this.cbs[i] = new ComboBox();
					this.cbs[i].Items.AddRange(possibleHeaders);
					this.cbs[i].Location = new Point(width + 30 + this.equalLabel[i].Width, curY);
					this.cbs[i].DropDownStyle = ComboBoxStyle.DropDownList;
					// Rows are 25 pixels apart starting at y 10, so the third row sits at y 60.
					curY += height;							
					this.headerPanel.Controls.Add(button);
					this.headerPanel.Controls.Add(equalLabel [i]);
					this.headerPanel.Controls.Add(cbs [i]);
					// Restores the role previously chosen for this column.
					this.cbs[i].Text = mappings[i];
				}
				g.Dispose();
			}
			get {
				return this.headers;
			}
		}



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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.headerPanel = new System.Windows.Forms.Panel();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.headerPanel});
			this.groupBox1.Location = new System.Drawing.Point(8, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(296, 264);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Assign Headers";
			// 
			// headerPanel
			// 
			this.headerPanel.AutoScroll = true;
			this.headerPanel.Location = new System.Drawing.Point(8, 24);
			this.headerPanel.Name = "headerPanel";
			this.headerPanel.Size = new System.Drawing.Size(280, 232);
			this.headerPanel.TabIndex = 0;
			// 
			// HeaderForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(319, 338);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox1});
			this.Name = "HeaderForm";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
