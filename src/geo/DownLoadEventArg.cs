/*
 * Pairs a DownLoadItem with a MODE value (0, 1 or 2) for handlers of the DownLoadEventHandler
 * delegate.
 */
namespace com.elvanex.geo
{
	public delegate void DownLoadEventHandler(object sender, DownLoadEventArg arg);

	public class DownLoadEventArg
	{
		public DownLoadItem Item;
		public MODE CHANGETYPE;
		public enum MODE:int {PLATFORM=0,DATA=1,BOTH=2};
		public DownLoadEventArg(DownLoadItem item,MODE mode)
		{
			Item=item;
			CHANGETYPE=mode;
		}
	}
}
