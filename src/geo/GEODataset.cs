/*
 * Holds the final array-based form of a GEO dataset, as filled by ParsedGEODataset.getDataset,
 * with a read-only display label derived from ArrayType.
 */
using com.elvanex.array;
namespace com.elvanex.geo
{
public class GEODataset
{
    /// <summary>
    /// UNKNOWN and any SampleType value not listed here read as "unknown".
    /// </summary>
    public string ArrayLabel
    {
        get {
            if (ArrayType == SampleType.DUAL_CHANNEL)
                return "Dual channel";
            if (ArrayType == SampleType.SAGE)
                return "SAGE";
            if (ArrayType == SampleType.SINGLE_CHANNEL)
                return "Single channel";
            return "unknown";
        }
    }
    /// <summary>
    /// Accession Id of the dataset
    /// </summary>
    public string Id;
    public string Completeness;
    public string Description;
    /// <summary>
    /// Type of dataSet - derived from ArrayTypeLabel
    /// </summary>
    public SampleType ArrayType;
    public int MaximumProbes;
    public string Order;
    public string Organism;
    public string PlatformId;
    public string UpdateDate;
    public string ValueType;
    public string SeriesId;
    /// <summary>
    /// Name of the dataSet.
    /// </summary>
    public string Title;
    public int TotalSamples;
    public string[] SubsetIds;
    public string[] Headers;
    public string[] Libraries;
    public string[] RowNames;
    public string[] Annotations;
    /// <summary>
    /// The first index is the position within one parsed data entry, and the second is the entry
    /// index. getDataset stores NaN values as 0.
    /// </summary>
    public double[,] Data;
    /// <summary>
    /// Stays NlaIII unless getDataset finds a SAGE platform and sets it.
    /// </summary>
    public SAGEPROBETYPE ProbType = SAGEPROBETYPE.NlaIII;
    public GEODataset()
    {
    }
}
}
