/*
 * Loads the chosen sample columns of a parsed series family file into the database through one
 * pooled connection. The "header" meta entries are first matched against each sample's headers,
 * which gives three index-aligned lists: samples, column indexes and database identifiers. Earlier
 * rows of every chosen sample are then deleted in one pass. Each sample is written to dump files
 * and read in. The process ends Stopped on success and Failed on an error or when no column was
 * chosen, and it returns early, with no state change, when it sees Aborted.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using com.elvanex.process;
using com.elvanex.util;
namespace com.elvanex.geo
{
	public partial class DataLoaderProcess
	{
		/// <summary>
		/// Loads the samples of a series family file. Each sample's columns come from the "header"
		/// meta entries ("sample id TAB column"); a sample with none is skipped. The series' earlier
		/// rows are removed for every sample before any is loaded, then each sample is dumped to
		/// "id_libraryinfo.txt", "id_groups.txt" and "id_results.txt" in the working folder and
		/// bulk copied.
		/// </summary>
		public void loadSample()
		{
			// Set back to null once checked in, so the catch block checks in a connection only
			// while one is still held.
			SqlConnection con = null;
			try {
				addMessage("started series load");
				GEOParser parser = new GEOParser(fileName);
				addMessage("file (re)parsed");
				// This abort check comes after parsing and before any database work, so an abort
				// here leaves the database untouched.
				if (currentState == States.Aborted) {
					return;
				}
				DictionaryEntry[] de = DownLoadItem.getMetaInformation(id, "header");
				addMessage("retrieved meta information");
				GEOSeries series = parser.Series[0];

				ArrayList samples = new ArrayList();
				ArrayList sampleHeaders = new ArrayList();
				ArrayList tagTypes = new ArrayList();
				foreach (GEOSample sample in parser.Samples) {
					ArrayList cols = new ArrayList();
					for (int i=0;i<de.Length;i++) {
						// The column name is taken from the last part, and the entry counts only
						// if it has exactly two parts and the sample id matches. For example,
						// "GSM1\tVALUE" against headers {ID_REF, VALUE} gives column 1.
						// "GSM1\tID_REF" gives 0, and an unknown name gives -1, and the test col >
						// 0 drops both.
						string[] parts = de[i].Value.ToString().Split('\t');
						int col = Array.IndexOf(sample.Headers, parts[parts.Length-1]);
						if (parts.Length == 2 && parts[0].Equals(sample.Id) && col > 0) {cols.Add(col);}
					}
					// A sample with no matched column is skipped before its species and database
					// identifiers are looked up.
					if (cols.Count == 0) {continue;}
					string species = DatabasePool.getSpeciesIdentifier(sample.Organism);
					samples.Add(sample);
					// samples[i], sampleHeaders[i] and tagTypes[i] always describe the same
					// sample, because all three are added together here.
					sampleHeaders.Add((int[])cols.ToArray(typeof(int)));
					tagTypes.Add(DatabasePool.getDatabaseIdentifier(sample.Platform_id,species));
				}
				if (samples.Count == 0) {
					addMessage("No sample columns chosen");
					ChangeState(States.Failed);
					return;
				}

				con = DatabasePool.checkOut();
				// Every deletion finishes before the first load, so a failed delete throws before
				// any sample is bulk copied.
				for (int i=0;i<samples.Count;i++) {
					if (!DeleteResults(series.Id,(GEOSample)samples[i],(string)tagTypes[i],(int[])sampleHeaders[i],con)) {
						throw new Exception("unable to remove earlier results of "+((GEOSample)samples[i]).Id);
					}
				}
				for (int i=0;i<samples.Count;i++) {
					if (currentState == States.Aborted) {
						return;
					}
					GEOSample sample = (GEOSample)samples[i];
					int[] headers = (int[])sampleHeaders[i];
					string[] dumps = {sample.Id+"_libraryinfo.txt", sample.Id+"_groups.txt", sample.Id+"_results.txt"};
					foreach (string dump in dumps) {
						// The names are relative, so the dumps go in the current working folder,
						// and files left there by an earlier run are removed before new ones are
						// written.
						if (File.Exists(dump)) {File.Delete(dump);}
					}
					// Repeated row names only add a message and do not stop the load.
					if (CheckForDuplicates(sample.RowNames)) {
						addMessage("repeated row names in "+sample.Id+", the first of each is loaded");
					}
					addMessage("bcp-ing "+sample.Id);
					// The || chain short-circuits, so each step runs only if the one before it
					// succeeded. When a step fails, the throw skips the deletion loop and that
					// sample's dumps stay on disk.
					if (!DumpLibraryInfo(dumps[0],sample,headers,(string)tagTypes[i],con)
						|| !DumpGroup(dumps[1],series.Id,series.Title,(string)tagTypes[i],sample,con)
						|| !DumpResults(dumps[2],sample,headers,sample.RowNames,con)
						|| !ReadIn(sample,con)) {
						throw new Exception("unable to load "+sample.Id);
					}
					foreach (string dump in dumps) {
						try {File.Delete(dump);} catch (Exception e) {addMessage("Unable to delete "+dump);}
					}
				}
				DatabasePool.checkIn(con);
				con = null;
				addMessage("finished load");
				// The source file is deleted only after every sample has loaded. A failure
				// anywhere before this point leaves it in place.
				try {File.Delete(fileName);} catch (Exception e) {addMessage("Unable to delete GEO file "+fileName);}
				foreach (string tagType in tagTypes) {
					checkPaths(tagType);
				}
				ChangeState(States.Stopped);
			} catch (Exception e) {
				DatabasePool.checkIn(con);
				// A thread abort that follows a requested abort ends quietly and keeps the Aborted
				// state. Any other exception is logged and ends Failed.
				if (e is System.Threading.ThreadAbortException && currentState == States.Aborted) {return;}
				addMessage("Internal error "+e.Message);
				ChangeState(States.Failed);
			}
		}
	}
}
