using System;
using System.Collections;

namespace com.elvanex.geo 
{

	/// <summary>
	/// The GEOParser class can be used to parse and represent the soft format
	/// file hosted at the NCBI site.
	/// 
	/// The Soft files consist of the additional information about the samples/experiments
	/// and the expression data.
	/// 
	/// </summary>
	public class GEOParser 
	{
		
		
		public enum GEOType
		{
			SERIES, PLATFORM, SAMPLE, SUBMITTER, DATABASE, DATASET, SUBSET,UNKNOWN
		};
		public GEOSample []         Samples     = null;
		public GEOSeries[]          Series      = null;
		public GEOPlatform[]        Platforms   = null;
		public GEODatabase[]        Databases   = null;
		public GEODataset[]         Datasets    = null;
		public GEOSubset[]          Subsets     = null;
		
	
		private char entity_indicator_char = '^';
		private char entity_attribute_char = '!';
		private char data_header_char      = '#';
		
		private string[] entityTypes = new string[] {"SERIES","PLATFORM","SAMPLE","DATABASE","DATASET","SUBSET"};
		
		public bool PARSEDATA=true;
		private bool PARSEPLATFORM=true;
		private bool PARSESAMPLE = true;
		private bool PARSEDATASET = true;

		/// <summary>
		/// Constructs a parser object. The soft file provided
		/// by the fileName will be parsed.
		/// </summary>
		/// <param name="fileName">
		/// File to be parsed.
		/// </param>
		public GEOParser(string fileName) 
		{
			// A missing file returns quietly here, leaving every public array null, while the
			// other two constructors throw instead.
			if(!System.IO.File.Exists(fileName)) 
			{
				return;
			}
			parseIt(fileName);
			
		}
		
		/// <summary>
		/// If parseData is set to false only the metainformation is parsed
		/// else the complete soft file will be parsed.
		///   
		/// </summary>
		/// <param name="fileName">
		/// The soft file to be parsed
		/// </param>
		/// <param name="parseData">
		/// Parse data = true, metainformation = false
		/// </param>
		public GEOParser(string fileName, bool parseData) 
		{
			if(!System.IO.File.Exists(fileName)) 
			{
				throw new System.Exception("no file");
			}
			// With PARSEDATA false only '^', '!' and '#' lines are read, so no table rows are
			// stored for any entity.
			PARSEDATA = parseData;
			parseIt(fileName);
		}

		/// <summary>
		/// Parses each of the basic types explicitly.
		/// 
		/// <p>
		/// Allows the user to change the behavior of parsing.
		///   This allows for faster parsing for GDS file where
		///   all the objects are to be created.
		/// </p>
		/// </summary>
		/// <param name="fileName">
		/// The soft file to be parsed
		/// </param>
		/// <param name="parsePlatform">
		/// Parse platform
		/// </param>
		/// <param name="parseSample">
		/// Parse sample
		/// </param>
		/// <param name="parseDataset">
		/// Parse dataset
		/// </param>
		public GEOParser(string fileName, bool parsePlatform, bool parseSample, bool parseDataset) 
		{
			if(!System.IO.File.Exists(fileName)) 
			{
				throw new System.Exception("no file");
			}
			// These flags only matter while PARSEDATA is true; each one lets table rows of that
			// entity type be skipped.
			PARSEDATASET = parseDataset;
			PARSEPLATFORM = parsePlatform;
			PARSESAMPLE = parseSample;
			parseIt(fileName);
		}

		/// <summary>
		/// Determines the type of the entity based on "^" and the name that follows
		/// it.
		/// </summary>
		/// <param name="line">The line that contains the type of entity being parsed</param>
		public GEOType getType(string line) 
		{
			// Drops the leading '^' so that the entity word starts the string.
			string trimmed = line.Substring(1).ToUpper();
			if(trimmed.StartsWith(entityTypes[0])) 
			{
				return GEOType.SERIES;
			} 
			else if(trimmed.StartsWith(entityTypes[1])) 
			{
				return GEOType.PLATFORM;
			} 
			else if(trimmed.StartsWith(entityTypes[2])) 
			{
				return GEOType.SAMPLE;
			} 
			else if(trimmed.StartsWith(entityTypes[3])) 
			{
				return GEOType.DATABASE;
			} 
			else if(trimmed.StartsWith(entityTypes[4])) 
			{
				return GEOType.DATASET;
			} 
			else if(trimmed.StartsWith(entityTypes[5])) 
			{
				return GEOType.SUBSET;
			} 
			else    
			{
				return GEOType.UNKNOWN;
			}
		}

