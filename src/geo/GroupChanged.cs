/*
 * Carries a group's name, count and description, with a ChangeReason saying why it changed.
 */
namespace com.elvanex.geo
{
	/// <summary>
	/// Why a group changed.
	/// </summary>
	public enum ChangeReason { Added, Removed, Changed };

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
