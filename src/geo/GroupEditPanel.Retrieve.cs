using System.Collections;
using System.Windows.Forms;
namespace com.elvanex.geo
{
	public partial class GroupEditPanel
	{
		// "Retrieve", under the In GEO list
		private void retrieveButton_Click(object sender, System.EventArgs e)
		{
			GEOQueue.QueueSelected(this.DownloadPanel, this.noneRetrievedList);
			resetSelected();
		}

		// "Update", under the Local list
		private void button1_Click(object sender, System.EventArgs e)
		{
			GEOQueue.QueueSelected(this.DownloadPanel, this.retrievedList);
			resetSelected();
		}
	}

	/// <summary>
	/// Queues the accessions selected in a list for download from GEO.
	/// </summary>
	internal class GEOQueue
	{
		public static void QueueSelected(IDataItemConsumer consumer, ListView list)
		{
			if (consumer == null)
				return;
			foreach (ListViewItem item in list.SelectedItems)
			{
				DownLoadItem dli = new DownLoadItem();
				// GEO accessions are upper case; the platforms' Local list shows them as stored, in lower case
				dli.id = item.Text.ToUpper();
				consumer.ConsumeDataItem(dli, new DictionaryEntry[] {
					new DictionaryEntry("url", GEODEFAULTS.GetUrl(dli.id)),
					new DictionaryEntry("type", GEODEFAULTS.GetType(dli.id))});
			}
		}
	}
}
