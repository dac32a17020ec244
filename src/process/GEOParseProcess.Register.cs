using System;
using System.Collections;
using System.IO;
using com.elvanex.geo;
namespace com.elvanex.process
{
	public partial class GEOParseProcess
	{
		/// <summary>
		/// Queues a platform as an item of its own (meta "type" "platform") through the consumers.
		/// Without a file it is downloaded from GEO; with one it joins the queue as DOWNLOADED with
		/// its own copy of the file, since the series' item deletes its file when it completes. A
		/// consumer refuses an id that is already queued.
		/// </summary>
		protected void registerPlatform(string platformId, string fileName)
		{
			DownLoadItem dli = new DownLoadItem();
			dli.id = platformId;
			ArrayList meta = new ArrayList();
			meta.Add(new DictionaryEntry("type", "platform"));
			if (fileName == null)
			{
				dli.dstate = DownLoadState.NONE;
				meta.Add(new DictionaryEntry("url", GEODEFAULTS.GetUrl(platformId)));
			}
			else
			{
				dli.dstate = DownLoadState.DOWNLOADED;
				dli.extraInfo = GEODEFAULTS.GetTempFile(platformId);
				File.Copy(fileName, dli.extraInfo);
			}
			DictionaryEntry[] metaInfo = (DictionaryEntry[])meta.ToArray(typeof(DictionaryEntry));
			bool queued = false;
			foreach (IDataItemConsumer consumer in IDataItemConsumerList)
			{
				if (consumer.ConsumeDataItem(dli, metaInfo))
					queued = true;
			}
			if (queued)
				addMessage("queued platform " + platformId);
			else if (fileName != null)
				File.Delete(dli.extraInfo);
		}
	}
}
