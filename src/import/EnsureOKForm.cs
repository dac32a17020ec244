/*
 * Final wizard step that, when Finish is pressed, rewrites the delimited text file at fileName
 * into a dataset file, a platform file, or both, each made of header lines starting with ^, ! or #
 * followed by a tab-separated table. Earlier steps must first fill the public fields, chiefly
 * Delimiter, HasHeader, Headers, the column indexes and the hasData, hasMapping and hasDescription
 * flags. performConversion writes temporary files through dumpSeries and dumpPlatform, then
 * replaces the input file and sets the Register flags and file path fields. Problems go to the
 * status text box and stop the step from finishing.
 */
using System;
using System.Collections;
using System.IO;

namespace com.elvanex.import
{
	public class EnsureOKForm : WizardMainForm
	{
        private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// subclass must set the session variables, if any
		/// </summary>
		public char Delimiter;
		public bool IsComplex;
		public bool HasHeader=false;
		/// <summary>
		/// The input file; after a successful conversion it is replaced by one of the outputs.
		/// </summary>
		public string fileName;
		public bool ParsedCorrectly=false;
		public string[] DataSetHeaders;
		public string[] PlatformHeaders;
		public string PlatformFile;
		public string DataSetFile;
		public bool RegisterPlatform=false;
		public bool RegisterDataset=false;
		public string datasetIdName=null;
		public string platformIdName=null;
        /// <summary>
        /// Column names by column position; the dumps rename duplicate names in place.
        /// </summary>
        public string[] Headers;
		/// <summary>
		/// -1 until set; both dumps index rows and Headers with it, so it must be a valid column
		/// before conversion.
		/// </summary>
		public int idCol=-1;
		public int descCol=-1;
		/// <summary>
		/// Column positions written, in this order, after the two id columns of the dataset table.
		/// </summary>
		public int[] dataCols=null;
		/// <summary>
		/// Column positions written, in this order, after the id (and description) columns of the
		/// platform table.
		/// </summary>
		public int[] mappingCols=null;
		public bool hasMapping=false;
		public bool hasDescription=false;
		public bool hasData=false;

