/*
 * Serializable record of five strings whose ToString shows description, appending name in
 * parentheses when name is non-empty and differs from description.
 */
using System;

namespace com.elvanex.model
{
	[Serializable]
	public class Library
	{
		public String name;
		public String id;
		public String species;
		public String dbname;
		public String description;

		public Library()
		{
		}
		public override String ToString () {
			if (this.name == null || this.name.Length == 0 || this.name.Equals(this.description)) {
				return this.description;
			} else {
				return this.description + "(" + this.name +")";
			}
		}
	}
}
