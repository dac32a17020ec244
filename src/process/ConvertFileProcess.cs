/*
 * Runs doAnalysis on the process's own thread, which ProcessState starts when the state moves to
 * Running. The item's "type" meta entry is read first, and any value other than "unknown" marks
 * the item CONVERTED without parsing. Otherwise the file is parsed, and the first non-empty kind
 * among datasets, samples and platforms becomes the new type. Each outcome is written back with
 * setDownLoadItem before the process reports completion.
 */
using System;
using System.Threading;
using com.elvanex.geo;
using System.Collections;

namespace com.elvanex.process
{
	/// <summary>
	/// Reads a file of unknown kind and registers its type (dataset, sample or platform), so the
	/// queue can parse it; a file of none of these kinds pauses its item for the import wizard.
	/// </summary>
	public class ConvertFileProcess : ProcessState
	{
		private DownLoadItem item;
		private String fileName;

		public ConvertFileProcess(DownLoadItem item, String fileName) {
			this.item = item;
			this.fileName = fileName;
			Id = "CONVERTPROCESS";
			DisplayName = "Converts to Soft File";
			// The thread is created but not started here; ChangeState(Running) starts it.
			AssociatedThread = new Thread(new ThreadStart(doAnalysis));
			AssociatedThread.Name = "ConvertLoadThread";
		}

		protected bool appearsToBeTxt() {
			return true;
		}
		public void doAnalysis() {
			try {
				DownLoadItem localData = DownLoadItem.getDownLoadItem(item.id);
				DictionaryEntry [] types = DownLoadItem.getMetaInformation(item.id,"type");
				if (types != null && types.Length > 0)
				{
					// Only the first "type" entry is checked.
					if (!types[0].Value.ToString().Equals("unknown"))
					{	// already done: stored as CONVERTED without parsing the file again
						localData.dstate = DownLoadState.CONVERTED;
						DownLoadItem.setDownLoadItem(localData.id, localData);
						if (this.currentState == States.Aborted)
							return;
						addMessage("complete");
						ChangeState(States.Stopped);
						return;
					}
				}
				GEOParser parser = new GEOParser(fileName, false);
				if (parser.Datasets.Length > 0) {
					DictionaryEntry de = new DictionaryEntry("type", "dataset");
					// Old type entries are removed first so that a single entry remains.
					DownLoadItem.removeAllMetaInformation(localData.id, "type");
					DownLoadItem.setMetaInformation(localData.id, de);
					localData.dstate = DownLoadState.CONVERTED;
					DownLoadItem.setDownLoadItem(localData.id, localData);
				}
				else if (parser.Samples.Length > 0) {
					DictionaryEntry de = new DictionaryEntry("type", "sample");
					DownLoadItem.removeAllMetaInformation(localData.id, "type");
					DownLoadItem.setMetaInformation(localData.id, de);
					localData.dstate = DownLoadState.CONVERTED;
					DownLoadItem.setDownLoadItem(localData.id, localData);
				}
				else if (parser.Platforms.Length > 0) {
					DictionaryEntry de = new DictionaryEntry("type", "platform");
					DownLoadItem.removeAllMetaInformation(localData.id, "type");
					DownLoadItem.setMetaInformation(localData.id, de);
					localData.dstate = DownLoadState.CONVERTED;
					DownLoadItem.setDownLoadItem(localData.id, localData);
				}
				else if (appearsToBeTxt())
				{
					localData.isPaused = true;
					DownLoadItem.setDownLoadItem(localData.id, localData);
				}
				else {
					localData.dstate = DownLoadState.FAILED;
					addMessage("Unknown format");
					DownLoadItem.setDownLoadItem(localData.id, localData);
				}
				// An aborted run keeps its stored result but adds no message and leaves the state
				// alone.
				if (this.currentState == States.Aborted)
					return;
				addMessage("complete");
				ChangeState(States.Stopped);
			} catch (Exception e) {
				// An abort requested through ChangeState(Aborted) or ChangeState(Failed) lands
				// here as a ThreadAbortException. It is swallowed when the state already shows
				// Aborted or Failed; any other error is logged and marks the process Failed.
				if (e is ThreadAbortException)
					if (currentState == States.Aborted || currentState == States.Failed)
						return;
				addMessage("Internal error " + e);
				ChangeState(States.Failed);
			}
		}
	}
}
