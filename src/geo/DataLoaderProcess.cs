/*
 * Runs a background load of a downloaded SOFT file into SQL Server. It reads the item's "type"
 * meta entry, picks the sample, dataset or platform loader, and builds tab-separated dump files
 * for the SQL Server bcp utility, each with a matching format file. Platform loads clean accession
 * columns with per-database rules, write relationship and tag description rows, and rebuild the
 * complexpath and relationshippath navigation rows. Dataset loads reserve library ids from the
 * idcounter table, write library, group and result files, delete the dataset's older rows, and
 * then bulk copy the new ones. The libId field is filled by the library dumpers and read by the
 * group and result dumpers, so libraries must be dumped first. Progress goes through addMessage
 * and ChangeState, and the loaders return early once the state is Aborted.
 */
using System;
using System.Diagnostics;
using System.Data.SqlClient;
using System.IO;
using System.Collections;
using System.Text;
using com.elvanex.process;
using com.elvanex.util;
namespace com.elvanex.geo
{

	/// <summary>
	/// Background process that loads a downloaded SOFT file (a series' samples, a dataset or a
	/// platform's annotations) into the database through bcp.
	/// </summary>
	public partial class DataLoaderProcess:ProcessState
	{
		/// <summary>
		/// Download item id; used to look up meta entries and as the prefix of the dataset temp
		/// file names.
		/// </summary>
		protected string id;
		/// <summary>
		/// Path of the SOFT file. It is deleted after a platform or dataset load gets through its
		/// bcp steps.
		/// </summary>
		protected string fileName;
		/// <summary>
		/// Tag ids already stored under the fixed db name, refilled by each DumpTags call.
		/// </summary>
		private Hashtable tagsInDb;
		/// <summary>
		/// Library ids as strings. Position i belongs to the i-th selected column and holds the
		/// number reserved for it in the idcounter block.
		/// </summary>
		private string[] libId;

		/// <summary>
		/// Only sets up the process. The thread created by init is not started here.
		/// </summary>
		public DataLoaderProcess(string itemId,string file)
		{
			init(itemId,file);
		}

		/// <summary>
		/// Binds the worker thread to doLoad and stores the item id and file path that doLoad and
		/// the loaders read later. It can be called again to point the same object at another item.
		/// </summary>
		public void init(string itemId,string file) {
			Id = "DATALOADERPROCESS";
			DisplayName = "Load Soft File";
			AssociatedThread = new System.Threading.Thread(new System.Threading.ThreadStart(doLoad));
			AssociatedThread.Name = "DataLoadSoftThread";
			id = itemId;
			fileName = file;
		}

		/// <summary>
		/// Dispatches on the first "type" meta entry. The checks are prefix matches, so values such
		/// as "samples" or "dataset_full" still pick a loader. A missing entry or an unknown prefix
		/// sets the state to Failed without reading the file.
		/// </summary>
		public void doLoad()
		{
			// lookup type

			DictionaryEntry[] de = DownLoadItem.getMetaInformation(id, "type");
			string type = null;
			if (de != null && de.Length>0) {
				type = de[0].Value.ToString();
			}
			// type stays null when the item has no "type" meta entry.
			if (type == null) {ChangeState(States.Failed);return;}
			if (type.StartsWith("sample")) {loadSample();return;}
			if (type.StartsWith("dataset")) {loadDataset();return;}
			if (type.StartsWith("platform")) {loadPlatform();return;}
			ChangeState(States.Failed);
		}
		/// <summary>
		/// Loads the annotation tables of every platform in the file, then deletes the file and
		/// sets the state to Stopped. An exception while parsing or loading sets the state to
		/// Failed, except for a thread abort raised after the state was set to Aborted.
		/// </summary>
		public void loadPlatform()
		{

			try {
				GEOParser parser = new GEOParser(fileName,true,false,false);
				addMessage("file (re)parsed");
				// An abort requested during parsing returns here without a state change, so
				// Aborted remains the final state and the file is kept.
				if (currentState == States.Aborted) {
					return;
				}
				bool ret = true;
				if (parser.Platforms!=null) {
					// Every platform in the file is loaded under the same download item id, so all
					// of them share one set of "header" meta entries.
					for (int i=0;i<parser.Platforms.Length;i++) {
						if (!loadPlatform(parser.Platforms[i],id)) {ret = true;}
					}
				}
				if (currentState == States.Aborted) {
					return;
				}
				// delete file
				if (ret) {
					// A failed delete is only logged. The load still counts as finished and the
					// state moves to Stopped.
					try {System.IO.File.Delete(fileName);} catch (Exception e) {addMessage("Unable to delete GEO file "+fileName);}		
				}

				ChangeState(States.Stopped);
			} catch (Exception e) {
				// A ThreadAbortException raised while the state is already Aborted is the expected
				// way to stop, so it is not reported as an error.
				if (e is System.Threading.ThreadAbortException && currentState == States.Aborted) {return;}
				addMessage("Internal error "+e);
				ChangeState(States.Failed);
			}
		}

		/// <summary>
		/// Splits InterPro cells so each row keeps one id. Each "IPR" followed by digits yields the
		/// digits. Unique numbers of two or more digits are kept per row. The first number replaces
		/// the cell. Every further number becomes an appended row holding only the column-0 value
		/// and that number, with every other column null. Example: row 5 holding "IPR000001 x
		/// IPR000002 y IPR000001" becomes "000001", and one new row (Data[5,0], "000002") is
		/// appended. Cells with no match keep their text.
		/// </summary>
		public void parseAffyInterpro(GEOPlatform platform,int colNo) {
			string keyword="IPR";
		
			Hashtable validrows = new Hashtable();
			for (int i=0;i<platform.Data.GetLength(0);i++) {
				if (platform.Data[i,colNo]!=null && platform.Data[i,colNo].Length>0) {
					int keylocation=-1;
					Hashtable found = new Hashtable();
	
					while(true) {
						// Starting at -1 and stepping one place before each search makes the first
						// search begin at index 0 and each later one begin just after the previous
						// hit.
						keylocation++;
						keylocation = platform.Data[i,colNo].IndexOf(keyword,keylocation);
						if (keylocation == -1) {break;}
						StringBuilder sb = new StringBuilder();
						int keylen=keylocation+keyword.Length;	
						for (int j=keylen;j<platform.Data[i,colNo].Length;j++) {
							if (!Char.IsDigit(platform.Data[i,colNo][j])) {
								break;
							}
							else {
								sb.Append(platform.Data[i,colNo][j]);
							}
						}
						string number = sb.ToString();
						// A single digit after the keyword is ignored, and so is a bare keyword
						// with no digits.
						if (number.Length>1) {
							if (!found.ContainsKey(number)) {
								if (!validrows.ContainsKey(i)) {validrows.Add(i,new ArrayList());}
								((ArrayList)validrows[i]).Add(number);
								found.Add(number,null);
							}
						}
					}
				}
			}

			// create new rows to copy it in
			ArrayList toAdd = new ArrayList();
			// Hashtable key order is unspecified, so the appended rows do not follow the source
			// row order.
			foreach (int i in validrows.Keys) {
				ArrayList ids = (ArrayList)validrows[i];
				platform.Data[i,colNo] = (string)ids[0];
				for (int k=1;k<ids.Count;k++) {
					string[] row = new string[2];
					row[0] = platform.Data[i,0];
					row[1] = (string)ids[k];
					toAdd.Add(row);
				}
			}
			// The grown array keeps every original row in place. The extra rows are filled only in
			// column 0 and in colNo.
			string[,] newData = new string[platform.Data.GetLength(0)+toAdd.Count,platform.Data.GetLength(1)];
			for (int i=0;i<platform.Data.GetLength(0);i++) {
				for (int j=0;j<platform.Data.GetLength(1);j++) {
					newData[i,j] = platform.Data[i,j];
				}
			}
			for (int i=0;i<toAdd.Count;i++) {
				string[] row = (string[])toAdd[i];
				newData[i+platform.Data.GetLength(0),0] = row[0];
				newData[i+platform.Data.GetLength(0),colNo] = row[1];
			}
			platform.Data = newData;
		}

