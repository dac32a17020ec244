/*
 * A wizard page that previews a delimited text file and passes its settings on to the next page, a
 * HeaderForm. Setting FileName reads the first line as column names, or generates F1, F2, ... when
 * ContainsHeader is false, then fills the list view with up to 21 rows. On a read error it offers
 * once to rewrite the file through changeFile and loads it again. performTransition copies the
 * file name, column names, header flag and delimiter into the HeaderForm. tabSeperated and
 * containsHeader steer both the preview and the rewrite, so they should be set before FileName.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;


	namespace com.elvanex.import {
	public class SeperatorForm : WizardMainForm
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox hasHeaderBox;
		private System.Windows.Forms.RadioButton tsvCheck;
		private System.Windows.Forms.RadioButton csvCheck;

		/// <summary>
		/// Preview column names, read from the first line or generated; they go to HeaderForm and
		/// are restored into the list view on a back transition.
		/// </summary>
		protected string[] colNames;
		protected string fileName;
		protected HeaderForm headerForm;
		private System.Windows.Forms.ListView listView1;
		private System.ComponentModel.IContainer components = null;
			
		/// <summary>
		/// Public fields next to the properties: writing a field directly leaves the radio buttons
		/// and checkbox unchanged.
		/// </summary>
		public bool tabSeperated = true;
		public bool containsHeader = true;
		protected bool checkFile = true;


		public SeperatorForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The next page is created once and reused; performTransition refills it on each move
			// forward.
			headerForm = new HeaderForm();
			NextForm = headerForm;
		}

		/// <summary>
		/// Delimiter is a tab when tabSeperated is true and a comma otherwise; the method always
		/// returns true.
		/// </summary>
		protected override bool performTransition(){
			headerForm.FileName = FileName;
			headerForm.Headers = this.colNames;
			headerForm.HasHeader = this.containsHeader;
			if( tabSeperated ){
				headerForm.Delimiter = '\t';
			} else {
				headerForm.Delimiter = ',';
			}
			return true;
		}

		public bool TabSeperated{
			get{
				return tabSeperated;
			}
			set {
				tabSeperated = value;
				tsvCheck.Checked = tabSeperated;
				csvCheck.Checked = !tabSeperated;
			}
		}

		public bool ContainsHeader{
			get{
				return containsHeader;
			}
			set{
				containsHeader = value;
				hasHeaderBox.Checked = containsHeader;
			}
		}


		/// <summary>
		/// Splits one line on the current separator as EnsureOKForm does (String.Split), trimming
		/// each field: "\tS1\tS2" gives "", "S1", "S2". ReadLine returning null at the end of the
		/// file makes this throw.
		/// </summary>
		protected string[] getLine( StreamReader sr ){
			String line = sr.ReadLine();
			string seperator = ",";
			if( tabSeperated ){
				seperator = "\t";
			}
			// The first pass counts fields as separators plus one: "a,b,c" finds two commas and
			// gives 3, and a line with no separator gives 1.
			int last = -1, nCount = 0;
			do {
				int next = line.IndexOf( seperator, last + 1 );
				last = next;
				nCount ++;
			} while( last != -1 );
			String[] columns = new String[nCount];
			nCount = 0;
			last = -1;
			// The second pass cuts the text between consecutive separators; the last field runs to
			// the end of the line.
			do {
				int next = line.IndexOf( seperator, last + 1);
				if( next != -1 ){
					columns[nCount] = line.Substring( last + 1, next - last - 1 ).Trim();
				} else {
					columns[nCount] = line.Substring( last + 1 ).Trim();
				}
				last = next;
				nCount ++;
			} while( last != -1 );
			return columns;
		}

		/// <summary>
		/// Placeholder names: len 3 gives F1, F2, F3, and 0 gives an empty array.
		/// </summary>
		public string[] generateHeaders( int len ){
			String[] results = new String[len];
			for( int i = 0; i < results.Length; i++ ){
				results[i] = "F" + (i+1);
			}
			return results;
		}

		/// <summary>
		/// Keeps letters and digits only. A leading digit gets an "a" in front and any other
		/// leading character is dropped, e.g. "1 st-val" becomes "a1stval" and "#id" becomes "id".
		/// </summary>
		protected string rewriteHeader( string oldHeader ){
			StringBuilder buffer = new StringBuilder();
			for( int i = 0; i < oldHeader.Length; i++ ){
				if( i == 0 ){
					if( char.IsLetter( oldHeader[i] )){
						buffer.Append( oldHeader[i] );
					} else if( char.IsDigit( oldHeader[i] )){
						buffer.Append( "a" ); // unless name begins with a letter wont work
						buffer.Append( oldHeader[i] );
					}
				} else if( char.IsLetterOrDigit( oldHeader[i] )){
					buffer.Append( oldHeader[i] );
				}
			}
			return buffer.ToString();
		}

		/// <summary>
		/// Rewrites the file in place. Leading lines starting with !, ^ or # and blank lines are
		/// skipped, header fields are cleaned with rewriteHeader, and the remaining lines are
		/// copied through WriteLine with the writer's line ending. The output goes to a randomly
		/// named file in the working directory, which replaces the original only after the copy
		/// ends.
		/// </summary>
		protected bool changeFile( string fileName ){
			StreamReader SR = null;
			StreamWriter SW = null;
			string target = null;
			try{
				SR = File.OpenText( fileName );
				Random random = new Random();
				char delimiter = ',';
				if( tabSeperated ) delimiter = '\t';
				target = "target"+random.Next() + ".txt";
				SW = File.CreateText( target );
				bool more = true;
				if( ContainsHeader ){
					// processing header rows
					string line = SR.ReadLine();
					// If the file runs out before a header line, ReadLine returns null and
					// StartsWith throws, which lands in the catch.
					while( line.StartsWith( "!" ) || line.StartsWith( "^" ) || line.StartsWith( "#" ) || line.Length == 0 )
						line = SR.ReadLine();
					// we have header
					bool start = true;
					foreach( string sub in line.Split( delimiter )){
						if( start ){
							start = false;
						} else {
							SW.Write( delimiter );
						}
						SW.Write( rewriteHeader( sub ));
					}
					SW.Write( "\n" );
				}
				while( more ){					
					string line = SR.ReadLine();
					if( line == null )
						more = false;
					else
						SW.WriteLine( line );
				}
				SR.Close();
				SW.Flush();
				SW.Close();
				// The original is deleted first because File.Move throws when the destination
				// exists.
				File.Delete( fileName );
				File.Move( target, fileName );
				return true;
			} catch( Exception ae ){
				if( SR != null )
					SR.Close();
				if( SW != null )
					SW.Close();
				// the temp file goes unless the original is already gone
				if( target != null && File.Exists( fileName ) )
					File.Delete( target );
				System.Windows.Forms.MessageBox.Show( "Failed to update file as: " + ae, "File update error" );
				return false;
			}
		}

		/// <summary>
		/// Puts the column texts back from colNames when the wizard returns to this page; an index
		/// error is swallowed, so columns set before it keep their new text.
		/// </summary>
		protected override bool performBackTransition(){
			try {
				for( int i = 0; i < listView1.Columns.Count; i++ ){
					listView1.Columns[i].Text = colNames[i];
				}
			} catch( Exception ){            
			}
			return true;
		}

		public string FileName{
			get {
				return fileName;
			}
			// Loading a new file repopulates the preview with the header row plus up to 21 data
			// rows. A file without a data row throws from getLine; the inner catch logs it and
			// hands it on to the outer one, which tells the user.
			set {
				try {
					fileName = value;
					if( fileName == null )
						return;
					try{ 
						if( File.Exists( fileName ) ){
							FileInfo fi = new FileInfo( fileName );
							StreamReader SR = File.OpenText( fi.FullName );
							colNames = getLine( SR );
							String[] load;
							if( !ContainsHeader ){
								load = colNames;
								colNames = generateHeaders( colNames.Length );
							} else {
								load = getLine( SR );
							}
							// Clear removes both columns and rows, so nothing from an earlier
							// preview remains.
							listView1.Clear();
							for( int i = 0; i < colNames.Length; i++ ){
								listView1.Columns.Add( colNames[i], 100, HorizontalAlignment.Left );
							}
							// The first data row, or the first line itself when there is no
							// header, is shaded AliceBlue; the rows after it alternate, starting
							// with LightGray.
							System.Windows.Forms.ListViewItem lvi = listView1.Items.Add( load[0] );
							lvi.BackColor = Color.AliceBlue;
							for( int i = 1; i < load.Length; i++ ){
								lvi.SubItems.Add( load[i] );
							}
							bool light = false;
							// Adds at most 20 more rows and stops early when Peek reports the end
							// of the file.
							for( int i = 0; i < 20 && SR.Peek() != -1; i ++ ){
								load = getLine( SR );
								lvi = listView1.Items.Add( load[0] );
								if( light ){
									lvi.BackColor = Color.AliceBlue;
									light = false;
								} else {
									lvi.BackColor = Color.LightGray;
									light = true;
								}
								for( int j = 1; j < load.Length; j++ ){
									lvi.SubItems.Add( load[j] );
								}
							}
							SR.Close();
						}
					} catch( Exception ae){
						Console.WriteLine( ae.StackTrace );
						throw;
					}

				} catch( Exception ){
					if(! checkFile )
						MessageBox.Show( "Unable to read or convert this file" );
					// checkFile allows a single conversion attempt, after which the setter calls itself again on
					// the converted file.
					if( checkFile && MessageBox.Show( "File read error, possible a unix text file. Do you wish to try and convert?", 
						"Convert file?", MessageBoxButtons.OKCancel, MessageBoxIcon.Information ) == DialogResult.OK ){
						checkFile = false;
						// When the rewrite fails, changeFile has already shown the error and the
						// setter is not called again.
						if( changeFile( fileName ) ){
							FileName = fileName;
						}
					}
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) 
					components.Dispose();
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
			this.hasHeaderBox = new System.Windows.Forms.CheckBox();
			this.tsvCheck = new System.Windows.Forms.RadioButton();
			this.csvCheck = new System.Windows.Forms.RadioButton();
			this.listView1 = new System.Windows.Forms.ListView();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.hasHeaderBox,
																					this.tsvCheck,
																					this.csvCheck});
			this.groupBox1.Location = new System.Drawing.Point(8, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(304, 96);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Format of file";
			// 
			// hasHeaderBox
			// 
			this.hasHeaderBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.hasHeaderBox.Checked = true;
			this.hasHeaderBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.hasHeaderBox.Enabled = false;
			this.hasHeaderBox.Location = new System.Drawing.Point(176, 24);
			this.hasHeaderBox.Name = "hasHeaderBox";
			this.hasHeaderBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.hasHeaderBox.Size = new System.Drawing.Size(112, 24);
			this.hasHeaderBox.TabIndex = 3;
			this.hasHeaderBox.Text = "Includes Header";
			// 
			// tsvCheck
			// 
			this.tsvCheck.Checked = true;
			this.tsvCheck.Enabled = false;
			this.tsvCheck.Location = new System.Drawing.Point(16, 64);
			this.tsvCheck.Name = "tsvCheck";
			this.tsvCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.tsvCheck.Size = new System.Drawing.Size(120, 24);
			this.tsvCheck.TabIndex = 2;
			this.tsvCheck.TabStop = true;
			this.tsvCheck.Text = "Tab Seperated";
			this.tsvCheck.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// csvCheck
			// 
			this.csvCheck.Enabled = false;
			this.csvCheck.Location = new System.Drawing.Point(16, 24);
			this.csvCheck.Name = "csvCheck";
			this.csvCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.csvCheck.Size = new System.Drawing.Size(120, 24);
			this.csvCheck.TabIndex = 1;
			this.csvCheck.Text = "Comma Seperated";
			this.csvCheck.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// listView1
			// 
			this.listView1.GridLines = true;
			this.listView1.Location = new System.Drawing.Point(8, 120);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(296, 152);
			this.listView1.TabIndex = 6;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// SeperatorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(319, 338);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.listView1,
																		  this.groupBox1});
			this.Name = "SeperatorForm";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
	}
