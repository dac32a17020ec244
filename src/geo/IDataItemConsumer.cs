using System.Collections;

namespace com.elvanex.geo
{
	/// <summary>
	/// Takes items into the download queue (DownloadPanel).
	/// </summary>
	public interface IDataItemConsumer
	{
		/// <summary>
		/// The queued items by id.
		/// </summary>
		Hashtable getDataItems();

		/// <summary>
		/// Queues the item with its meta information; false when it cannot be queued.
		/// </summary>
		bool ConsumeDataItem(DownLoadItem item, DictionaryEntry[] metaInfo);
	}
}