		/// <summary>
		/// Splits GO cells so each row keeps one GO number. It first samples up to 10 non-empty
		/// cells of the column. When more than 7 of them contain "//", ids are taken after each
		/// "///" separator; otherwise they are taken after each "GO". Example: 8 of the first 10
		/// cells contain "//", so "0006915 // apoptosis /// 0008283 // x" yields 0006915 and
		/// 0008283. The row expansion that follows matches parseAffyInterpro.
		/// </summary>
		public void parseAffyGO(GEOPlatform platform,int colNo) {
			bool multiline=true;
			int maxtocount = 10;
			int count=0;
			int found=0;
			for (int i=0;i<platform.Data.GetLength(0);i++) {
				if (platform.Data[i,colNo]!=null && platform.Data[i,colNo].Length>0) {
					count++;
					// count reaches 11 on the eleventh non-empty cell and stops the scan, so at
					// most 10 cells are tested.
					if (count>maxtocount) {break;}
					if (platform.Data[i,colNo].IndexOf("//",0)!=-1) {
						found++;	
					}
				}
				if (count>maxtocount) {break;}
			}
			if (found > (maxtocount-3)) {multiline = false;}
			Hashtable validrows = new Hashtable();
			string keyword="GO";
			if (!multiline) {
				keyword="///";
			}
			for (int i=0;i<platform.Data.GetLength(0);i++) {
				if (platform.Data[i,colNo]!=null && platform.Data[i,colNo].Length>0) {
					int keylocation=-1;
					Hashtable foundIds = new Hashtable();
	
					while(true) {
						keylocation++;
						// The first pass skips the search and reads from index 0. This lets a cell
						// that starts with a bare number, as in "///" mode, give its first id.
						if (keylocation!=0) {
							keylocation = platform.Data[i,colNo].IndexOf(keyword,keylocation);
						}
						if (keylocation == -1) {break;}
						bool gostarted = false;
						StringBuilder sb = new StringBuilder();
						int keylen=keylocation+keyword.Length;	
						// When the cell does not begin with the keyword, reading starts at index
						// 0. When it does, as in "GO:0006915", reading starts after the keyword.
						if (keylocation==0 && !platform.Data[i,colNo].StartsWith(keyword)) {
							keylen=0;
						}
						for (int j=keylen;j<platform.Data[i,colNo].Length;j++) {
							// Leading colons and whitespace are skipped. The first other character
							// starts the number, and if that character is not a digit the number
							// is empty and is ignored.
							if (!gostarted && platform.Data[i,colNo][j] != ':' && !Char.IsWhiteSpace(platform.Data[i,colNo][j])) {gostarted=true;}
							if (gostarted) {
								if (!Char.IsDigit(platform.Data[i,colNo][j])) {
									break;
								}
								else {
									sb.Append(platform.Data[i,colNo][j]);
								}
							}
						}
						string number = sb.ToString();
						// Ids of one character are ignored. The per-row foundIds table drops
						// repeats, so a row lists each GO number once.
						if (number.Length>1) {
							if (!foundIds.ContainsKey(number)) {
								if (!validrows.ContainsKey(i)) {validrows.Add(i,new ArrayList());}
								((ArrayList)validrows[i]).Add(number);
								foundIds.Add(number,null);
							}
						}
					}
				}
			}

			// create new rows to copy it in
			ArrayList toAdd = new ArrayList();
			// As in parseAffyInterpro, the first id stays in the cell and each further id becomes
			// an appended row keyed by the column-0 value. Hashtable order decides the order of
			// the appended rows.
			foreach (int i in validrows.Keys) {
				ArrayList ids = (ArrayList)validrows[i];
				platform.Data[i,colNo] = (string)ids[0];
				for (int k=1;k<ids.Count;k++) {
					string[] row = new string[2];
					row[0] = platform.Data[i,0];
					row[1] = (string)ids[k];
					toAdd.Add(row);
				}
			}
			string[,] newData = new string[platform.Data.GetLength(0)+toAdd.Count,platform.Data.GetLength(1)];
			for (int i=0;i<platform.Data.GetLength(0);i++) {
				for (int j=0;j<platform.Data.GetLength(1);j++) {
					newData[i,j] = platform.Data[i,j];
				}
			}
			for (int i=0;i<toAdd.Count;i++) {
				string[] row = (string[])toAdd[i];
				newData[i+platform.Data.GetLength(0),0] = row[0];
				newData[i+platform.Data.GetLength(0),colNo] = row[1];
			}
			platform.Data = newData;
		}

		/// <summary>
		/// Loads the annotations of one platform. The "header" meta entries of metaId select which
		/// annotation columns become relationship rows. The id column is cleaned with its database
		/// rules, then relationship rows are bulk copied and the navigation paths are rebuilt. A
		/// title, description or gene column, if any, is loaded as tag descriptions. The method
		/// returns true even when a step fails or is skipped.
		/// </summary>
		public bool loadPlatform(GEOPlatform platform,  string metaId) {
			// load annotations

			// check for headers from other file
			DictionaryEntry[] de = DownLoadItem.getMetaInformation(metaId, "header");
			Hashtable wantedHeaders = new Hashtable();
			for (int i=0;i<de.Length;i++) {
				// wantedHeaders starts as the set of wanted header names; the loop below replaces each
				// value with its column index, and the url step later checks it against i.
				if (de[i].Key.ToString().Equals("header") && !wantedHeaders.ContainsKey(de[i].Value.ToString())) {wantedHeaders.Add(de[i].Value.ToString(),null);}
			}
			// found marks the wanted annotation columns that get relationship rows. parseAcc marks
			// the columns whose database rules change their values.
			string[] headers = platform.Headers;
			bool[] found = new bool[headers.Length];
			bool[] parseAcc = new bool[headers.Length];
			int tagCol = -1;
			int geneCol = -1;
			// Column 0 is used as the id column when no header starts with "id".
			int idCol = 0;

			string[] tags = new string[headers.Length];
			string organism = platform.Organism;
			string species = DatabasePool.getSpeciesIdentifier(organism);
			// make sure the platform is stored with all the tag
			try {
				// A failure to record the platform identifier is printed, and the load goes on.
				DatabasePool.setDatabaseIdentifier(platform.Id,platform.Title,platform.Id,species);
			} catch (Exception e) {
				Console.WriteLine(e);
			}
			// The header checks form an else-if chain. A header starting with "title", "desc" or
			// "id" is never marked found, even when it is wanted. The last title or description
			// header becomes the description column, and the last header starting with "id"
			// becomes the id column. The id column's tag is the lower-cased platform id. A wanted
			// header that starts with "gene ontology" is tagged "go", and any other wanted header
			// gets the database identifier looked up for its lower-cased name and species.
			for (int i=0;i<headers.Length;i++) {
				// title annotation
				if (headers[i].ToLower().StartsWith("title") || headers[i].ToLower().StartsWith("desc")) {tagCol = i;}

				// id annotation
				else if (headers[i].ToLower().StartsWith("id")) {idCol = i; tags[i] = platform.Id.ToLower();}
				else if (wantedHeaders.ContainsKey(headers[i])) {
					// Tagging as "go" routes this column through the GO parsing and padding steps
					// below.
					if (headers[i].ToLower().StartsWith("gene ontology")) {
						tags[i] = "go";
					}
					else {
						tags[i] = DatabasePool.getDatabaseIdentifier(headers[i].ToLower(),species);
					}
					found[i] = true;
				}

				// Takes the first header starting with "gene", which can be a "gene ontology"
				// column.
				if (geneCol == -1 && headers[i].ToLower().StartsWith("gene")) {geneCol = i;}

				// don't need this annotation header any more
				if (wantedHeaders.ContainsKey(headers[i])) {wantedHeaders.Remove(headers[i]); wantedHeaders.Add(headers[i],i);}
			}

			// no description column then just use the gene column
			if (tagCol == -1 && geneCol != -1) {
				tagCol = geneCol;
			}

			// Only the id column and the found columns get rules, and a rule is kept only when it
			// changes values. A MaxLength of 1 or less counts as no limit.
			DBRULES[] rules = new DBRULES[found.Length];
			for (int i=0;i<found.Length;i++) {
				if (found[i] || idCol == i) {
					DBRULES dbrule = DatabasePool.getDbrules(tags[i]);
					// some rules to consider
					if (dbrule.AddPostfix != null || dbrule.AddPrefix != null || dbrule.RemovePostfix != null || dbrule.RemovePrefix != null || dbrule.IsNumeric || dbrule.MaxLength > 1) {
						parseAcc[i] = true;
						rules[i] = dbrule;
					}

					// for affy only take first interpro or go
					if (platform.Title.ToUpper().StartsWith("AFFYMETRIX")) {
						if (tags[i].ToUpper().Equals("GO")) {
							parseAffyGO(platform,i);
						}
						else if (tags[i].ToUpper().Equals("INTERPRO")) {
							parseAffyInterpro(platform,i);
						}
					}
					// Adds an organism prefix to UniGene values that begin with a digit. Example:
					// organism "Homo sapiens" and value "12345" give "Hs.12345". Values that
					// already start with a letter are left as they are.
					if (tags[i].ToUpper().Equals("UNIGENE")) {
						string prefix=null;
						if (platform.Organism != null) {
							if (platform.Organism.ToUpper().StartsWith("HOMO") || platform.Organism.ToUpper().StartsWith("Hs")) {prefix = "Hs.";}
							else if (platform.Organism.ToUpper().StartsWith("SACC") || platform.Organism.ToUpper().StartsWith("SC")) {prefix = "Sc.";}
							else if (platform.Organism.ToUpper().StartsWith("MUS") || platform.Organism.ToUpper().StartsWith("MM")) {prefix = "Mm.";}
							else if (platform.Organism.ToUpper().StartsWith("RAT") || platform.Organism.ToUpper().StartsWith("RS")) {prefix = "Rs.";}
							if (prefix != null) {
								for (int j=0;j<platform.Data.GetLength(0);j++) {
									if (platform.Data[j,i] != null && platform.Data[j,i].Length > 0 && Char.IsDigit(platform.Data[j,i][0]))
										{platform.Data[j,i] = prefix+platform.Data[j,i];}
								}
							}
						}
					}
				}
			}

			// parse the accession string
			for (int i=0;i<platform.Data.GetLength(0);i++) {
				string d = platform.Data[i,idCol];
				d = d.Trim();
				if (parseAcc[idCol]) {
					d = this.parseAcc(d,tags[idCol],rules[idCol]);
				}
				platform.Data[i,idCol] = d;			
			}

			// if we have got gene descriptors then bcp them into the database
			if (de.Length != 0) {
				string fmt = dumpPhenotypeRelationshipFmt();
				// The file is deleted and then reopened for appending, so it starts empty. Each
				// platform id gets its own file.
				string dumpFile = GEODEFAULTS.GetTempFile(platform.Id+"relationships.txt");
				if (File.Exists(dumpFile)) {File.Delete(dumpFile);}
				StreamWriter sw = File.AppendText(dumpFile);
				ArrayList colNames = new ArrayList();
				for (int i=0;i<found.Length;i++) {
					if (found[i]) {
						// uniqueTest is kept per column, so each id and accession pair is written
						// once per annotation column.
						Hashtable uniqueTest = new Hashtable();
						tags[i] = tags[i].Trim();
						colNames.Add(tags[i]);
						for (int j=0;j<platform.Data.GetLength(0);j++) {
							string acc1 = platform.Data[j,idCol];
							// Empty cells and the literal "EMPTY" are skipped before the rules
							// run. Values that the rules make empty, or that equal "none", are
							// dropped after them.
							if (platform.Data[j,i] != null && platform.Data[j,i].Length != 0 && !platform.Data[j,i].Equals("EMPTY")) {
								string acc2 = platform.Data[j,i];
								acc2 = acc2.Trim();
								if (parseAcc[i]) {
									acc2 = this.parseAcc(acc2,tags[i],rules[i]);
								}
								if (acc2 != null && acc2.Length>0 && !acc2.Equals("none")) {
									string unique = acc1+"_"+acc2;
									if (!uniqueTest.ContainsKey(unique)) {
										uniqueTest.Add(unique,null);
										// The row holds id, id tag, accession and column tag. The
										// trailing tab leaves the fifth field (metric) empty,
										// matching the five-field format file.
										sw.WriteLine(acc1+"\t"+tags[idCol]+"\t"+acc2+"\t"+tags[i]+"\t");
									}				
								}
							}
						}
						uniqueTest.Clear();
					}
				}
				sw.Flush();sw.Close();
				string[] refs;
				// The id column's own tag goes first in refs when there is a description column or
				// the id column has urls. Example: column tags ["go","unigene"] and a description
				// column give refs [idTag, "go", "unigene"].
				if (tagCol != -1 || platform.HasUrls[idCol]) {
					refs = new string[colNames.Count+1];
					System.Array.Copy(colNames.ToArray(),0,refs,1,refs.Length-1);
					refs[0] = tags[idCol];
				}
				else {
					refs = new string[colNames.Count];
					System.Array.Copy(colNames.ToArray(),0,refs,0,refs.Length);
				}
				// Old rows for these database pairs are deleted before the copy, so a reload
				// replaces them instead of adding to them.
				DeleteRefs(tags[idCol],refs);
				addMessage("bcp-ing annotations");
				// The exit code of this bcp run is not checked. The temp file is deleted either
				// way.
				runCommand("bcp","sagedb..phenotyperelationships in "+quoteArg(dumpFile)+" -f "+quoteArg(fmt)+" -U sage -S "+System.Environment.MachineName+"\\SAGEDB -P YOUR_DB_PASSWORD");
				// delete temp file
				try {File.Delete(dumpFile);} catch (Exception e) {addMessage("Unable to delete "+dumpFile);}	
				// check phenotype paths
				DeletePaths(tags[idCol].ToLower(),refs);
				// Paths are cleared under both the lower-cased and the original spelling of the id
				// tag, and then rebuilt under the lower-cased one.
				DeletePaths(tags[idCol],refs);
				UpdatePaths(tags[idCol].ToLower(),refs);
				// update url ref table
				for (int i=0;i<platform.HasUrls.Length;i++) {
					if (platform.HasUrls[i] && found[i]) {
						// Only the column that wantedHeaders maps to this header sets the url, so a
						// repeated header is applied once.
						if ((int)wantedHeaders[headers[i]]==i) {
							// For gb_acc columns whose stored prefix starts with one older query
							// form, the prefix and suffix are replaced with a newer search form
							// before the url is saved.
							if (tags[i].ToLower().StartsWith("gb_acc") && platform.Preurls[i].ToLower().StartsWith("http://www.ncbi.nlm.nih.gov/htbin-post/entrez/query?db=n&form=6&uid=")) {

								platform.Preurls[i]="http://www.ncbi.nlm.nih.gov/entrez/query.fcgi?db=Nucleotide&cmd=Search&term=";
								platform.Posturls[i]="&doptcmdl=DocSum";
							}	
							if (!tags[i].Equals("unigene")) {
								DatabasePool.setUrlRef(tags[i],platform.Preurls[i],platform.Posturls[i]);
							}
						}
					}
				}
			}

			// load descriptions
			if (tagCol != -1) {
				string dumpFile = GEODEFAULTS.GetTempFile(platform.Id+"tagdescriptions.txt");
				if (File.Exists(dumpFile)) {File.Delete(dumpFile);}
				string fmt = dumpTagDescriptionFmt();
				if (deleteTagDescriptions(tags[idCol])) {
					if (dumpTagDescriptions(dumpFile,platform,idCol,tagCol,tags[idCol])) {
						// bcp into table				
						addMessage("bcp-ing descriptions");
						int retCode = runCommand("bcp","sagedb..tagdescription in "+quoteArg(dumpFile)+" -f "+quoteArg(fmt)+" -U sage -S "+System.Environment.MachineName+"\\SAGEDB -P YOUR_DB_PASSWORD");
						if (retCode != 0) {
							addMessage("tag descriptions failed to load");
						}
						else {
							addMessage("tag descriptions loaded");
						}
					}
				}
				// delete temp file
				try {File.Delete(dumpFile);} catch (Exception e) {addMessage("Unable to delete "+dumpFile);}	
			}

			return true;
		}

