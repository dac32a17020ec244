using System;
using System.Collections;

namespace com.elvanex.geo
{
	public class GEOSeries
	{

		/// <summary>
		/// GEO Accession Number
		/// </summary>
		public string   Id;
		/// <summary>
		/// Title
		/// </summary>
		public string   Title;
		/// <summary>
		/// Summary Type;
		/// </summary>
		public string   Type;
		/// <summary>
		/// Desc;
		/// </summary>
		public string[] Description;
		/// <summary>
		/// keywords
		/// </summary>
		public string[] Keyword;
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
		public string[] SampleIds;
		public GEOSample[] Samples;
		public  System.Collections.DictionaryEntry[]		Bag;

	}

	/// <summary>
	/// Collects series fields while parsing; getSeries copies them into fixed arrays.
	/// </summary>
	public class ParsedGEOSeries
	{
		/// <summary>
		/// GEO Accession Number
		/// </summary>
		public string Id;
		/// <summary>
		/// Title
		/// </summary>
		public string Title;
		/// <summary>
		/// Type;
		/// </summary>
		public string Type;
		/// <summary>
		/// Desc;
		/// </summary>
		public ArrayList DescriptionList = new ArrayList();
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


		public ArrayList sampleList = new ArrayList();



		public ArrayList BagList = new ArrayList(); //<DictionaryEntry>

		/// <summary>
		/// Each list becomes a typed array of equal length in insertion order. Sample ids are kept
		/// as strings, and Samples is left null for the caller to fill. The items must be of the
		/// element type or Array.Copy throws.
		/// </summary>
		public GEOSeries getSeries()
		{
			GEOSeries s = new GEOSeries();
			s.Author = Author;
			s.Bag = new DictionaryEntry[BagList.Count];
			Array.Copy(BagList.ToArray(),0,s.Bag,0,s.Bag.Length);
			s.Description = new string[DescriptionList.Count];
			Array.Copy(DescriptionList.ToArray(),0,s.Description,0,s.Description.Length);
			s.Id = Id;
			s.Keyword = new string[KeywordList.Count];
			Array.Copy(KeywordList.ToArray(),0,s.Keyword,0,s.Keyword.Length);
			s.Pubmed_id = Pubmed_id;
			s.Title = Title;
			s.Type = Type;
			s.Web_link = Web_link;
			s.SampleIds = new string[sampleList.Count];
			Array.Copy(sampleList.ToArray(),0,s.SampleIds,0,s.SampleIds.Length);
			return s;
		}
	}
}
