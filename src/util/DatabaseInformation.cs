using System;

namespace com.elvanex.util
{
	public class DatabaseInformation
	{

		public string Id;
		public string Description;
		public string Species;
		public string[] Alias;
		public string[] Links;
		public string DefaultLink;
		public string[] UrlParts;

		/// <summary>
		/// Compares every field in order and returns false at the first difference; any null field
		/// or a UrlParts array shorter than two throws instead of comparing.
		/// </summary>
		public bool Equals(Object obj)
		{
			if (!(obj is DatabaseInformation))
			{
				return false;
			}

			DatabaseInformation ex = (DatabaseInformation)obj;

			if (!Id.Equals(ex.Id))
			{
				return false;
			}

			if (!DefaultLink.Equals(ex.DefaultLink))
			{
				return false;
			}

			if (!Description.Equals(ex.Description))
			{
				return false;
			}

			if (!Species.Equals(ex.Species))
			{
				return false;
			}

			if (!UrlParts[0].Equals(ex.UrlParts[0]))
			{
				return false;
			}

			if (!UrlParts[1].Equals(ex.UrlParts[1]))
			{
				return false;
			}

			if (Links.Length!=ex.Links.Length)
			{
				return false;
			}

			for (int i=0;i<Links.Length;i++)
			{
				if (!Links[i].Equals(ex.Links[i]))
				{
					return false;
				}
			}

			// Alias is only checked up to this object's length, so a longer Alias on the other
			// object still counts as equal.
			for (int i=0;i<Alias.Length;i++)
			{
				if (!Alias[i].Equals(ex.Alias[i]))
				{
					return false;
				}
			}

			return true;
		}
	}
}