		// this makes a few assumption about the nature of the complex path.  This basically
		// supports two complex path types.  Normal phenotype under the GO node and the standard
		// hierarchical directory browser
		protected void UpdatePaths(string from,string[] to) {
			SqlConnection con=null;
			try {
				bool goCount=false;

				con =DatabasePool.checkOut();
				string comm = "select max(id) from complexpath";
				SqlCommand getLast = new SqlCommand(comm,con);
				int maxCount=1;
				// With an empty table, max(id) is DBNull and the cast throws. maxCount stays 1 and
				// becomes 2 below.
				try {maxCount = (int)getLast.ExecuteScalar();} catch (Exception e) {Console.WriteLine(e);}
				maxCount++;
				for (int i=0;i<to.Length;i++) {
					if (to[i].ToLower().Equals("go")) {goCount=true;}
					// Each row uses the same number for its first and last values, making it its
					// own group. maxCount then advances by one for the next target.
					getLast.CommandText="insert into complexpath values("+maxCount+",@from,@to,0,1,-1,"+maxCount+")";
					getLast.Parameters.Clear();
					getLast.Parameters.AddWithValue("@from",from);
					getLast.Parameters.AddWithValue("@to",to[i]);
					getLast.ExecuteNonQuery();
					maxCount++;
				}
				getLast.CommandText="insert into relationshippath values(@from,@to,0,1)";
				getLast.Parameters.Clear();
				getLast.Parameters.AddWithValue("@from",from);
				getLast.Parameters.AddWithValue("@to",to[0]);
				getLast.ExecuteNonQuery();
				// The connection is checked in before makeGONavigatable, which checks out its own.
				DatabasePool.checkIn(con);
				if (!goCount) {
					makeGONavigatable(from,to);
				}
			}
			catch (Exception e) {
				DatabasePool.checkIn(con);
			}

		}

