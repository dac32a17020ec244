namespace com.elvanex.array
{
	/// <summary>
	/// The anchoring enzyme of a SAGE library's tags.
	/// </summary>
	public enum SAGEPROBETYPE { NlaIII, Sau3A, Other };
}
