using System;
using System.Collections;

namespace com.elvanex.geo
{
    public class GEOSubset
    {
		/// <summary>
		/// GEO Pointer Id
		/// </summary>
		public string	Id;
		/// <summary>
		/// Data Set Id
		/// </summary>
		public string DatasetId;
		/// <summary>
		/// Desc;
		/// </summary>
		public string Description;
		public string[] SampleIds;
		public string Type;
		public string Title;
		
    }

	/// <summary>
	/// These fields hide the base fields of the same names. getSubset copies from the hidden ones,
	/// so values set through a GEOSubset reference are ignored.
	/// </summary>
	public class ParsedGEOSubset : GEOSubset
	{

		/// <summary>
		/// GEO Pointer Id
		/// </summary>
		public string	Id;
		/// <summary>
		/// Data Set Id
		/// </summary>
		public string DatasetId;
		/// <summary>
		/// Desc;
		/// </summary>
		public string Description;
		public string Type;
		public string Title;
		public string SampleLine;
		public ParsedGEOSubset() : base()
		{

		}

		/// <summary>
		/// Title falls back to Description when absent.
		/// </summary>
		public GEOSubset getSubset()
		{
			GEOSubset s = new GEOSubset();
			if(Title == null)
				s.Title = Description;
			else
				s.Title = Title;
			s.DatasetId = this.DatasetId;
			s.Description = this.Description;
			s.Id = this.Id;
			s.Type = Type;
			ArrayList l = new ArrayList();
			// A missing sample line leaves SampleIds null. "GSM1, GSM2" gives two trimmed ids.
			if(SampleLine != null)
			{
				foreach(string sample in SampleLine.Split(','))
				{
					l.Add(sample.Trim());
				}
				s.SampleIds = new string[l.Count];
				Array.Copy(l.ToArray(),0,s.SampleIds,0,s.SampleIds.Length);
			}
			return s;
		}

	}
}