		private System.Windows.Forms.TextBox textBox1;
		/// <summary>
		/// Setting IsLast makes the base form's Next button read Finish, which calls
		/// performTransition.
		/// </summary>
		public EnsureOKForm()
		{
			InitializeComponent();
			IsLast=true;
			this.textBox1.AcceptsReturn =true;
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBox1);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(296, 264);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "File Status...";
            // 
            // textBox1
            // 
            this.textBox1.AcceptsReturn = true;
            this.textBox1.AcceptsTab = true;
            this.textBox1.Location = new System.Drawing.Point(16, 32);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(248, 200);
            this.textBox1.TabIndex = 5;
            this.textBox1.Text = "Press Finish to complete import.";
            // 
            // EnsureOKForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(319, 338);
            this.Controls.Add(this.groupBox1);
            this.Name = "EnsureOKForm";
            this.Text = "Import";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
		}
		#endregion
		/// <summary>
		/// We assume that data can have an ID column, which is left out
		/// of column list
		/// </summary>
		/// <returns></returns>
		protected bool dumpSeries(StreamWriter targetFile)
		{
			StreamReader re = null;
			try
			{
				re = File.OpenText(fileName);
				FileInfo f=new FileInfo(fileName);
				string dsName=(f.Name).Substring(0,f.Name.Length - f.Extension.Length);
				this.datasetIdName=dsName;
				Hashtable idcheck=new Hashtable();
				targetFile.WriteLine("^dataset = "+dsName);
				targetFile.WriteLine("!dataset_title = "+dsName);
				// The id column's header is the key for the organism lookup and also becomes the
				// description and platform name.
				string organism=com.elvanex.util.DatabasePool.getSpeciesForDatabase(Headers[idCol]);
				targetFile.WriteLine("!dataset_organism = "+organism);
				targetFile.WriteLine("!dataset_description = "+Headers[idCol]);
				targetFile.WriteLine("!dataset_platform = "+Headers[idCol]);
				targetFile.WriteLine("#ID_REF = "+dsName);
				targetFile.WriteLine("#IDENTIFIER = probe identifier");
				Hashtable usedHeaders=new Hashtable();
				// ensure that headers have unique names
				DataSetHeaders=new string[dataCols.Length];
				// Duplicate header names get a numeric suffix: three columns named A become A, A1
				// and A2, because the third finds A1 taken and the loop moves on to A2.
				for(int i=0; i< dataCols.Length; i++) 
				{
					string hn=Headers[dataCols[i]];
					if(usedHeaders.ContainsKey(hn)) 
					{
						int x=1;
						string uniqueH=hn+x;
						while(usedHeaders.ContainsKey(uniqueH)) 
						{
							uniqueH=hn+x;
							x++;
						}
						hn=uniqueH;
						// Written back into Headers so the table's column line below uses the same
						// unique name; the change stays for later readers of Headers.
						Headers[dataCols[i]]=hn;
					}
					DataSetHeaders[i]=hn;
					usedHeaders.Add(hn,null);
					targetFile.WriteLine("#"+hn+" = Value for = "+hn);
				}
				targetFile.Write("ID_REF\tIDENTIFIER");
				for(int i=0; i< dataCols.Length; i++) 
				{
					targetFile.Write("\t"+Headers[dataCols[i]]);
				}
				targetFile.Write(System.Environment.NewLine);
				bool next=true;
				int line_total=0;
				while(next)
				{
					// line_total counts every physical line, header and blank ones included, so
					// the duplicate message reports the 1-based line in the input.
					line_total ++;
					String Line = re.ReadLine();
					if(Line==null) 
					{
						next=false; // finis
						break;
					}
					if((HasHeader && line_total==1) || Line.Length==0) 
					{
						// skip the header or a blank line, ideally this should be a conditional loop, but this is
						// faster to write
						continue;
					}
					// Fields are split on Delimiter alone with no quote handling; a row shorter
					// than a needed column index throws, and the catch reports it and returns
					// false.
					string[] splits=Line.Split(Delimiter);
					string id=splits[idCol];
					// A repeated id stops the whole dump; rows already written stay in the target
					// file.
					if(idcheck.ContainsKey(id)) 
					{
						re.Close();
						addMessage("Duplicate Id entry at line "+line_total);
						return false;
					}
					idcheck.Add(id,null);
					targetFile.Write(id+"\t"+id); // first colum is ID_REF, second is IDENTIFIER
					for(int i=0; i< dataCols.Length; i++) 
					{
						targetFile.Write("\t"+splits[dataCols[i]]);
					}
					targetFile.Write(System.Environment.NewLine);
				}
				targetFile.Flush();
				re.Close();
				return true;
				
			}
			catch(Exception ee)
			{
				if(re!=null) re.Close();
				addMessage("Unable to read data as "+ee);
				return false;
			}
		}
		/// <summary>
		/// Same reading loop as dumpSeries, but the table is the id, an optional description column
		/// when hasDescription is set, then the mappingCols columns; platformIdName becomes the id
		/// column's header.
		/// </summary>
		protected bool dumpPlatform(StreamWriter targetFile)
		{
			StreamReader re = null;
			try
			{
				re = File.OpenText(fileName);
				Hashtable idcheck=new Hashtable();
				this.platformIdName=Headers[idCol];
				targetFile.WriteLine("^platform = "+Headers[idCol]);
				targetFile.WriteLine("!Platform_title = "+Headers[idCol]);
				string organism=com.elvanex.util.DatabasePool.getSpeciesForDatabase(Headers[idCol]);
				targetFile.WriteLine("!Platform_organism = "+organism);
				targetFile.WriteLine("#ID = "+Headers[idCol]);
				if(hasDescription) 
				{
					targetFile.WriteLine("#DESCR = "+Headers[descCol]);

				}
				Hashtable usedHeaders=new Hashtable();
				// ensure that headers have unique names
				PlatformHeaders=new string[mappingCols.Length];
				for(int i=0; i< mappingCols.Length; i++) 
				{
					string hn=Headers[mappingCols[i]];
					if(usedHeaders.ContainsKey(hn)) 
					{
						int x=1;
						string uniqueH=hn+x;
						while(usedHeaders.ContainsKey(uniqueH)) 
						{
							uniqueH=hn+x;
							x++;
						}
						hn=uniqueH;
						Headers[mappingCols[i]]=hn;
					}
					PlatformHeaders[i]=hn;
					usedHeaders.Add(hn,null);
					targetFile.WriteLine("#"+hn+" = "+hn); // no description
				}
				targetFile.Write("ID");
				if(hasDescription) 
				{
					targetFile.Write("\tDESC");
				}
				for(int i=0; i< mappingCols.Length; i++) 
				{
					targetFile.Write("\t"+Headers[mappingCols[i]]);
				}
				targetFile.Write(System.Environment.NewLine);
				bool next=true;
				int line_total=0;
				while(next)
				{
					line_total ++;
					String Line = re.ReadLine();
					if(Line==null) 
					{
						next=false; // finis
						break;
					}
					if((HasHeader && line_total==1) || Line.Length==0) 
					{
						// skip the header or a blank line, ideally this should be a conditional loop, but this is
						// faster to write
						continue;
					}
					string[] splits=Line.Split(Delimiter);
					string id=splits[idCol];
					if(idcheck.ContainsKey(id)) 
					{
						re.Close();
						addMessage("Duplicate Id entry at line "+line_total);
						return false;
					}
					idcheck.Add(id,null);
					targetFile.Write(id+"");
					if(hasDescription) 
					{
						targetFile.Write("\t"+splits[descCol]);
					}
					for(int i=0; i< mappingCols.Length; i++) 
					{
						targetFile.Write("\t"+splits[mappingCols[i]]);
					}
					targetFile.Write(System.Environment.NewLine);
				}
				targetFile.Flush();
				re.Close();
				return true;
				
			}
			catch(Exception ee)
			{
				if(re!=null) re.Close();
				addMessage("Unable to read mapping as "+ee);
				return false;
			}
		}
		protected void addMessage(string message)
		{
			textBox1.AppendText(message+System.Environment.NewLine);
		}
		/// <summary>
		/// Runs each chosen dump before checking either result, so each reports its own error; any
		/// failure returns false with the input file untouched. With none of hasData, hasMapping or
		/// hasDescription set it writes nothing and still reports success.
		/// </summary>
		protected bool performConversion()
		{
			try
			{
				string target1=com.elvanex.geo.GEODEFAULTS.GetTempFile("dataset");
				string target2=com.elvanex.geo.GEODEFAULTS.GetTempFile("platform");
				bool platformTransform=false;
				bool dataTransform=false;
				if(this.hasMapping||hasDescription) 
				{
					platformTransform=true;
				}
				if(hasData)
				{
					dataTransform=true;
				}
				bool ok=true;
				if(dataTransform) 
				{
					// The writer is closed even when the dump fails, so the temporary file keeps
					// whatever was written.
					StreamWriter sw=File.CreateText(target1);
					if(!dumpSeries(sw)) 
					{
						// err reported by the dump series method
						ok=false;
					}
					sw.Flush();
					sw.Close();
					addMessage("Created data file");
				}
				if(platformTransform)
				{
					StreamWriter sw=File.CreateText(target2);
					if(!dumpPlatform(sw))
					{
						// err reported by the dump platform method
						ok=false;
					}					
					sw.Flush();
					sw.Close();
					addMessage("Created annotation/platform file");
				}
				if(!ok)
				{
					addMessage("Unable to import file");
					return false;
				}
				// lets clean up the mess....
				if(dataTransform) 
				{
					// The input is deleted first because File.Move throws when the destination
					// already exists. With both outputs, the dataset takes the input's name and
					// the platform stays at its temporary path.
					File.Delete(this.fileName);
					File.Move(target1,fileName);
					this.DataSetFile = fileName;
					RegisterDataset=true;
					if(platformTransform) 
					{
						this.PlatformFile=target2;
						RegisterPlatform=true;
					}
				}
				else if(platformTransform) 
				{
					File.Delete(this.fileName);
					File.Move(target2,fileName);
					RegisterPlatform=true;
					PlatformFile=fileName;
				}
				addMessage("Import successful");
				return true;
			}
			catch(Exception ee) 
			{
				addMessage("Unable to import file as "+ee);
				return false;
			}
		}
		/// <summary>
		/// Called by the base form when Finish is pressed; returning false leaves this step open so
		/// the user can go back.
		/// </summary>
		override protected bool performTransition()
		{
			if(!performConversion())
			{
				textBox1.AppendText("Unable to use the values as specified - you should go back and change them\r\n");
				return false;
			}
			textBox1.AppendText("\r\nCompleted\r\n");
			return true;
		}
	}
}
