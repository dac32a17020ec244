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

			DatabaseInformation ex = (DatabaseInformation)obj;

			if (!String.Equals(Id, ex.Id))
			{
				return false;
			}

			if (!String.Equals(DefaultLink, ex.DefaultLink))
			{
				return false;
			}

			if (!String.Equals(Description, ex.Description))
			{
				return false;
			}

			if (!String.Equals(Species, ex.Species))
			{
				return false;
			}

			if (!String.Equals(UrlParts[0], ex.UrlParts[0]))
			{
				return false;
			}

			if (!String.Equals(UrlParts[1], ex.UrlParts[1]))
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

			if (Alias.Length!=ex.Alias.Length)
			{
				return false;
			}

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
