/*
 * ParsedGEOSample gathers a sample's fields while parsing, and getSample turns them into a
 * GEOSample. The array-type text is matched by prefix to SampleType. Parsed rows of doubles are
 * transposed into a [column, row] grid, and the lists are copied into arrays. Only the first
 * collected series id is kept. getSample does not fill Series or Platform.
 */
using System;
using System.Collections;

namespace com.elvanex.geo
{
    /// <summary>
    /// The kind of array a sample or dataset was measured on.
    /// </summary>
    public enum SampleType { UNKNOWN, SINGLE_CHANNEL, DUAL_CHANNEL, SAGE };

    public class GEOSample
    {
		/// <summary>
		/// GEO Accession Number
		/// </summary>
		public string Id;
		/// <summary>
		/// Stays UNKNOWN unless getSample finds a known prefix.
		/// </summary>
		public SampleType ArrayType = SampleType.UNKNOWN;
		public string Title;
		/// <summary>
		/// Organism
		/// </summary>
		public string Organism = "unknown";
		/// <summary>
		/// Desc;
		/// </summary>
		public string[] RowNames;
		public string[]	 Description;
		public string    Target_source;
		public string    Target_source2;
		public string    Platform_id;
		public string    Anchor;
		public int		 Tag_count;
		public string    Lot_batch;
		/// <summary>
		/// keywords
		/// </summary>
		public string[] Keywords;
		/// <summary>
		/// Author
		/// </summary>
		public string Author;
		/// <summary>
		/// PubmedId
		/// </summary>
		public string Pubmed_id;
		/// <summary>
		/// Web Link url
		/// </summary>
		public string Web_link;
		public System.Collections.DictionaryEntry[] Bag;

		public string[] Headers;
		 public string[] LibraryInfo;

		/// <summary>
		/// Set to the first entry of the parsed SeriesId list, or left null when that list is
		/// empty.
		/// </summary>
		public string SeriesId;
		public GEOSeries Series;
		public GEOPlatform Platform;

		/// <summary>
		/// Indexed [column, row]: the first index picks a value's position within a parsed row, the
		/// second picks the row.
		/// </summary>
		public double[,] data;
    }

	public class ParsedGEOSample 
	{

		/// <summary>
		/// GEO Accession Number
		/// </summary>
		public string Id;
		public string ArrayType;
		public string Title;
		/// <summary>
		/// Organism
		/// </summary>
		public string Organism;
		/// <summary>
		/// Desc;
		/// </summary>
		public ArrayList rowNames = new ArrayList();
		public ArrayList DescriptionList = new ArrayList();
		public string    Target_source;
		public string    Target_source2;
		public string    Platform_id;
		public string    Anchor;
		public int		 Tag_count;
		public string    Lot_batch;
		/// <summary>
		/// keywords
		/// </summary>
		public ArrayList KeywordList = new ArrayList();

		/// <summary>
		/// Author
		/// </summary>
		public string Author;
		/// <summary>
		/// PubmedId
		/// </summary>
		public string Pubmed_id;
		/// <summary>
		/// Web Link url
		/// </summary>
		public string Web_link;


		public ArrayList BagList = new ArrayList(); //<DictionaryEntry>


		public ArrayList headerList = new ArrayList();
		public ArrayList libraryInfoList = new ArrayList();


		public ArrayList SeriesId     = new ArrayList();



		public ArrayList data = new ArrayList();//<double[]>; converted to a 2d array when making the true sample

		public GEOSample getSample()
		{
			GEOSample s = new GEOSample();
			s.Anchor = this.Anchor;
			// ArrayType must be non-null. The match is a case-sensitive prefix, so "single channel
			// cDNA" gives SINGLE_CHANNEL while "Single channel" falls through to UNKNOWN.
			if(ArrayType.StartsWith("single channel"))
			{
				s.ArrayType = SampleType.SINGLE_CHANNEL;
			}
			else if (ArrayType.StartsWith("dual channel"))
			{
				s.ArrayType = SampleType.DUAL_CHANNEL;
			}
			else if	(ArrayType.StartsWith("sage"))
			{
				s.ArrayType = SampleType.SAGE;
			}
			else
			{
				s.ArrayType = SampleType.UNKNOWN;
			}
			s.Author = this.Author;
			s.Bag = new DictionaryEntry[BagList.Count];
			Array.Copy(BagList.ToArray(),0,s.Bag,0,s.Bag.Length);

			//clean it up conversion
			if(this.data != null && this.data.Count != 0)
			{
				// If no rows were parsed, this block is skipped and s.data stays null.
				double[] row = (double[])this.data[0];
				// The first row sets the width. Example: three rows of two values give
				// s.data[2,3], and arr[1] of the third row lands in s.data[1,2]. A longer later
				// row throws IndexOutOfRangeException, and a shorter one leaves zeros.
				s.data = new double[row.Length,this.data.Count];
				int i = 0;
				foreach(double[] arr in this.data)
				{
					for(int j = 0;j<arr.Length;j++)
					{
						s.data[j,i] = arr[j];
					}
					i++;
			
				}
			}
			s.Description = new string[this.DescriptionList.Count];
			Array.Copy(this.DescriptionList.ToArray(),0,s.Description,0,s.Description.Length);
			s.Headers = new string[headerList.Count];
			Array.Copy(this.headerList.ToArray(),0,s.Headers,0,s.Headers.Length);
			s.Id = Id;
			s.Keywords = new string[KeywordList.Count];
			Array.Copy(this.KeywordList.ToArray(),0,s.Keywords,0,s.Keywords.Length);
			s.LibraryInfo = new string[libraryInfoList.Count];
			Array.Copy(this.libraryInfoList.ToArray(),0,s.LibraryInfo,0,s.LibraryInfo.Length);
			s.Lot_batch = Lot_batch;
			// Copied even when null, which replaces GEOSample's "unknown" default.
			s.Organism = Organism;
			s.Platform_id = this.Platform_id;
			s.Pubmed_id = this.Pubmed_id;
			s.RowNames = new string[this.rowNames.Count];
			Array.Copy(this.rowNames.ToArray(),0,s.RowNames,0,s.RowNames.Length);
			// Any series ids after the first are dropped.
			if(SeriesId.Count > 0)
				s.SeriesId = SeriesId[0].ToString();
			s.Tag_count = this.Tag_count;
			s.Target_source = this.Target_source;
			s.Target_source2 = this.Target_source2;
			s.Title = Title;
			s.Web_link = Web_link;
			return s;
		}

	}
}