		/// <summary>
		/// When `from` has no path to 'go' yet, it looks for a type-0 path linking `from` or any
		/// target to "go", and takes the database on the other end and that path's group. The last
		/// matching row wins. It then copies the group under a new block of ids: from→go, from→that
		/// database, and the group's rows after its first one, all inside one transaction. On
		/// failure the reader is closed, the transaction is rolled back, and the connection is
		/// checked in.
		/// </summary>
		protected void makeGONavigatable(string fromdb,string[] todb) {
			// gather current paths together
			SqlConnection con =null;
			SqlDataReader reader=null;
			SqlTransaction trans=null;
			try {
				con =DatabasePool.checkOut();
				string comm = "select count(*) from complexpath where db1=@fromdb and db2='go'";
				SqlCommand getLast = new SqlCommand(comm,con);
				getLast.Parameters.AddWithValue("@fromdb",fromdb);
				int num = (int)getLast.ExecuteScalar();
				// A path from `from` to 'go' already exists, so nothing is added.
				if (num != 0) {DatabasePool.checkIn(con);return;}
				StringBuilder sb = new StringBuilder();
				// @db0 is `from` and @db1..@dbN are the targets. The same parameter list fills
				// both IN clauses.
				sb.Append("@db0");
				for (int i=0;i<todb.Length;i++) {
					sb.Append(" , ");
					sb.Append("@db"+(i+1));
				}
				string inclause = sb.ToString();
				string sql = "select db1,db2,pathgroup from complexpath where type=0 and (db1 in ("+inclause+") OR db2 in ("+inclause+"))";

				SqlCommand command = new SqlCommand(sql,con);
				command.Parameters.AddWithValue("@db0",fromdb);
				for (int i=0;i<todb.Length;i++) {
					command.Parameters.AddWithValue("@db"+(i+1),todb[i]);
				}
				reader = command.ExecuteReader();
				string toGO=null;
				int pathGroup=-1;
				while (reader.Read()) {
					string p1 = reader.GetString(0);
					string p2 = reader.GetString(1);
					int pg = reader.GetInt32(2);
					if (p1.ToLower().Equals("go")) {toGO=p2;pathGroup=pg;}
					else if (p2.ToLower().Equals("go")) {toGO = p1;pathGroup=pg;}
				}
				reader.Close();
				// we have it is a GO path then we can make navigatable
				if (toGO != null) {
					// Rows are read in id order so the copies keep their order. Column 1 is the
					// path link, and -1 marks a row with no next link.
					sql = "select id,path,db1,db2,type,forwardnav from complexpath where pathgroup="+pathGroup+" order by id";
					command = new SqlCommand(sql,con);
					reader = command.ExecuteReader();
					ArrayList[] arr = new ArrayList[6];
					for (int i=0;i<arr.Length;i++) {arr[i] = new ArrayList();}
					while (reader.Read()) {
						int id = reader.GetInt32(0);
						int path = reader.GetInt32(1);
						string path1 = reader.GetString(2);
						string path2 = reader.GetString(3);						
						int type = reader.GetInt32(4);
						int fnav = reader.GetInt32(5);
						arr[0].Add(id);
						arr[1].Add(path);
						arr[2].Add(path1);
						arr[3].Add(path2);
						arr[4].Add(type);
						arr[5].Add(fnav);
					}

					reader.Close();
					// find out max id
					command.CommandText="select max(id) from complexpath";
					int maxid = 1;
					try {
						// maxid is the current maximum plus one. If the query fails it stays 1
						// without the increment.
						maxid = (int)command.ExecuteScalar();
						maxid++;
					}
					catch (Exception e) {Console.WriteLine(e);}
					trans = con.BeginTransaction();
					command.Transaction=trans;
					// new index tables
					sql = "insert into complexpath values("+maxid+", @fromdb,'go',0,1,"+(maxid+1)+","+maxid+")";
					command.CommandText=sql;
					command.Parameters.AddWithValue("@fromdb",fromdb);
					command.ExecuteNonQuery();
					sql = "insert into complexpath values("+(maxid+1)+", @fromdb,@togo,1,1,"+(maxid+2)+","+maxid+")";
					command.CommandText=sql;
					command.Parameters.AddWithValue("@togo",toGO);
					command.ExecuteNonQuery();

					// Copies start at index 1, so the group's first row is not copied. Row i gets
					// id maxid+i+1 and links to maxid+i+2, or keeps -1 when the source row had
					// none. Example: maxid 50 and i=1 give id 52 linking to 53.
					for (int i=1;i<arr[0].Count;i++) {
						int id = (int)arr[0][i];
						int path = (int)arr[1][i];
						string path1 = (string)arr[2][i];
						string path2 = (string)arr[3][i];
						int type = (int)arr[4][i];
						int fnav = (int)arr[5][i];
						int newpath = maxid+i+2;
						int newid = maxid+i+1;
						if (path==-1) {newpath=-1;}
						sql = "insert into complexpath values("+newid+", @path1,@path2,1,"+fnav+","+newpath+","+maxid+")";
						command.CommandText=sql;
						command.Parameters.Clear();
						command.Parameters.AddWithValue("@path1",path1);
						command.Parameters.AddWithValue("@path2",path2);
						command.ExecuteNonQuery();
					}
					trans.Commit();
					trans=null;
				}
				DatabasePool.checkIn(con);
			} catch (Exception ex) {
				if (reader != null) {reader.Close();}
				if (trans != null) {trans.Rollback();}
				DatabasePool.checkIn(con);
			}
		
		}

		/// <summary>
		/// Deletes every complexpath row of any group that holds a row from `from` to one of
		/// oldDbs, then every relationshippath row from `from`. With an empty oldDbs the first
		/// delete covers every group with a row from `from`. Errors are swallowed.
		/// </summary>
		protected void DeletePaths(string from,string[] oldDbs) {
			SqlConnection con = null;
			try {
				con =DatabasePool.checkOut();
				StringBuilder sb = new StringBuilder();
				sb.Append("(");
				for (int i=0;i<oldDbs.Length;i++) {
					if (i!=0){sb.Append(",");}
					sb.Append("@db"+i);
				}
				sb.Append(")");
				string comm="delete from complexpath where pathgroup in (select pathgroup from complexpath where db1=@from and db2 in "+sb.ToString()+")";
				if (oldDbs == null || oldDbs.Length==0) {comm="delete from complexpath where pathgroup in (select pathgroup from complexpath where db1=@from)";}
				SqlCommand command = new SqlCommand(comm,con);
				command.Parameters.AddWithValue("@from",from);
				for (int i=0;i<oldDbs.Length;i++) {
					command.Parameters.AddWithValue("@db"+i,oldDbs[i]);
				}
				command.ExecuteNonQuery();
				command.CommandText="delete from relationshippath where db1=@from";
				command.ExecuteNonQuery();
				DatabasePool.checkIn(con);
			}
			catch (Exception e) {
				DatabasePool.checkIn(con);
			}
		}

		/// <summary>
		/// Deletes the relationship rows whose id database is `from` and whose other database is in
		/// `to`. CommandTimeout 0 lets the delete run with no time limit. Errors are swallowed
		/// after the connection is checked back in.
		/// </summary>
		protected void DeleteRefs(string from,string[] to) {
			SqlConnection con = null;
			try {
				StringBuilder sb = new StringBuilder();
				sb.Append("(");
				for (int i=0;i<to.Length;i++) {
					if (i != 0) {sb.Append(", ");}
					sb.Append("@db"+i);
				}
				sb.Append(")");
				con =DatabasePool.checkOut();
				string comm = "delete from phenotyperelationships where iddbname=@from and dbname in "+sb.ToString();
				SqlCommand command = new SqlCommand(comm,con);
				command.Parameters.AddWithValue("@from",from);
				for (int i=0;i<to.Length;i++) {
					command.Parameters.AddWithValue("@db"+i,to[i]);
				}
				command.CommandTimeout = 0;
				command.ExecuteNonQuery();
				DatabasePool.checkIn(con);
			}
			catch (Exception e) {
				DatabasePool.checkIn(con);
			}

		}

		/// <summary>
		/// Rewrites one accession in a fixed order: keep only digits (if numeric), add postfix, add
		/// prefix, remove postfix, remove prefix, cut to MaxLength, then GO normalisation. The adds
		/// run before the removes, so a remove sees the added text. For GO, a "GO:" or "GO" prefix
		/// is stripped and the number is left-padded to 7 digits. Example: "GO:6915" becomes
		/// "6915", then "0006915".
		/// </summary>
		public string parseAcc(string data,string id,DBRULES rules) {
			string n = data;

			if (rules.IsNumeric) {
				// only want numbers
				char[] from = n.ToCharArray();
				ArrayList to = new ArrayList();
				for (int i=0;i<from.Length;i++) {
					if (char.IsDigit(from[i])) {to.Add(from[i]);}
				}
				char[] val = new char[to.Count];
				Array.Copy(to.ToArray(),0,val,0,val.Length);
				n = new string(val);
			}

			// rules and stuff
			if (rules.AddPostfix != null) {n = n + rules.AddPostfix;}
			if (rules.AddPrefix != null) {n = rules.AddPrefix + n;}
			if (rules.RemovePostfix != null) {if (n.EndsWith(rules.RemovePostfix)) {n=n.Remove(n.Length-rules.RemovePostfix.Length,rules.RemovePostfix.Length);}}
			if (rules.RemovePrefix != null) {if (n.StartsWith(rules.RemovePrefix)) {n=n.Remove(0,rules.RemovePrefix.Length);}}
			if (rules.MaxLength > 1) {if (n.Length > rules.MaxLength) {n = n.Substring(0,rules.MaxLength);}}
			if (id.ToUpper().Equals("GO")) {
				if (n.StartsWith("GO:")) {n = n.Substring(3,n.Length-3);}
				else if (n.StartsWith("GO")) {n = n.Substring(2,n.Length-2);}
				if (n.Length<7) {n = n.PadLeft(7,'0');}
			}
			return n;
		}

		/// <summary>
		/// Writes the bcp format file for relationship rows once in the temp directory and reuses
		/// it later, so a change here takes effect only after the old file is removed. The file
		/// fields map out of order: the id database goes to table column 4, the accession to column
		/// 3, and the other database to column 2.
		/// </summary>
		public string dumpPhenotypeRelationshipFmt() {
			string fileName = GEODEFAULTS.getTempDir()+"\\phenotyperelationships.fmt";
			if (File.Exists(fileName)) {return fileName;}
			StreamWriter sw = File.CreateText(fileName);
			sw.WriteLine("8.0");sw.WriteLine("5");
			sw.WriteLine("1\tSQLCHAR\t0\t0\t\"\\t\"\t1\tid\t\"\"");
			sw.WriteLine("2\tSQLCHAR\t0\t0\t\"\\t\"\t4\tiddbname\t\"\"");
			sw.WriteLine("3\tSQLCHAR\t0\t0\t\"\\t\"\t3\tdbacc\t\"\"");
			sw.WriteLine("4\tSQLCHAR\t0\t0\t\"\\t\"\t2\tdbname\t\"\"");
			// The last field ends at \r\n, matching what StreamWriter.WriteLine writes on Windows.
			sw.WriteLine("5\tSQLCHAR\t0\t0\t\"\\r\\n\"\t5\tmetric\t\"\"");
			sw.Flush();sw.Close();
			return fileName;
		}

