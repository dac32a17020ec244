/*
 * ParsedGEOPlatform gathers a platform's fields in growable ArrayLists while parsing, and
 * getPlatform copies them into a new GEOPlatform with fixed-size arrays. String rows from DataList
 * go into a rectangular grid with one column per header. Each LibraryInfoList string is split into
 * a header description and optional pre and post URL values that follow LINK_PRE and LINK_POST
 * markers. The Id is upper-cased on the way. The lists must be filled before getPlatform is
 * called, and each call builds a fresh GEOPlatform.
 */
using System;
using System.Collections;

namespace com.elvanex.geo
{
    public class GEOPlatform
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
		/// Organism
		/// </summary>
		public string Organism;
		/// <summary>
		/// Description;
		/// </summary>
		public string[] Descriptions;
		/// <summary>
		/// Preurls, Posturls and HasUrls run parallel to HeaderDescriptions. Where HasUrls[i] is
		/// false, Preurls[i] and Posturls[i] stay null.
		/// </summary>
		public string[] Preurls;
		public string[] Posturls;
		public bool[] HasUrls;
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
		/// <summary>
		/// Key/value entries copied from ParsedGEOPlatform.BagList.
		/// </summary>
		public System.Collections.DictionaryEntry[]		Bag;

		/// <summary>
		/// getPlatform fills SampleIds but leaves Samples null.
		/// </summary>
		public string[] SampleIds;
		public GEOSample[] Samples;

		public string[] Headers;
		public string[] HeaderDescriptions;

		/// <summary>
		/// Indexed [row, column], with as many columns as Headers has entries.
		/// </summary>
		public string[,] Data;
    }

	public class ParsedGEOPlatform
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
		/// Organism
		/// </summary>
		public string Organism;
		/// <summary>
		/// Description;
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

		public  ArrayList		BagList = new ArrayList(); //<DictionaryEntry>

		public ArrayList SampleList = new ArrayList();

		public ArrayList HeaderList = new ArrayList();
		public ArrayList LibraryInfoList = new ArrayList(); 

		public ArrayList DataList = new ArrayList();

		public GEOPlatform getPlatform()
		{
			GEOPlatform p = new GEOPlatform();
			p.Author = this.Author;
			p.Bag = new DictionaryEntry[BagList.Count];
			// Array.Copy unboxes each item, so anything in BagList that is not a DictionaryEntry
			// makes it throw InvalidCastException.
			Array.Copy(BagList.ToArray(),0,p.Bag,0,p.Bag.Length);

			// The width comes from the header count. A row longer than that throws
			// IndexOutOfRangeException, and a shorter row leaves its trailing cells null.
			p.Data = new string[DataList.Count,HeaderList.Count];
			for(int i = 0;i<DataList.Count;i++)
			{
				string[] row = (string[])DataList[i];
				for(int j = 0;j<row.Length;j++)
				{
					p.Data[i,j] = row[j];
				}
			}

			p.Descriptions = new string[this.DescriptionList.Count];
			Array.Copy(this.DescriptionList.ToArray(),0,p.Descriptions,0,p.Descriptions.Length);
			//header descriptions and post urls, pre urls
			p.HeaderDescriptions = new string[LibraryInfoList.Count];
			p.Posturls = new string[LibraryInfoList.Count];
			p.Preurls  = new string[LibraryInfoList.Count];
			p.HasUrls  = new bool[LibraryInfoList.Count];
			for(int i = 0;i<LibraryInfoList.Count;i++)
			{
				string info = (string)LibraryInfoList[i];
				// Example: for Gene LINK_PRE:"pre" LINK_POST:"post", the description becomes "Gene
				// " (trailing space kept), Preurls gets pre and Posturls gets post.
				int preIndex = info.IndexOf("LINK_PRE");
				int postIndex = info.IndexOf("LINK_POST");
				if(preIndex == -1 && postIndex == -1)
				{
					p.HasUrls[i] = false;
					p.HeaderDescriptions[i] = info;

				}
				else
				{
					p.HasUrls[i] = true;
					// Start at empty so that a marker without a quoted value gives "" rather than
					// null.
					p.Posturls[i] = "";
					p.Preurls[i] = "";
					// The description is the text before whichever marker appears first.
					if(preIndex == -1)
					{
						p.HeaderDescriptions[i] = info.Substring(0,postIndex);
					}
					else if(postIndex == -1)
					{
						p.HeaderDescriptions[i] = info.Substring(0,preIndex);
					}
					else if (postIndex < preIndex)
					{
						p.HeaderDescriptions[i] = info.Substring(0,postIndex);
					}
					else  // postIndex > preIndex
					{
						p.HeaderDescriptions[i] = info.Substring(0, preIndex);
					}

					//get the pre
					if(preIndex != -1)
					{
						string pre   = info.Substring(preIndex);
						// Only the first quoted pair after the marker is taken.
						int start = pre.IndexOf('"');
						int end = pre.IndexOf('"',start + 1);
						if(start != -1 && end != -1)
						{
							// The length excludes both quotes. In LINK_PRE:"pre", start is 9 and
							// end is 13, so len is 3.
							int len = end - start - 1;
							p.Preurls[i] = pre.Substring(start + 1,len);
						}
					}
					//get the post
					if(postIndex != -1)
					{
						string post = info.Substring(postIndex);
						int start2 = post.IndexOf('"');
						int end2   = post.IndexOf('"',start2 + 1);
						if(start2 != -1 && end2 != -1)
						{
							int len = end2 - start2 - 1;
							p.Posturls[i] = post.Substring(start2 + 1 , len);
						}
					}
					
				}

			}

			p.Headers = new string[HeaderList.Count];
			Array.Copy(HeaderList.ToArray(),0,p.Headers,0,p.Headers.Length);

			// Id must be non-null here, or ToUpper throws.
			p.Id = this.Id.ToUpper();
			p.Keywords = new string[KeywordList.Count];
			Array.Copy(KeywordList.ToArray(),0,p.Keywords,0,p.Keywords.Length);

			p.Organism = this.Organism;
			p.Pubmed_id = this.Pubmed_id;

			p.SampleIds = new string[SampleList.Count];
			Array.Copy(SampleList.ToArray(),0,p.SampleIds,0,p.SampleIds.Length);

			p.Title = this.Title;
			p.Type = this.Type;
			p.Web_link = this.Web_link;

			return p;
		}

	}
}
