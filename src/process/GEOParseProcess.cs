/*
 * Runs, on its own thread, a first pass over a downloaded SOFT file. It parses only the metadata,
 * reads the item's registered "type" and checks the parsed content against that type. Sample and
 * dataset files register the platforms they reference, and sample and platform files may need the
 * user to choose header columns. The outcome pauses or unpauses the stored download item. The
 * process then ends Stopped, or Failed when a check or an exception stops it. The constructor only
 * builds the thread around doLoad, so nothing runs until that thread is started.
 */
using System;
using System.Collections;
using com.elvanex.geo;
namespace com.elvanex.process
{
	/// <summary>
	/// Parses a downloaded soft file and registers the platforms it uses.
	/// </summary>
	public partial class GEOParseProcess : ProcessState
	{

		public DownLoadItem item;				
		public string fileName;
		public ArrayList IDataItemConsumerList;
		public com.elvanex.geo.GEOParser geoParser;
		/// <summary>
		/// Set while doLoad checks headers; its final value decides whether the stored download
		/// item is paused.
		/// </summary>
		public bool USERINTERACTIONREQUIRED =false ;

		public GEOParseProcess (DownLoadItem item, string fileName, ArrayList consumerList)
		{
		
			this.item=item;	
			this.fileName = fileName;		
			IDataItemConsumerList=consumerList;

			this.Id =  "PARSEANDLOADPROCESS";
			this.DisplayName = "Parse Soft File";
			AssociatedThread = new System.Threading.Thread(new System.Threading.ThreadStart(doLoad));
			AssociatedThread.Name="ParseLoadThread";
		}
		
			
		public void doLoad() 
		{
			
			try 
			{
				addMessage ("parser started");
				
				//stop if the process has been aborted, e.g. from a GUI event.
				USERINTERACTIONREQUIRED = false;				
				if(currentState==States.Aborted)
				{									
					return;
				}

				// Passing false turns off data-row parsing, so only the ^, ! and # lines are read.
				// This overload throws when the file is missing, and the outer catch turns that
				// into Failed.
				geoParser = new com.elvanex.geo.GEOParser(fileName, false);
		
								
				// Look up the registered file type
				System.Collections.DictionaryEntry[] types = DownLoadItem.getMetaInformation(item.id, "type");
							
				
				
				// Determine type of soft file type else fail
				string type = null;
				if(types!=null && types.Length>0) 
				{
					// If several "type" entries exist, the last one wins.
					for(int i = 0; i < types.Length; i++) 
					{
						if(types[i].Key.Equals("type"))
						{
							type = types[i].Value.ToString();						
						}
						
					}
				}
			
				if(type == null) {
					addMessage("No registered type");
					
					this.ChangeState(States.Failed);
					return;
				}
				// Sample soft files
				if(type.Equals("sample")) {
					if(geoParser.Series.Length == 0) {
						addMessage("Require at least one series");
						this.ChangeState(States.Failed);
						return;
					}		
					// The parser is stored on the item only after the series check passes.
					item.parsedObject = geoParser;
					// register all platforms

					if(geoParser.Platforms != null && geoParser.Platforms.Length > 0)
					{
						// Platforms present in the file are registered with this file's name.
						// Without them, each sample's Platform_id is registered with null instead.
						// One failed registration here fails the whole process.
						for(int i = 0; i < geoParser.Platforms.Length; i++)
						{	

							try {
								
								string platformId= geoParser.Platforms[i].Id;
								registerPlatform(platformId, fileName);
									
							
							
							} catch(System.Exception exc) {
								addMessage("Failed to start platform download as: "+exc);
								this.ChangeState(States.Failed);
								return;
							}
						}
					} else {
						for(int i = 0; i < geoParser.Samples.Length; i++) {
							if(geoParser.Samples[i].Platform_id != null) {
								registerPlatform(geoParser.Samples[i].Platform_id, null);
							}
						
						}
					}
					
					com.elvanex.geo.GEOSample[] samples = geoParser.Samples;
					DictionaryEntry[] headers = DownLoadItem.getMetaInformation(item.id, "header");
					// Runs only while no "header" metadata is stored. If every sample has exactly
					// two columns, column 1 is saved per sample: headers [ID_REF, VALUE] on GSM1
					// store "GSM1\tVALUE". Any other count needs the user to choose.
					if(headers == null || headers.Length <= 0) {
						bool moreNeeded = false;
						
						for(int i = 0; i < samples.Length; i++) {
							if(samples[i].Headers.Length !=2) {
								moreNeeded = true;
								break;
							}
						}
						if(moreNeeded) {
							USERINTERACTIONREQUIRED = true;
						} else {
							USERINTERACTIONREQUIRED = false;
							for(int i = 0; i < samples.Length; i++) {
								DownLoadItem.setMetaInformation(item.id, 
									new DictionaryEntry("header", (samples[i].Id+"\t"+samples[i].Headers[1])));
							}
						}
								
					}
				} 
				// Data set soft files
				else if(type.Equals("dataset")) {
					// GEOParser merges repeated sections that share a dataset id, so several
					// ^DATASET lines for one id still count as one dataset here.
					if(geoParser.Datasets.Length != 1) {
						addMessage("Only one dataset allowed per group");
						ChangeState(States.Failed);
						return;
					}
					// if data set files contain the platform id
					try {
						if(geoParser.Platforms != null && geoParser.Platforms.Length > 0) 
						{
							for(int i = 0; i < geoParser.Platforms.Length; i++) 
							{
								registerPlatform(geoParser.Platforms[i].Id, fileName);
							}
						} 						
						else 
						{		
							registerPlatform(geoParser.Datasets[0].PlatformId, null);
						}
						
					} catch(System.Exception exc) {
						addMessage("Failed to start platform download as: "+exc);					
						ChangeState(States.Failed);
						return;
					}
				} 
				// Platform soft files 
				else if(type.Equals("platform")) {
					System.Collections.DictionaryEntry[] headers = DownLoadItem.getMetaInformation(item.id, "header");
					if(headers == null || headers.Length <= 0) 
					{
						if(geoParser.Platforms == null) {
							ChangeState(States.Failed);
							return;
						}
						
						bool moreNeeded = false;
												
						
						// A platform with no headers aborts rather than fails. Any header other
						// than ID, TITLE or DESCR (case-insensitive) sets moreNeeded and stops the
						// scan, so [ID, GB_ACC] gives true and [ID, TITLE] gives false.
						for(int i = 0; i < geoParser.Platforms.Length; i++)
						{
						   	if(moreNeeded) break;
							if(geoParser.Platforms[i].Headers.Length == 0)
							{
								
								addMessage("No annotations in file for "+geoParser.Platforms[i].Id);
								ChangeState(States.Aborted);
								return;
							}
							
							// need at least one more bit of annotation to 
							// use to identify sequences
							for(int j=0; j < geoParser.Platforms[i].Headers.Length; j++)
							{
								
								if(!geoParser.Platforms[i].Headers[j].ToUpper().Equals("ID") && 
									!geoParser.Platforms[i].Headers[j].ToUpper().Equals("TITLE") &&
									!geoParser.Platforms[i].Headers[j].ToUpper().Equals("DESCR")) {
									moreNeeded = true;
									break;
								}
							}
						}
						USERINTERACTIONREQUIRED = moreNeeded;
					}

				} 
				// Do not know how to deal with file file
				else 
				{
				
						addMessage("Unknown file type");
						this.ChangeState(States.Failed);
						return;
				
				}
				
				if(this.USERINTERACTIONREQUIRED)
				{
					
					addMessage("more information required");
					// The item is fetched by id, changed and written back with setDownLoadItem, so
					// the pause flag is stored.
					DownLoadItem stored = DownLoadItem.getDownLoadItem(item.id);
					stored.isPaused = true;
					DownLoadItem.setDownLoadItem(item.id, stored);
					
				}
				else
				{
					DownLoadItem stored = DownLoadItem.getDownLoadItem(item.id);
					stored.isPaused = false;
					DownLoadItem.setDownLoadItem(item.id, stored);
				
				}
				

				//stop if the process has been aborted, e.g. from a GUI event.
				if(currentState==States.Aborted)
				{										
					return;
				}

				// This signals end of first pass
				addMessage ("first pass complete");				
				// Stopped marks the end of the first pass, even when the item was just paused for
				// user input.
				this.ChangeState(States.Stopped);
				
			} 
			
			catch(System.Exception e) 
			{
				// An abort after the state is already Aborted or Failed exits quietly. Any other
				// exception, including an abort in another state, is reported and fails the
				// process.
				if(e is System.Threading.ThreadAbortException) 
				{
					if(currentState == States.Aborted || currentState ==States.Failed) return;
				}
				addMessage ("Internal error "+e);
				
				this.ChangeState(States.Failed);
				return;
			}

		}
		
		/// <summary>
		/// For testing purposes.
		/// </summary>
		/// <param name="args">dummy variable</param>
		public static void aMain(String[] args)
		{
			DownLoadItem item = DownLoadItem.getDownLoadItem("GSE100");
			GEOParseProcess test = new GEOParseProcess (item,"GSE100.txt", new ArrayList());
			test.RequestStart();
			// Keeps the calling thread alive while the parse thread works.
			while(true)
			{
				System.Threading.Thread.Sleep(10000);
			}
		}
		
	}
}