		/// <summary>
		/// Three-field format file for tag descriptions (id, database name, description), created
		/// once in the temp directory and then reused.
		/// </summary>
		public string dumpTagDescriptionFmt() {
			string fileName = GEODEFAULTS.getTempDir()+"\\tagdescription.fmt";
			if (File.Exists(fileName)) {return fileName;}
			StreamWriter sw = File.CreateText(fileName);
			sw.WriteLine("8.0");sw.WriteLine("3");
			sw.WriteLine("1\tSQLCHAR\t0\t0\t\"\\t\"\t1\tid\t\"\"");
			sw.WriteLine("2\tSQLCHAR\t0\t0\t\"\\t\"\t2\tdbname\t\"\"");
			sw.WriteLine("3\tSQLCHAR\t0\t0\t\"\\r\\n\"\t3\tdescription\t\"\"");
			sw.Flush();sw.Close();
			return fileName;
		}

		/// <summary>
		/// Writes one row per id whose description is longer than one character. The first row with
		/// a given id wins; later rows with the same id are logged and skipped. Returns false after
		/// closing the writer if any IO step throws.
		/// </summary>
		public bool dumpTagDescriptions(string fileName,GEOPlatform platform,int idCol,int desCol,string dbname) {
			StreamWriter sw = null;
			try {
				if (File.Exists(fileName)) {File.Delete(fileName);}
				sw = File.CreateText(fileName);
				Hashtable found = new Hashtable();
				for (int i=0;i<platform.Data.GetLength(0);i++) {
					if (platform.Data[i,desCol] != null && platform.Data[i,desCol].Length>1) {
						string id = platform.Data[i,idCol];
						if (found.ContainsKey(id)) {addMessage("Error loading descriptions as "+id+" is not unique");}
						else {
							found.Add(id,null);
							sw.WriteLine(platform.Data[i,idCol]+"\t"+dbname+"\t"+platform.Data[i,desCol]);
						}
					}
				}
				sw.Flush();sw.Close();
				return true;
			} catch (Exception e) {
				if (sw != null) {sw.Close();}
				addMessage("unable to generate load file for tagdescriptions: "+fileName);
				return false;
			}
		}

		/// <summary>
		/// Removes every description of the database with no time limit. A false return makes
		/// loadPlatform skip writing and copying descriptions.
		/// </summary>
		public bool deleteTagDescriptions(string dbname) {
			SqlConnection con =null;
			try {
				con =DatabasePool.checkOut();
				string comm = "delete from tagdescription where dbname=@dbname";
				SqlCommand command = new SqlCommand(comm,con);
				command.Parameters.AddWithValue("@dbname",dbname);
				command.CommandTimeout = 0;
				command.ExecuteNonQuery();
				DatabasePool.checkIn(con);
				return true;
			}
			catch (Exception e) {
				DatabasePool.checkIn(con);
				return false;
			}

		}

		/// <summary>
		/// Loads one dataset. It selects the value columns, reserves library ids, writes the
		/// library, group and result files, deletes the dataset's old rows, and copies the three
		/// files with bcp. The GEO file and the temp files are then deleted, and a default path is
		/// ensured for the platform tag. Any exception sets the state to Failed unless the stop was
		/// an abort.
		/// </summary>
		public void loadDataset()
		{
			SqlConnection con =null;

			try {
				addMessage("started dataset load");
				// delete any existing temp files
				string dump_library = GEODEFAULTS.GetTempFile(id+"_library.txt");
				string dump_group = GEODEFAULTS.GetTempFile(id+"_groups.txt");
				string dump_results = GEODEFAULTS.GetTempFile(id+"_resultss.txt");
				// The dumpers append, so leftover files from an earlier run are removed first.
				if (File.Exists(dump_library)) {File.Delete(dump_library);}
				if (File.Exists(dump_group)) {File.Delete(dump_group);}
				if (File.Exists(dump_results)) {File.Delete(dump_results);}

				GEOParser parser = new GEOParser(fileName);
				addMessage("file (re)parsed");
				if (currentState == States.Aborted) {
					return;
				}
				// fetch any custom headers from meta files;
				DictionaryEntry[] de = DownLoadItem.getMetaInformation(id, "header");
				addMessage("retrieved meta information");

				// Only the first dataset in the file is loaded.
				GEODataset dataset = parser.Datasets[0];
				GEOSubset[] subsets = parser.Subsets;

				string species = DatabasePool.getSpeciesIdentifier(dataset.Organism);
				string type = DatabasePool.getDatabaseIdentifier(dataset.PlatformId,species);
				string[] headers = new string[de.Length];
				// Without "header" meta entries, every column after the first two is loaded.
				// Example: headers ["a","b","s1","s2"] select ["s1","s2"] with indexes [2,3].
				if (de.Length == 0) {
					headers=new string[dataset.Headers.Length-2];
					for (int i=2;i<dataset.Headers.Length;i++) {
						headers[i-2] = dataset.Headers[i];
					}
				}
				else {
					for (int i=0;i<headers.Length;i++) {
						headers[i] = de[i].Value.ToString();
					}
				}
				int[] headerIndexes = new int[headers.Length];
				for (int i=0;i<headers.Length;i++) {
					for (int j=0;j<dataset.Headers.Length;j++) {
						if (headers[i].Equals(dataset.Headers[j])) {
							headerIndexes[i]=j;
							break;
						}
					}
					// A header that is not found, or that names one of the two leading columns,
					// has no sample data, so the load stops here.
					if (headerIndexes[i] < 2) {throw new Exception("column "+headers[i]+" is not a sample column of "+id);}
				}
				if (currentState == States.Aborted) {
					return;
				}
				// create our temp files
				con =DatabasePool.checkOut();
				// The order matters. DumpDatasetLibraries fills libId, which the group and result
				// dumpers read. The && stops at the first dumper that fails.
				if (!(DumpDatasetLibraries(dump_library,headerIndexes,dataset,type,con)
					&& DumpDatasetGroups(dump_group,dataset,subsets,headerIndexes,con)
					&& DumpDatasetResults(dump_results,dataset,headerIndexes))) {
					throw new Exception("unable to write the load files of "+id);
				}
				if (currentState == States.Aborted) {
					DatabasePool.checkIn(con);
					return;
				}
				// delete old dataset entries
				DeleteDataset(dataset,con);
				DatabasePool.checkIn(con);
				// Cleared so the catch block calls checkIn with null rather than handing this
				// connection back twice.
				con = null;

				if (currentState == States.Aborted) {
					return;
				}
				// These paths match the format files the dumpers create in the temp directory.
				string groupfmt = GEODEFAULTS.getTempDir()+"\\groups.fmt";
				string libfmt = GEODEFAULTS.getTempDir()+"\\libraryinfo.fmt";
				string resfmt = GEODEFAULTS.getTempDir()+"\\results.fmt";
				addMessage("bcp-ing groups");
				// A copy that fails stops the load before the GEO file and the temp files are
				// deleted.
				int retCode = runCommand("bcp","sagedb..Groups in "+quoteArg(dump_group)+" -f "+quoteArg(groupfmt)+" -U sage -S "+System.Environment.MachineName+"\\SAGEDB -P YOUR_DB_PASSWORD");
				if (retCode != 0) {throw new Exception("bcp of groups exited with "+retCode);}
				addMessage("bcp-ing library");
				retCode = runCommand("bcp","sagedb..LibraryInfo in "+quoteArg(dump_library)+" -f "+quoteArg(libfmt)+" -U sage -S "+System.Environment.MachineName+"\\SAGEDB -P YOUR_DB_PASSWORD");
				if (retCode != 0) {throw new Exception("bcp of libraries exited with "+retCode);}
				addMessage("bcp-ing result");
				retCode = runCommand("bcp","sagedb..Result in "+quoteArg(dump_results)+" -f "+quoteArg(resfmt)+" -U sage -S "+System.Environment.MachineName+"\\SAGEDB -P YOUR_DB_PASSWORD");
				if (retCode != 0) {throw new Exception("bcp of results exited with "+retCode);}
				addMessage("finished load");
				if (currentState == States.Aborted) {
					return;
				}
				// delete flat file and temp files			
				try {System.IO.File.Delete(fileName);} catch (Exception e) {addMessage("Unable to delete GEO file "+fileName);}			
				try {System.IO.File.Delete(dump_group);} catch (Exception e) {addMessage("Unable to delete group file "+dump_group);}
				try {System.IO.File.Delete(dump_library);} catch (Exception e) {addMessage("Unable to delete library file "+dump_library);}
				try {System.IO.File.Delete(dump_results);} catch (Exception e) {addMessage("Unable to delete result file "+dump_results);}

				// Runs only after all three copies succeed.
				checkPaths(type);
				// add entry to group complex path if it doesn't already exists
				ChangeState(States.Stopped);
			} catch (Exception e) {
				DatabasePool.checkIn(con);
				if (e is System.Threading.ThreadAbortException && currentState == States.Aborted) {return;}
				addMessage("Internal error "+e);
				ChangeState(States.Failed);
			}
		}

		/// <summary>
		/// When the tag type has no default relationship, it sets the type as its own default and
		/// adds a complex path from the type to itself.
		/// </summary>
		public void checkPaths(string tagType) {
			string relationship = DatabasePool.getDefaultRelationship(tagType);
			if (relationship == null) {
				DatabasePool.setDefaultRelationship(tagType,tagType,false);
				DatabasePool.setComplexPath(tagType,tagType);
			}
		}
		
