namespace com.elvanex.geo
{
	public partial class PlatformEditPanel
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
}
