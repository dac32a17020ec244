namespace com.elvanex.geo
{
	/// <summary>
	/// A view that shows descriptions of GEO entries: RetrieveDescriptionProcess hands it each newly
	/// read GEOSeries or GEODataset.
	/// </summary>
	public interface IDataChanged
	{
		void setDescription(string id, object newObj);
	}
}