		/// <summary>
		/// Writes one row per selected column and data row: row name, value, library id. A NaN
		/// value becomes an empty field. dataset.Data is indexed [column-2, row] because the first
		/// two file columns carry no values. libId[i] must belong to headers[i].
		/// </summary>
		public bool DumpDatasetResults(string fileName,GEODataset dataset,int[] headers) {
			string dumpResultsFmt = GEODEFAULTS.getTempDir()+"\\results.fmt";
			try
			{
				if (!File.Exists(dumpResultsFmt)) {
					StreamWriter sw = File.CreateText(dumpResultsFmt);

					sw.WriteLine("8.0");
					sw.WriteLine("3");
					sw.WriteLine("1\tSQLCHAR\t0\t0\t\"\\t\"\t1\ttagid\t\"\"");
					sw.WriteLine("2\tSQLCHAR\t0\t0\t\"\\t\"\t3\tvalue\t\"\"");
					sw.WriteLine("3\tSQLCHAR\t0\t0\t\"\\r\\n\"\t2\tlibraryid\t\"\"");
					sw.Flush();sw.Close();								
				}

				StreamWriter swRes = File.AppendText(fileName);
				string[] tagnames = dataset.RowNames;
				for (int i=0;i<headers.Length;i++) {
					for (int k=0;k<tagnames.Length;k++) {
						if (Double.IsNaN(dataset.Data[headers[i]-2,k])) {
							swRes.WriteLine(tagnames[k]+"\t\t"+libId[i]);
						}
						else {
							swRes.WriteLine(tagnames[k]+"\t"+dataset.Data[headers[i]-2,k]+"\t"+libId[i]);
						}
					}
				}
				swRes.Flush();swRes.Close();
				return true;
			}
			catch (Exception e) {
				return false;
			}
		}

		/// <summary>
		/// Reserves a block of library ids before writing. Example: counter 100 and 3 columns give
		/// ids 100, 101 and 102, and the counter becomes 103. The counter is updated before any row
		/// is written, so a later failure still uses up the block. Each row holds id, dataset id,
		/// title, organism, tag type, column header and the column's library text.
		/// </summary>
		public bool DumpDatasetLibraries(string fileName,int[] headers,GEODataset dataset,string tagType,SqlConnection connection)
		{
			try
			{
				// create libary info			
				string dumpInfo = GEODEFAULTS.getTempDir()+"\\libraryinfo.fmt";
				if (!File.Exists(dumpInfo)) {
					StreamWriter sw = File.CreateText(dumpInfo);

					sw.WriteLine("8.0");
					sw.WriteLine("7");
					sw.WriteLine("1\tSQLCHAR\t0\t0\t\"\\t\"\t1\tid\t\"\"");
					sw.WriteLine("2\tSQLCHAR\t0\t0\t\"\\t\"\t2\tlibraryname\t\"\"");
					sw.WriteLine("3\tSQLCHAR\t0\t0\t\"\\t\"\t3\tdescription\t\"\"");
					sw.WriteLine("4\tSQLCHAR\t0\t0\t\"\\t\"\t4\tspecies\t\"\"");
					sw.WriteLine("5\tSQLCHAR\t0\t0\t\"\\t\"\t5\tiddname\t\"\"");
					sw.WriteLine("6\tSQLCHAR\t0\t0\t\"\\t\"\t6\tmeasure\t\"\"");
					sw.WriteLine("7\tSQLCHAR\t0\t0\t\"\\r\\n\"\t7\tmeasuredescription\t\"\"");
					sw.Flush();sw.Close();								
				}
				StreamWriter swInfo = File.AppendText(fileName);
				int id = getMaxCount("library",connection);

				libId = new string[headers.Length];
				setMaxCount(id+headers.Length,"library",connection);

				for (int i=0;i<headers.Length;i++) {
					libId[i]=id+i+"";
					swInfo.WriteLine((id+i)+"\t"+dataset.Id+"\t"+dataset.Title+"\t"+dataset.Organism+"\t"+tagType+"\t"+dataset.Headers[headers[i]]+"\t"+dataset.Libraries[headers[i]]);
				}
				swInfo.Flush();swInfo.Close();
				return true;
			}
			catch (Exception e) {
				return false;
			}
		}

		/// <summary>
		/// Writes a group "datasetId-platformId" listing every library, with the dataset id as
		/// source. Each subset with two or more sample ids also gets a group "subsetId-platformId"
		/// holding the libraries whose column header equals one of those sample ids. Subsets with
		/// fewer samples add no rows.
		/// </summary>
		public bool DumpDatasetGroups(string fileName,GEODataset dataset,GEOSubset[] subsets,int[] headers,SqlConnection connection)
		{
			try
			{
				// create group file			
				string dumpGroup = GEODEFAULTS.getTempDir()+"\\groups.fmt";
				if (!File.Exists(dumpGroup)) {
					StreamWriter sw = File.CreateText(dumpGroup);

					sw.WriteLine("8.0");
					sw.WriteLine("5");
					sw.WriteLine("1\tSQLCHAR\t0\t0\t\"\\t\"\t1\tgroupname\t\"\"");
					sw.WriteLine("2\tSQLCHAR\t0\t0\t\"\\t\"\t2\tlibraryid\t\"\"");
					sw.WriteLine("3\tSQLCHAR\t0\t0\t\"\\t\"\t3\tdescription\t\"\"");
					sw.WriteLine("4\tSQLCHAR\t0\t0\t\"\\t\"\t4\tsource\t\"\"");
					sw.WriteLine("5\tSQLCHAR\t0\t0\t\"\\r\\n\"\t5\tiddbname\t\"\"");
					sw.Flush();sw.Close();								
				}
				StreamWriter swGroups = File.AppendText(fileName);
				string groupname = dataset.Id+"-"+dataset.PlatformId;
				for (int   j=0;j<libId.Length;j++) {
					swGroups.WriteLine(groupname+"\t"+libId[j]+"\t"+dataset.Title+"\t"+dataset.Id+"\t"+dataset.PlatformId.ToLower());
				}
				for (int i=0;i<subsets.Length;i++) {
					groupname = subsets[i].Id+"-"+dataset.PlatformId;
					string[] search = subsets[i].SampleIds;
					if (search.Length>1) {
						bool[] contains = new bool[libId.Length];
						for (int j=0;j<contains.Length;j++) {
							contains[j] = false;
							for (int k=0;k<search.Length;k++) {
								// Position j in libId holds dataset column headers[j].
								if (search[k].Equals(dataset.Headers[headers[j]])) {
									contains[j] = true;
									break;
								}
							}
						}
						for (int j=0;j<libId.Length;j++) {
							if (contains[j]) {
								swGroups.WriteLine(groupname+"\t"+libId[j]+"\t"+dataset.Title+":"+subsets[i].Title+"\t"+subsets[i].Id+"\t"+dataset.PlatformId.ToLower());
							}
						}
					}
				}
				swGroups.Flush();swGroups.Close();			
				return true;
			}
			catch (Exception e) {
				System.Console.WriteLine(e);
				return false;
			}
		}

		/// <summary>
		/// Builds numeric names by counting repeats of each row name and returns them; after an
		/// error it returns the input rowNames.
		/// </summary>
		public string[] getNewRowNames(string tagType,Hashtable tagTable,string[] rowNames,SqlConnection connection) {
			// tagTable maps row name → occurrence key → numeric name. Numbering starts after the
			// idcounter value for tagType. New pairs take the next number and known pairs reuse
			// theirs. A row name seen for the first or second time uses key "0", a third time key
			// "1", and so on. Example: counter 10 and an empty table turn ["a","b","a"] into
			// ["11","12","11"]. This method does not write the counter back.
			try {
				int count = getMaxCount(tagType,connection);
				string[] finalNames = new string[rowNames.Length];
				// generate unique row names
				// the GEO file has the possiblity that the same name is used in different context, but rows are diff
				Hashtable duplicate = new Hashtable();
				for (int j=0;j<rowNames.Length;j++) {
					int no = 0;

					if (duplicate.ContainsKey(rowNames[j]))	
					{
						IntWrapper countDup = (IntWrapper)duplicate[rowNames[j]];
						no = countDup.no;
						countDup.no++;
					}
					else {
						duplicate.Add(rowNames[j],new IntWrapper());
					}					
					if (tagTable.ContainsKey(rowNames[j])) {
						Hashtable tagFull = (Hashtable)tagTable[rowNames[j]];
						if (!tagFull.ContainsKey(no.ToString())) {
							count++;
							tagFull.Add(no.ToString(),count.ToString());
							finalNames[j] = count.ToString();
						}
						else {
							finalNames[j] = (string)tagFull[no.ToString()];
						}
					}
					else {
						count++;
						Hashtable next = new Hashtable();
						next.Add(no.ToString(),count.ToString());
						tagTable.Add(rowNames[j],next);
						finalNames[j]=count.ToString();
					}
				}
				return finalNames;
			}
			catch (Exception e) {}
			return rowNames;
		}

		/// <summary>
		/// A mutable box, so the count stored in the Hashtable can be increased in place.
		/// </summary>
		private class IntWrapper {public int no = 0;}

