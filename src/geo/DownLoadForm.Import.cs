using System.Collections;
using System.IO;
using System.Windows.Forms;
namespace com.elvanex.geo
{
	public partial class DownLoadForm
	{
		/// <summary>
		/// File > Import...: the chosen file joins the download queue as an item named after the
		/// file, of type "unknown", so that ConvertFileProcess registers a SOFT file's type or
		/// leaves any other file paused for the import wizard.
		/// </summary>
		private void importMenu_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			if (ofd.ShowDialog(this) != DialogResult.OK)
				return;
			DownLoadItem dli = new DownLoadItem();
			dli.id = Path.GetFileName(ofd.FileName);
			downloadPanel1.ConsumeDataItem(dli, new DictionaryEntry[] {
				new DictionaryEntry("url", "file://" + ofd.FileName),
				new DictionaryEntry("type", "unknown")});
		}
	}
}
