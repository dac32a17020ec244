namespace com.elvanex.util
{
	/// <summary>
	/// How accessions of an annotation database are rewritten before loading (see
	/// DataLoaderProcess.parseAcc). A null string means no rule, a MaxLength of 1 or less no limit.
	/// </summary>
	public class DBRULES
	{
		public string RemovePrefix;
		public string AddPrefix;
		public string RemovePostfix;
		public string AddPostfix;
		public bool IsNumeric;
		public int MaxLength;
	}
}