		/// <summary>
		/// Like DumpDatasetLibraries for one sample. The format file lives in the working
		/// directory, and descriptions are cut to 498 characters. Ids come from the same "library"
		/// counter block and are stored in libId.
		/// </summary>
		public bool DumpLibraryInfo(string fileName,GEOSample sample,int[] headers,string tagType,SqlConnection connection)
		{
			try
			{
				// create libary info			
				if (!File.Exists("libraryinfo.fmt")) {
					StreamWriter sw = File.CreateText("libraryinfo.fmt");
					sw.WriteLine("8.0");
					sw.WriteLine("7");
					sw.WriteLine("1\tSQLCHAR\t0\t0\t\"\\t\"\t1\tid\t\"\"");
					sw.WriteLine("2\tSQLCHAR\t0\t0\t\"\\t\"\t2\tlibraryname\t\"\"");
					sw.WriteLine("3\tSQLCHAR\t0\t0\t\"\\t\"\t3\tdescription\t\"\"");
					sw.WriteLine("4\tSQLCHAR\t0\t0\t\"\\t\"\t4\tspecies\t\"\"");
					sw.WriteLine("5\tSQLCHAR\t0\t0\t\"\\t\"\t5\tiddname\t\"\"");
					sw.WriteLine("6\tSQLCHAR\t0\t0\t\"\\t\"\t6\tmeasure\t\"\"");
					sw.WriteLine("7\tSQLCHAR\t0\t0\t\"\\r\\n\"\t7\tmeasuredescription\t\"\"");
					sw.Flush();sw.Close();								
				}
				StreamWriter swInfo = File.AppendText(fileName);
				int id = getMaxCount("library",connection);

				libId = new string[headers.Length];
				setMaxCount(id+headers.Length,"library",connection);

				for (int i=0;i<headers.Length;i++) {
					libId[i]=id+i+"";
					string desc = sample.LibraryInfo[headers[i]];
					if (desc.Length>498) {desc = desc.Substring(0,498);}
					swInfo.WriteLine((id+i)+"\t"+sample.Id+"\t"+sample.Title+"\t"+sample.Organism+"\t"+tagType+"\t"+sample.Headers[headers[i]]+"\t"+desc);
				}
				swInfo.Flush();swInfo.Close();
				return true;
			}
			catch (Exception e) {
				return false;
			}
		}

		/// <summary>
		/// Overwrites the counter row for name. No row is created here, so getMaxCount must run
		/// first to insert it.
		/// </summary>
		protected void setMaxCount(int val,string name,SqlConnection connection) {
			string sql = "update idcounter set idcount="+val+" where name=@name";
			SqlCommand command = new SqlCommand(sql,connection);
			command.Parameters.AddWithValue("@name",name);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns the stored counter, or inserts a zero row and returns 0 when the name is new.
		/// </summary>
		protected int getMaxCount(string name,SqlConnection connection) {
			string sql = "select idcount from idcounter where name=@name";
			SqlCommand command = new SqlCommand(sql,connection);
			command.Parameters.AddWithValue("@name",name);
			object res = command.ExecuteScalar();
			if (res == null) {
				command.CommandText="insert into idcounter values("+0+",@name)";
				command.ExecuteNonQuery();
				return 0;
			}
			else {
				return (int)res;
			}
		}

		/// <summary>
		/// Writes the sample's row names that are not yet in the Tag table under the fixed db name,
		/// one row each with the organism, to a file in the working directory. A row name repeated
		/// in the sample is written once per occurrence.
		/// </summary>
		protected bool DumpTags(GEOSample sample,SqlConnection connection)
		{
			try
			{
				// create group file			
				string dumpTags = sample.Id+"_taginfo.txt";
				if (File.Exists(dumpTags)) {File.Delete(dumpTags);}
				if (!File.Exists("taginfo.fmt")) {
					StreamWriter sw = File.CreateText("taginfo.fmt");
					sw.WriteLine("8.0");
					sw.WriteLine("3");
					sw.WriteLine("1\tSQLCHAR\t0\t0\t\"\\t\"\t1\tid\t\"\"");
					sw.WriteLine("2\tSQLCHAR\t0\t0\t\"\\t\"\t2\tiddbname\t\"\"");
					sw.WriteLine("3\tSQLCHAR\t0\t0\t\"\\r\\n\"\t4\tspecies\t\"\"");
					sw.Flush();sw.Close();								
				}

				// find tags already in database
				tagsInDb = new Hashtable();
				string sql = "select id from Tag where iddbname='n3human'";
				SqlCommand command = new SqlCommand(sql,connection);
				SqlDataReader reader = command.ExecuteReader();
				while (reader.Read()) {
					tagsInDb.Add(reader.GetString(0),null);
				}
				reader.Close();
				// find tags not in database
				ArrayList tagsNotDb = new ArrayList();
				for (int i=0;i<sample.RowNames.Length;i++) {
					if (!tagsInDb.ContainsKey(sample.RowNames[i])) {tagsNotDb.Add(sample.RowNames[i]);}
				}
				StreamWriter swTag = File.CreateText(dumpTags);
				for (int i=0;i<tagsNotDb.Count;i++) {
					swTag.WriteLine(tagsNotDb[i]+"\tn3human\t"+sample.Organism);
				}
				swTag.Flush();swTag.Close();
				return true;
			}
			catch (Exception e) {
				return false;
			}
		}

		/// <summary>
		/// Writes one group "seriesId-tagType" listing every id in libId, so a library dumper must
		/// run before it.
		/// </summary>
		protected bool DumpGroup(string fileName,string seriesId,string desc,string tagType,GEOSample sample,SqlConnection connection)
		{
			try
			{
				// create group file			
				if (!File.Exists("groups.fmt")) {
					StreamWriter sw = File.CreateText("groups.fmt");

					sw.WriteLine("8.0");
					sw.WriteLine("5");
					sw.WriteLine("1\tSQLCHAR\t0\t0\t\"\\t\"\t1\tgroupname\t\"\"");
					sw.WriteLine("2\tSQLCHAR\t0\t0\t\"\\t\"\t2\tlibraryid\t\"\"");
					sw.WriteLine("3\tSQLCHAR\t0\t0\t\"\\t\"\t3\tdescription\t\"\"");
					sw.WriteLine("4\tSQLCHAR\t0\t0\t\"\\t\"\t4\tsource\t\"\"");
					sw.WriteLine("5\tSQLCHAR\t0\t0\t\"\\r\\n\"\t5\tiddbname\t\"\"");
					sw.Flush();sw.Close();								
				}
				StreamWriter swGroups = File.AppendText(fileName);
				string groupname = seriesId+"-"+tagType;
				for (int   j=0;j<libId.Length;j++) {
					swGroups.WriteLine(groupname+"\t"+libId[j]+"\t"+desc+"\t"+seriesId+"\t"+tagType);
				}
			

				swGroups.Flush();swGroups.Close();			
				return true;
			}
			catch (Exception e) {
				return false;
			}
		}

		/// <summary>
		/// Runs the program directly without a shell or window and blocks the loader thread until
		/// it exits. Returns its exit code, or -1 if it cannot be started. Output is not
		/// redirected.
		/// </summary>
		protected int runCommand(string cmd,string args)
		{
			try {
				Process proc = new Process();
				proc.StartInfo.Arguments=args;
				proc.StartInfo.UseShellExecute = false;
				proc.StartInfo.FileName=cmd;
				proc.StartInfo.CreateNoWindow = true;
				proc.Start();
				proc.WaitForExit();
				return proc.ExitCode;
			}
			catch (Exception e) {return -1;}
		}

		/// <summary>
		/// Quotes one argument by Windows command-line rules. Backslashes are literal unless they
		/// come before a quote. A run before an embedded quote is doubled and one more is added,
		/// and a trailing run is doubled so the closing quote is not escaped. Example: a"b becomes
		/// "a\"b", and C:\t\ becomes "C:\t\\".
		/// </summary>
		private static string quoteArg(string arg)
		{
			StringBuilder sb = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char c in arg) {
				if (c == '\\') {backslashes++; continue;}
				if (c == '"') {sb.Append('\\', backslashes*2+1);}
				else {sb.Append('\\', backslashes);}
				sb.Append(c);
				backslashes = 0;
			}
			sb.Append('\\', backslashes*2);
			sb.Append('"');
			return sb.ToString();
		}