		/// <summary>
		/// Removes the "!" character and constructs a string
		/// array of two with key and value pair split at the "="
		/// character.
		/// </summary>
		/// <param name="line">to strip</param>
		protected string[] stripLine(string line) 
		{
			// A line without '=' gives a single part, so reading parts[1] throws; every caller
			// catches this.
			string[] parts = line.Split(new char[] {'='}, 2);
			parts[0] = parts[0].Trim();
			parts[1] = parts[1].Trim();
			return parts;		
		}

		/// <summary>
		/// Attempts to determine the column in a tab-delimited
		/// string array that contains the id.
		/// 
		/// If not found assuming id to be in the first column.
		/// </summary>
		/// <param name="line">the tab-delimited string</param>
		protected int getIdCol(string line) 
		{
			string[] parts = line.Split(new char[] {'\t'});
			if(parts == null || parts.Length < 2) 
			{
				return 0;
			}

			for(int i=0; i<parts.Length; i++) 
			{
				if(parts[i].ToLower().Equals("id") || parts[i].ToLower().Equals("id_ref")) 
				{
					return i;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Adds the expression/data into the GEOSample
		/// after parsing the tab delimited data lines.
		/// </summary>
		/// <param name="line">
		/// tab-delimited string containing the data.
		/// </param>
		/// <param name="current">where to add the data</param>
		/// <param name="dataLineNo">
		/// Number of data lines seen so far
		/// </param>
		/// <param name="nameCol">
		/// The number of column that containing ids.
		/// </param>
		protected bool addDataToGEOSample(string line, ParsedGEOSample current, int dataLineNo, int nameCol) 
		{
			string[] parts = line.Split(new char[] {'\t'});
			if(parts == null || parts.Length < 2) 
			{
				return false;
			}

			if(dataLineNo == 0) 
			{
				current.headerList = new ArrayList();
				for(int i=0; i<parts.Length; i++) 
				{
					current.headerList.Add(parts[i]);
				}
				return true;
			}
			bool valid = false;
			// One slot per column except the id column, so "ID_REF\tVALUE\tCALL" gives two values
			// per row.
			double[] values = new double[(parts.Length - 1)];
			int position = 0;
			for(int i=0; i<parts.Length; i++) 
			{
				parts[i] = parts[i].Trim();
				if(i != nameCol) 
				{
					try {
						// A cell starting with a digit, or a number such as "-0.53" or ".5", is
						// parsed; any other cell keeps the array default 0. An empty cell throws
						// on [0] and becomes NaN. For "x1\t12.5\tP" the values are [12.5, 0].
						double number;
						if(Char.IsDigit(parts[i][0]) || ((parts[i][0] == '-' || parts[i][0] == '.') && System.Double.TryParse(parts[i], out number))) 
						{
							values[position] = System.Double.Parse(parts[i]);
							valid = true;
						} 
					} catch(System.Exception e) 
					{
						values[position] = System.Double.NaN;
					}
					// Advances for every non-id column, parsed or not, so values stay aligned with
					// the header columns.
					position++;
				}
			}
			
			// A row is kept only if at least one cell parsed. Without that, the row name would not
			// be added either, so data and rowNames always have the same count.
			if(valid) 
			{
				current.data.Add(values);
				current.rowNames.Add(parts[nameCol]);
			}
			return valid;
		}
		
		protected bool addDataToGEODataset(string line, ParsedGEODataset current, int dataLineNo) 
		{
			string[] parts = line.Split(new char[] {'\t'});
			if(parts == null || parts.Length < 2) 
			{
				return false;
			}

			if(dataLineNo == 0) 
			{
				return true;
			}
			
			
			
			bool valid = false;
			// For "p1\tGENE\t5.2\tnull" the values are [5.2, NaN]; any cell that fails to parse
			// becomes NaN.
			double[] values = new double[(parts.Length - 2)];

			for(int i=2; i<parts.Length; i++) 
			{
				try {
					values[i-2] = System.Double.Parse(parts[i]);
					valid = true;
				} catch(System.Exception e)
				{
					values[i-2] = System.Double.NaN;
				}
			}
			
			if(valid) 
			{
				current.DataList.Add(values);
				current.RowList.Add(parts[0]);
				current.AnnotationList.Add(parts[1]);
			}
			return valid;
		}
		
		
		
		protected bool addDataToGEOPlatform(string line, ParsedGEOPlatform current, int dataLineNo) 
		{
			string[] parts = line.Split(new char[] {'\t'});
			if(parts == null || parts.Length < 2) 
			{
				return false;
			}

			if(dataLineNo == 0) 
			{
				current.HeaderList = new ArrayList();
				for(int i=0; i<parts.Length; i++) 
				{
					current.HeaderList.Add(parts[i]);
				}
				return true;
			}
			// A row whose column count differs from the header row is rejected and not
			// counted, so DataList rows always match HeaderList in width.
			if(parts.Length != current.HeaderList.Count)
			{
				Console.WriteLine("error at line "+dataLineNo);
				return false;
			}
			
			current.DataList.Add(parts);
			return true;
		}
	
		/// <summary>
		/// Parses the tab-delimited column header data for a
		/// particular sample.
		/// </summary>
		/// <param name="line">to parse</param>
		/// <param name="current">GEOSample to add the data to</param>
		protected void addHeaderToGEOSample(string line, ParsedGEOSample current) 
		{
			try {
				string[] parts = stripLine(line);
				current.headerList.Add(parts[0]);
				// A value of zero or one character falls back to the column name itself.
				if(parts[1] != null && parts[1].Length > 1) 
				{
					current.libraryInfoList.Add(parts[1]);
				} 
				else 
				{
					current.libraryInfoList.Add(parts[0]);
				}
			} 
			catch(System.Exception e) 
			{
				current.headerList.Add(current.headerList.Count +"");
				current.libraryInfoList.Add(current.libraryInfoList.Count +"");
			}
		}

		/// <summary>
		/// Parses the tab-delimited column header data for
		/// a particular platform
		/// </summary>
		/// <param name="line">the data line to parse</param>
		/// <param name="current">The platform that this header data will be associated with</param>
		protected void addHeaderToGEOPlatform(string line, ParsedGEOPlatform current) 
		{

			try {
				string[] parts = stripLine(line);
				current.HeaderList.Add(parts[0]);
				if(parts[1] != null && parts[1].Length > 1) 
				{
					current.LibraryInfoList.Add(parts[1]);
				} 
				else 
				{
					current.LibraryInfoList.Add(parts[0]);
				}
			} 
			catch(System.Exception e) 
			{
				current.HeaderList.Add(current.HeaderList.Count +"");
				current.LibraryInfoList.Add(current.LibraryInfoList.Count +"");
			}
		}
		
		protected void addHeaderToGEODataset(string line, ParsedGEODataset current) 
		{
			
			try {
				string[] parts = stripLine(line);
				current.HeadersList.Add(parts[0]);
				if(parts[1] != null && parts[1].Length > 1) 
				{
					current.LibraryList.Add(parts[1]);
				} 
				else 
				{
					current.LibraryList.Add(parts[0]);
				}
			} 
			catch(System.Exception e) 
			{
				current.HeadersList.Add(current.HeadersList.Count +"");
				current.LibraryList.Add(current.LibraryList.Count +"");
			}
		}
		
		
		/// <summary>
		/// Adds metainformation about the series to the series
		/// object
		/// </summary>
		/// <param name="line">The line to parse</param>
		/// <param name="current">The series object that will hold the metainformation</param>
		protected void addToGEOSeries(string line, ParsedGEOSeries current) 
		{
			try {
				string[] parts = stripLine(line);
				if(parts[0].ToUpper().Equals("SERIES"))
				{ 
					current.Id = parts[1]; 
				} 
				else if(parts[0].Equals("Series_title"))
				{ 
					current.Title= parts[1]; 
				}
				else if(parts[0].Equals("Series_type"))
				{ 
					current.Type= parts[1]; 
				} 
				else if(parts[0].Equals("Series_description"))
				{	
					current.DescriptionList.Add(parts[1]);
				}
				else if(parts[0].Equals("Series_sample_id"))
				{ 
					current.sampleList.Add(parts[1]);
				} 
				else if(parts[0].Equals("Series_keyword"))
				{ 
					current.KeywordList.Add(parts[1]);
				} 
				else if(parts[0].Equals("Series_author"))
				{ 
					current.Author= parts[1]; 
				}
				else if(parts[0].Equals("Series_pubmed_id"))
				{ 
					current.Pubmed_id= parts[1]; 
				} 
				else if(parts[0].Equals("Series_web_link"))
				{ 
					current.Web_link= parts[1]; 
				} 
				else
				{ 
					// Repeated keys are all kept, in file order.
					current.BagList.Add(
						new System.Collections.DictionaryEntry(parts[0],parts[1]));
				}
			}catch(System.Exception e){}
		}
		
		/// <summary>
		/// Parses the GEOSample information
		/// </summary>
		/// <param name="line">Line to be parsed</param>
		/// <param name="current">The GEOSample to which the metainformation will be added.</param>
		protected void addToGEOSample(string line, ParsedGEOSample current) 
		{
			try {
			string[] parts = stripLine(line);
			if(parts[0].ToUpper().Equals("SAMPLE"))
			{ 
				current.Id = parts[1]; 
			} 
			else if(parts[0].StartsWith("Sample_title"))
			{ 
				current.Title= parts[1]; 
			}

			else if(parts[0].StartsWith("Sample_type"))
			{ 
				current.ArrayType = parts[1]; 
			} 
			
			else if(parts[0].StartsWith("Sample_organism"))
			{ 
				current.Organism= parts[1]; 
			} 
			
			else if(parts[0].StartsWith("Sample_series_id"))
			{ 
				current.SeriesId.Add(parts[1]);
			} 
			
			else if(parts[0].StartsWith("Sample_description"))
			{	
				current.DescriptionList.Add(parts[1]);
			}
			
			else if(parts[0].StartsWith("Sample_target_source2"))
			{ 
				current.Target_source2 = parts[1]; 
			}
			else if(parts[0].StartsWith("Sample_target_source"))
			{ 
				current.Target_source = parts[1]; 
			}
			
			else if(parts[0].StartsWith("Sample_platform_id"))
			{ 
				current.Platform_id = parts[1]; 
			} 
			
			else if(parts[0].StartsWith("Sample_anchor"))
			{ 
				current.Anchor = parts[1]; 
			} 
			
			else if(parts[0].StartsWith("Sample_tag_count"))
			{ 
				// A tag count that is not an integer throws, and the outer catch then skips the
				// whole line.
				current.Tag_count = int.Parse(parts[1]); 
			} 
			
			else if(parts[0].Equals("Sample_lot_batch"))
			{ 
				current.Lot_batch= parts[1]; 
			} 
			
			else if(parts[0].Equals("Sample_keyword"))
			{ 
				current.KeywordList.Add(parts[1]);
			} 
			
			else if(parts[0].Equals("Sample_author"))
			{ 
				current.Author= parts[1]; 
			} 
			
			else if(parts[0].Equals("Sample_pubmed_id"))
			{ 
				current.Pubmed_id= parts[1]; 
			} 
			else if(parts[0].Equals("Sample_web_link"))
			{ 
				current.Web_link= parts[1]; 
			} 
			else
			{ 
				current.BagList.Add(
					new System.Collections.DictionaryEntry(parts[0],parts[1]));
			}
			} catch(System.Exception e) {}
		}
		
		
		
		/// <summary>
		///  Parses the meta information for a Platform.
		/// </summary>
		/// <param name="line">the line to parse</param>
		/// <param name="current">The platform to which the data is associated.</param>
		protected void addToGEOPlatform(string line, ParsedGEOPlatform current) 
		{
			try {
			string[] parts = stripLine(line);
			if(parts[0].ToUpper().Equals("PLATFORM"))
			{ 
				current.Id = parts[1]; 
			} 
			else if(parts[0].StartsWith("Platform_title"))
			{ 
				current.Title= parts[1]; 
			}

			else if(parts[0].StartsWith("Platform_type"))
			{ 
				current.Type= parts[1]; 
			} 

			else if(parts[0].StartsWith("Platform_organism"))
			{ 
				current.Organism= parts[1]; 
			} 
			
			else if(parts[0].StartsWith("Platform_description"))
			{	
				current.DescriptionList.Add(parts[1]);
			}
			else if(parts[0].Equals("Platform_keyword"))
			{ 
				current.KeywordList.Add(parts[1]);
			} 
			else if(parts[0].Equals("Platform_author"))
			{ 
				current.Author= parts[1]; 
			}
			else if(parts[0].Equals("Platform_pubmed_id"))
			{ 
				current.Pubmed_id= parts[1]; 
			} 
			else if(parts[0].Equals("Platform_web_link"))
			{ 
				current.Web_link= parts[1]; 
			} 
			else
			{ 
				current.BagList.Add(
					new System.Collections.DictionaryEntry(parts[0],parts[1]));
			}
			} catch(System.Exception e) {}
		}

		protected void addToGEODatabase(string line, ParsedGEODatabase current) 
		{
			try {
				string[] parts = stripLine(line);
				if(parts[0].ToUpper().Equals("DATABASE"))
				{ 
					current.Id = parts[1];
				} 
				else if(parts[0].StartsWith("database_name"))
				{
					current.Name = parts[1];
				} 
				else if(parts[0].StartsWith("database_institute")) 
				{
					current.Institute = parts[1];
				} 
				else if(parts[0].StartsWith("database_web_link"))
				{
					current.WebLink = parts[1];
				} 
				else if(parts[0].StartsWith("database_email")) 
				{ 
					current.Email = parts[1]; 
				} 
				else if(parts[0].Equals("database_ref"))
				{ 
					current.Reference = parts[1]; 
				}
			} catch(System.Exception e) {}
		}
		
		protected void addToGEODataset(string line, ParsedGEODataset current) 
		{
			try {
				string[] parts = stripLine(line);
				if(parts[0].ToUpper().Equals("DATASET"))
				{ 
					current.Id = parts[1];
				} 
				else if(parts[0].StartsWith("dataset_completeness"))
				{
					current.Completeness = parts[1];
				} 
				else if(parts[0].StartsWith("dataset_description")) 
				{
					current.Description = parts[1];
				} 
				else if(parts[0].StartsWith("dataset_experiment_type"))
				{
					current.ArrayTypeLabel = parts[1];
				} 
				else if(parts[0].StartsWith("dataset_maximum_probes")) 
				{ 
					// A maximum-probes value that is not a number is stored as -1.
					try{
					current.MaximumProbes = int.Parse(parts[1]);
					}
					catch(System.Exception e){current.MaximumProbes=-1;}
				} 
				else if(parts[0].Equals("dataset_order"))
				{ 
					current.Order = parts[1]; 
				}
				else if(parts[0].Equals("dataset_organism"))
				{ 
					current.Organism = parts[1]; 
				} 
				else if(parts[0].Equals("dataset_platform"))
				{ 
					current.PlatformId = parts[1]; 
				} 
				else if(parts[0].Equals("dataset_reference_series"))
				{ 
					current.SeriesId = parts[1];
				} 
				else if(parts[0].Equals("dataset_title"))
				{ 
					current.Title = parts[1]; 
				} 
				else if(parts[0].Equals("dataset_total_samples"))
				{ 
					// A total-samples value that is not a number is stored as 0.
					try
					{
						current.TotalSamples = int.Parse(parts[1]); 
					}
					catch(System.Exception e)
					{
						current.TotalSamples = 0;
					}
				} 
					else if(parts[0].Equals("dataset_update_date"))
				{ 
					current.UpdateDate = parts[1]; 
				}
				else if(parts[0].Equals("dataset_value_type"))
				{ 
					current.ValueType = parts[1]; 
				} else if(parts[0].Equals("dataset_probe_type"))
				{ 
					current.ProbeType = parts[1];
				}
			} catch(System.Exception e) {}
		}
		
		protected void addToGEOSubset(string line, ParsedGEOSubset current)
		{
			try {
				string[] parts = stripLine(line);
				if(parts[0].ToUpper().Equals("SUBSET"))
				{ 
					current.Id = parts[1];
				} 
				else if(parts[0].StartsWith("subset_dataset_id")) 
				{
					current.DatasetId = parts[1];
				}
				else if(parts[0].StartsWith("subset_description"))
				{
					current.Description = parts[1];
				} 
				else if(parts[0].StartsWith("subset_sample_id")) 
				{ 
					current.SampleLine= parts[1]; 
				} 
				else if(parts[0].StartsWith("subset_type")) 
				{ 
					current.Type = parts[1]; 
				}
			} catch(System.Exception e) {}
		}
		
		/// <summary>
		/// Where parsing SOFT files start
		/// </summary>
		/// <param name="fileName">
		/// Soft file to parse
		/// </param>
		protected void parseIt(string fileName) 
		{
			System.IO.StreamReader reader = System.IO.File.OpenText(fileName);
			bool readIt = true;
			GEOType parsingType = GEOType.UNKNOWN;
			int dataLinesSeen = 0;
			Object parsingObject = null;   
			bool isDataRow;
			
			ArrayList parsedObjects = new ArrayList();

			// The column of the row ids, found from each sample's header row
			int idColumn = 0;

			while(readIt) 
			{
				string theLine = reader.ReadLine();
				isDataRow = false;
				if(theLine == null) 
				{
					readIt = false;    // EOF found
				} 
				else if(theLine.Length > 1) 
				{
					
					
					// Check to see if entity type found
					if(theLine[0] == entity_indicator_char) 
					{
						// Cleared on every '^' line, so an entity type that is not recognised
						// leaves parsingType UNKNOWN and its following lines are ignored.
						parsingObject = null;
						
						//determine what type of entity the "^" is denoting
						parsingType = getType(theLine);
						
						
						
						// Create new object to be added
						if(parsingType.Equals(GEOType.SAMPLE)) {
							parsingObject = new ParsedGEOSample();
						} else if(parsingType.Equals(GEOType.SERIES)) {
							parsingObject = new ParsedGEOSeries();
						} else if(parsingType.Equals(GEOType.PLATFORM)) {
							parsingObject = new ParsedGEOPlatform();
						} else if(parsingType.Equals(GEOType.DATABASE)) {
							parsingObject = new ParsedGEODatabase();
						} else if(parsingType.Equals(GEOType.DATASET)) {
							parsingObject = new ParsedGEODataset();
						} else if(parsingType.Equals(GEOType.SUBSET)) {
							parsingObject = new ParsedGEOSubset();
						}

						
						// At start of soft group reset object counter
						if(parsingObject != null) 
						{
							bool newObj = true;
							
							if(parsingType.Equals(GEOType.DATASET))
							{
								// a dataset may appear in several sections of the SOFT file
								string[] parts = stripLine(theLine.Substring(1));
								// A dataset section with an Id already seen is merged into the
								// earlier object, so its attributes and rows go on accumulating
								// there.
								if(parts[1]!=null && parts[1].Length!=0)
								{
									foreach(object ob in parsedObjects)
									{
										if(ob is ParsedGEODataset && ((ParsedGEODataset)ob).Id.Equals(parts[1]))
										{
											parsingObject = ob;
											newObj=false;
											break;
										}
									}
								}
								
							}
							
							if(newObj)parsedObjects.Add(parsingObject);
							
							// Reset even when a dataset is reused, so the first table row of each
							// section is taken as a header row again.
							dataLinesSeen = 0;
						}
						
						// Parse the main heading within the objects subentity
						if(parsingType.Equals(GEOType.SAMPLE)) {
							addToGEOSample(theLine.Substring(1),(ParsedGEOSample)parsingObject);
						} else if(parsingType.Equals(GEOType.SERIES)) {
							addToGEOSeries(theLine.Substring(1),(ParsedGEOSeries)parsingObject);
						} else if(parsingType.Equals(GEOType.PLATFORM)) {
							addToGEOPlatform(theLine.Substring(1),(ParsedGEOPlatform)parsingObject);
						} else if(parsingType.Equals(GEOType.DATABASE)) {
							addToGEODatabase(theLine.Substring(1),(ParsedGEODatabase)parsingObject);
						} else if(parsingType.Equals(GEOType.DATASET)) {
							addToGEODataset(theLine.Substring(1),(ParsedGEODataset)parsingObject);
						} else if(parsingType.Equals(GEOType.SUBSET)) {
							addToGEOSubset(theLine.Substring(1),(ParsedGEOSubset)parsingObject);
						}

					} 

					else if(theLine[0] == entity_attribute_char) 
					{

						if(parsingType.Equals(GEOType.SAMPLE)) {
							addToGEOSample(theLine.Substring(1),(ParsedGEOSample)parsingObject);
						} else if(parsingType.Equals(GEOType.SERIES)) {
							addToGEOSeries(theLine.Substring(1),(ParsedGEOSeries)parsingObject);
						} else if(parsingType.Equals(GEOType.PLATFORM)) {
							addToGEOPlatform(theLine.Substring(1),(ParsedGEOPlatform)parsingObject);
						} else if(parsingType.Equals(GEOType.DATABASE)) {
							addToGEODatabase(theLine.Substring(1),(ParsedGEODatabase)parsingObject);
						} else if(parsingType.Equals(GEOType.DATASET)) {
							addToGEODataset(theLine.Substring(1),(ParsedGEODataset)parsingObject);
						} else if(parsingType.Equals(GEOType.SUBSET)) {
							addToGEOSubset(theLine.Substring(1),(ParsedGEOSubset)parsingObject);
						}
					} 
						
					else if(theLine[0] == data_header_char) 
					{
						if(parsingType.Equals(GEOType.SAMPLE)) 
						{
							addHeaderToGEOSample(theLine.Substring(1),(ParsedGEOSample)parsingObject);
						} 
						else if(parsingType.Equals(GEOType.PLATFORM)) 
						{
							addHeaderToGEOPlatform(theLine.Substring(1),(ParsedGEOPlatform)parsingObject);
						}
						else if(parsingType.Equals(GEOType.DATASET)) 
						{
							addHeaderToGEODataset(theLine.Substring(1),(ParsedGEODataset)parsingObject);
						} 
					} 
					else 
					{
						// Any line not starting with '^', '!' or '#' is a table row of the current
						// entity.
						isDataRow = true;
					}
					
					if(PARSEDATA) 
					{
						if(isDataRow) 
						{
							if(PARSESAMPLE && parsingType.Equals(GEOType.SAMPLE)) 
							{
								if(dataLinesSeen == 0) 
								{
									// The header row decides which column holds the row ids for
									// all later rows of this sample.
									idColumn = getIdCol(theLine);
								}
								if(addDataToGEOSample(theLine, (ParsedGEOSample)parsingObject, dataLinesSeen, idColumn))
								{							   
									dataLinesSeen++;
								}
							} 
							else if(PARSEPLATFORM && parsingType.Equals(GEOType.PLATFORM)) 
							{
								if(addDataToGEOPlatform(theLine, (ParsedGEOPlatform)parsingObject, dataLinesSeen))
								{
									dataLinesSeen++;
								}
							}
							else if(PARSEDATASET && parsingType.Equals(GEOType.DATASET)) 
							{
								if(addDataToGEODataset(theLine, (ParsedGEODataset)parsingObject, dataLinesSeen))
								{
									dataLinesSeen++;
								}
							}
						}
					}
				}
			}
			
			reader.Close();
			ArrayList tmpSamples = new ArrayList();
			ArrayList tmpPlatform = new ArrayList();
			ArrayList tmpSeries = new ArrayList();
			ArrayList tmpDatabases = new ArrayList();
			ArrayList tmpDatasets = new ArrayList();
			ArrayList tmpSubsets = new ArrayList();

			// Result arrays keep the order in which the entities first appeared in the file.
			for(int z=0; z<parsedObjects.Count; z++) 
			{
				if(parsedObjects[z] is ParsedGEOSample) 
				{
					GEOSample theSample = ((ParsedGEOSample)parsedObjects[z]).getSample();
					tmpSamples.Add(theSample);
				}
				else if(parsedObjects[z] is ParsedGEOSeries)
				{
					GEOSeries theSeries = ((ParsedGEOSeries)parsedObjects[z]).getSeries();
					tmpSeries.Add(theSeries);
				} 
				else if(parsedObjects[z] is ParsedGEOPlatform)
				{
					GEOPlatform thePlatform = ((ParsedGEOPlatform)parsedObjects[z]).getPlatform();
					tmpPlatform.Add(thePlatform);
				} 
				else if(parsedObjects[z] is ParsedGEODatabase)
				{
					GEODatabase theDatabase = ((ParsedGEODatabase)parsedObjects[z]).getDatabase();
					tmpDatabases.Add(theDatabase);
				} 
				else if(parsedObjects[z] is ParsedGEODataset)
				{
					GEODataset theDataset = ((ParsedGEODataset)parsedObjects[z]).getDataset();
					tmpDatasets.Add(theDataset);
				} 
				else if(parsedObjects[z] is ParsedGEOSubset)
				{
					GEOSubset theSubset = ((ParsedGEOSubset)parsedObjects[z]).getSubset();
					tmpSubsets.Add(theSubset);
				} 
			}

			Samples = new GEOSample[tmpSamples.Count];
			Array.Copy(tmpSamples.ToArray(), 0, Samples, 0, Samples.Length);

			Platforms = new GEOPlatform[tmpPlatform.Count];
			Array.Copy(tmpPlatform.ToArray(), 0, Platforms, 0, Platforms.Length);

			Series = new GEOSeries[tmpSeries.Count];
			Array.Copy(tmpSeries.ToArray(), 0, Series, 0, Series.Length);
			
			Databases = new GEODatabase[tmpDatabases.Count];
			Array.Copy(tmpDatabases.ToArray(), 0, Databases, 0, Databases.Length);

			Datasets = new GEODataset[tmpDatasets.Count];
			Array.Copy(tmpDatasets.ToArray(), 0, Datasets, 0, Datasets.Length);

			Subsets = new GEOSubset[tmpSubsets.Count];
			Array.Copy(tmpSubsets.ToArray(), 0, Subsets, 0, Subsets.Length);
			
			Hashtable samplesById = new Hashtable();
			for(int i=0; i<Samples.Length; i++)
			{
				// Hashtable.Add throws on a duplicate sample Id, so two samples with the same Id
				// stop the parse.
				samplesById.Add(Samples[i].Id, Samples[i]);
			}
			
			for(int i=0; i<Series.Length; i++) 
			{
				// Links each listed sample to its series. A sample listed by several series ends
				// up pointing at the last one; Ids not present as samples are skipped.
				for(int j=0; j<Series[i].SampleIds.Length; j++) 
				{
					GEOSample s = (GEOSample) samplesById[Series[i].SampleIds[j]];
					if(s != null) 
					{
						s.SeriesId = Series[i].Id;
						s.Series = Series[i];
					}
				}
			}
		
		}
		
		
		/// <summary>
		/// Test entry point only; the parsed result is discarded.
		/// </summary>
		public static void aMain(string[] args) 
		{
			string name = "c:\\GEOSOFT\\GDS1.soft";
			GEOParser parser = new GEOParser(name);
		}

	}
}
