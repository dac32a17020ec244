namespace GEOParser
{
	/// <summary>
	/// Describes a group change along with its reason.
	/// </summary>
	public class GroupChanged
	{

		public string    GroupName;
		public int	     GroupCount;
		public string    GroupDescription;
		public ChangeReason Reason;
		public GroupChanged( ){
		}
	
	}
}