		/// <summary>
		/// Finds the sample's library ids for the selected measures, then deletes their results and
		/// libraries and the series' group rows inside one transaction. When no library matches, it
		/// returns true without touching the group rows. On error it rolls back and returns false.
		/// </summary>
		protected bool DeleteResults(string seriesid,GEOSample sample,string iddbname,int[] headers,SqlConnection connection)
		{
			SqlDataReader reader=null;
			SqlTransaction trans=null;
			try {
				StringBuilder sb = new StringBuilder();
				// get libraries old format
				sb.Append("(");
				for (int i=0;i<headers.Length;i++) {
					if (i!=0) {sb.Append(", ");}
					sb.Append("@m"+i);
				}
				sb.Append(")");
				string sql = "select id from libraryinfo where libraryname=@libraryname and measure in "+sb.ToString();
				SqlCommand command = new SqlCommand(sql,connection);
				command.Parameters.AddWithValue("@libraryname",sample.Id);
				for (int i=0;i<headers.Length;i++) {
					command.Parameters.AddWithValue("@m"+i,sample.Headers[headers[i]]);
				}
				reader = command.ExecuteReader();
				ArrayList ids = new ArrayList();
				while (reader.Read()) {
					ids.Add(reader.GetInt32(0));
				}
				reader.Close();
				reader=null;
				if (ids.Count==0) {return true;}
				sb = new StringBuilder();
				sb.Append("(");
				for (int i=0;i<ids.Count;i++) {
					if (i!=0) {sb.Append(", ");}
					sb.Append(((int)ids[i]).ToString());
				}
				sb.Append(")");
				trans=connection.BeginTransaction();
				command.Transaction=trans;
				command.CommandText="delete from result where libraryid in "+sb.ToString();
				command.CommandTimeout = 0;
				command.ExecuteNonQuery();
				command.CommandText="delete from libraryinfo where id in "+sb.ToString();
				command.ExecuteNonQuery();

				command.CommandText="delete from Groups where source = @seriesid and iddbname=@iddbname";
				command.Parameters.AddWithValue("@seriesid",seriesid);
				command.Parameters.AddWithValue("@iddbname",iddbname);
				command.ExecuteNonQuery();			
				trans.Commit();
				return true;
			}
			catch (Exception e) {
				if (reader != null) {reader.Close();}
				if (trans != null) {trans.Rollback();}
				return false;
			}
		}

		/// <summary>
		/// Collects library ids from group rows whose source is the dataset id. The main dataset
		/// group lists every library, so deleting Groups by library id also removes the subset
		/// group rows. Results, libraries and groups are deleted in one transaction. A failed
		/// rollback is ignored and false is returned.
		/// </summary>
		protected bool DeleteDataset(GEODataset dataset,SqlConnection connection)
		{
			SqlDataReader reader=null;
			SqlTransaction trans=null;
			try {
				// get libraries old format
				string sql = "select libraryid from groups where source=@source";
				SqlCommand command = new SqlCommand(sql,connection);
				command.Parameters.AddWithValue("@source",dataset.Id);
				reader = command.ExecuteReader();
				ArrayList ids = new ArrayList();
				while (reader.Read()) {
					ids.Add(reader.GetInt32(0));
				}
				reader.Close();
				reader=null;
				if (ids.Count==0) {return true;}
				StringBuilder sb = new StringBuilder();
				sb.Append("(");
				for (int i=0;i<ids.Count;i++) {
					if (i!=0) {sb.Append(", ");}
					sb.Append(ids[i].ToString());
				}
				sb.Append(")");
				trans=connection.BeginTransaction();
				command.Transaction=trans;
				command.CommandText="delete from result where libraryid in "+sb.ToString();
				command.ExecuteNonQuery();
				command.CommandText="delete from libraryinfo where id in "+sb.ToString();
				command.ExecuteNonQuery();
				command.CommandText="delete from Groups where libraryid in "+sb.ToString();
				command.ExecuteNonQuery();
				trans.Commit();
				return true;
			}
			catch (Exception e) {
				Console.Write(e);
				if (reader != null) {reader.Close();}
				if (trans != null) {try {trans.Rollback();} catch (Exception e1) {}}
				return false;
			}
		}

		// return true if we have problems with duplicates
		protected bool CheckForDuplicates(string[] rowNames) {
			Hashtable seen = new Hashtable();
			for (int j=0;j<rowNames.Length;j++) {
				if (seen.ContainsKey(rowNames[j]))	
					{return true;}
				else {
					seen.Add(rowNames[j],null);
				}
			}
			return false;
		}

		/// <summary>
		/// Builds acc1 → (acc2 → mapping id) for one tag type. A repeated acc1 and acc2 pair makes
		/// Add throw, and the method then returns an empty table.
		/// </summary>
		public Hashtable getTagMappingsForProtocol(string tagType) {
			SqlConnection con = null;
			SqlDataReader reader = null;
			Hashtable found = new Hashtable();
			try {
				con =DatabasePool.checkOut();
				string comm = "select id,acc1,acc2 from TagMapping where iddbname=@tagType";
				SqlCommand command = new SqlCommand(comm,con);
				command.Parameters.AddWithValue("@tagType",tagType);
				reader = command.ExecuteReader();
				while (reader.Read()) {
					string mappingId = reader.GetString(0);
					string acc1 = reader.GetString(1);
					string acc2 = reader.GetString(2);
					if (!found.ContainsKey(acc1)) {found.Add(acc1,new Hashtable());}
					Hashtable byAcc2 = (Hashtable)found[acc1];
					byAcc2.Add(acc2,mappingId);
				}
				reader.Close();
				DatabasePool.checkIn(con);
				return found;
			}
			catch (Exception e) {
				if (reader != null) {reader.Close();}
				DatabasePool.checkIn(con);
				return new Hashtable();
			}
		}

		/// <summary>
		/// Ensures the four-field format file exists in the working directory and that fileName
		/// exists. It writes no mapping rows and returns null.
		/// </summary>
		public string[] DumpTagMapping(string fileName,Hashtable complexMapping,string[] rowNames,string tagType,SqlConnection connection) {
			if (!File.Exists("tagmapping.fmt")) {
				StreamWriter sw = File.CreateText("tagmapping.fmt");
				sw.WriteLine("8.0");
				sw.WriteLine("4");
				sw.WriteLine("1\tSQLCHAR\t0\t0\t\"\\t\"\t1\tid\t\"\"");
				sw.WriteLine("2\tSQLCHAR\t0\t0\t\"\\t\"\t2\tiddbname\t\"\"");
				sw.WriteLine("3\tSQLCHAR\t0\t0\t\"\\t\"\t3\tacc1\t\"\"");
				sw.WriteLine("4\tSQLCHAR\t0\t0\t\"\\r\\n\"\t4\tacc2\t\"\"");
				sw.Flush();sw.Close();								
			}
			File.AppendText(fileName).Close();
			return null;
		}

		/// <summary>
		/// For each selected column, writes row name, value (empty for NaN) and library id. A row
		/// name repeated within a column is logged, and only its first occurrence is written.
		/// sample.data is indexed [column-1, row], with one leading column fewer than dataset data.
		/// </summary>
		protected bool DumpResults(string fileName,GEOSample sample,int[] headers,string[] rowNames,SqlConnection connection)
		{
			try
			{
				// create file			
				if (!File.Exists("results.fmt")) {
					StreamWriter sw = File.CreateText("results.fmt");

					sw.WriteLine("8.0");
					sw.WriteLine("3");
					sw.WriteLine("1\tSQLCHAR\t0\t0\t\"\\t\"\t1\ttagid\t\"\"");
					sw.WriteLine("2\tSQLCHAR\t0\t0\t\"\\t\"\t3\tvalue\t\"\"");
					sw.WriteLine("3\tSQLCHAR\t0\t0\t\"\\r\\n\"\t2\tlibraryid\t\"\"");
					sw.Flush();sw.Close();								
				}

				StreamWriter swRes = File.AppendText(fileName);
				for (int i=0;i<headers.Length;i++) {
					// check we have enough rows, our library is ok, we have unique names etc
					Hashtable seen = new Hashtable();
					for (int j=0;j<rowNames.Length;j++) {
						if (seen.ContainsKey(rowNames[j]))	
						{
							addMessage("None unique row identifier for "+headers[i]+" : "+rowNames[j]);
							continue;
						}
						else {
							seen.Add(rowNames[j],null);
							if (Double.IsNaN(sample.data[headers[i]-1,j])) {
								swRes.WriteLine(rowNames[j]+"\t"+""+"\t"+libId[i]);
							}
							else {
								swRes.WriteLine(rowNames[j]+"\t"+sample.data[headers[i]-1,j]+"\t"+libId[i]);
							}
						}
					}
				}
				swRes.Flush();swRes.Close();			
				return true;
			}
			catch (Exception e) {
				return false;
			}
		}

		/// <summary>
		/// Copies the sample's group, library and result files from the working directory with the
		/// format files there, and stops at the first non-zero exit code.
		/// </summary>
		public bool ReadIn(GEOSample sample,SqlConnection connection)
		{
			int retCode = runCommand("bcp","sagedb..Groups in "+quoteArg(sample.Id+"_groups.txt")+" -f groups.fmt -U sage -S "+System.Environment.MachineName+"\\SAGEDB -P YOUR_DB_PASSWORD");
			if (retCode != 0) {return false;}
			retCode = runCommand("bcp","sagedb..LibraryInfo in "+quoteArg(sample.Id+"_libraryinfo.txt")+" -f libraryinfo.fmt -U sage -S "+System.Environment.MachineName+"\\SAGEDB -P YOUR_DB_PASSWORD");
			if (retCode != 0) {return false;}
			retCode = runCommand("bcp","sagedb..Result in "+quoteArg(sample.Id+"_results.txt")+" -f results.fmt -U sage -S "+System.Environment.MachineName+"\\SAGEDB -P YOUR_DB_PASSWORD");
			if (retCode != 0) {return false;}
			return true;
		}
        /// <summary>
        /// Builds a loader for a fixed item and loads the first platform of a fixed local file,
        /// using the platform's own id as the meta id.
        /// </summary>
        public static void aMain(string[] args) {
			DataLoaderProcess ss = new DataLoaderProcess("GSE723","GSE723.txt");
			GEOParser p = new GEOParser(@"c:\GEOSOFT\GPL260.txt");
			ss.loadPlatform(p.Platforms[0],p.Platforms[0].Id);
		}
	}
}
