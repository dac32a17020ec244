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
		/// Compares every field in order and returns false at the first difference; a null string
		/// equals only null. A UrlParts array shorter than two throws instead of comparing.
		/// </summary>
		public override bool Equals(Object obj)
		{
			if (!(obj is DatabaseInformation))
			{
				return false;
			}

			DatabaseInformation other = (DatabaseInformation)obj;

			if (!String.Equals(Id, other.Id))
			{
				return false;
			}

			if (!String.Equals(DefaultLink, other.DefaultLink))
			{
				return false;
			}

			if (!String.Equals(Description, other.Description))
			{
				return false;
			}

			if (!String.Equals(Species, other.Species))
			{
				return false;
			}

			if (!String.Equals(UrlParts[0], other.UrlParts[0]))
			{
				return false;
			}

			if (!String.Equals(UrlParts[1], other.UrlParts[1]))
			{
				return false;
			}

			if (Links.Length!=other.Links.Length)
			{
				return false;
			}

			for (int i=0;i<Links.Length;i++)
			{
				if (!Links[i].Equals(other.Links[i]))
				{
					return false;
				}
			}

			if (Alias.Length!=other.Alias.Length)
			{
				return false;
			}

			for (int i=0;i<Alias.Length;i++)
			{
				if (!Alias[i].Equals(other.Alias[i]))
				{
					return false;
				}
			}

			return true;
		}
	}
}
