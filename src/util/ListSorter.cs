namespace com.elvanex.util {
	using System;
	using System.Windows.Forms;
	using System.Collections;
	/// <summary>
	/// Implements the manual sorting of items by columns.
	/// </summary>
	public class ListSorter : IComparer {
		private int ColumnToSort;
		private SortOrder OrderOfSort;
		private CaseInsensitiveComparer ObjectCompare;
		public bool IsNumeric = false;
		/// <summary>
		/// Order starts as None, and text comparisons then return 0 for every pair until Order is
		/// set.
		/// </summary>
		public ListSorter() {
			ColumnToSort = 0;
			OrderOfSort = SortOrder.None;
			ObjectCompare = new CaseInsensitiveComparer();
		}
		// This method is inherited from the IComparer interface.
		// It compares the two objects passed using a case
		// insensitive comparison.
		public int Compare(object x, object y) {
			// Any failure, such as a non-ListViewItem argument or a missing subitem, counts as
			// equal. The sort therefore never throws from here.
			try {
				int compareResult;
				ListViewItem l_x, l_y;
				// Cast the objects to be compared to ListViewItem objects.
				l_x = (ListViewItem) x;
				l_y = (ListViewItem) y;
				// Numeric mode compares whole integers parsed from the column text. A value that
				// does not parse makes the pair compare equal.
				if (this.IsNumeric) {
					try {
						int x2 = int.Parse(l_x.SubItems[ColumnToSort].Text);
						int y2 = int.Parse(l_y.SubItems[ColumnToSort].Text);
						if (OrderOfSort == SortOrder.Ascending)
							return x2 - y2;
						else
							return y2 - x2;
					} catch (Exception) {
						return 0;
					}
				}
				// Compare the two items.
				compareResult = ObjectCompare.Compare(l_x.SubItems[ColumnToSort].Text,l_y.SubItems[ColumnToSort].Text);
				// Calculate correct return value based on object comparison.
				if (OrderOfSort == SortOrder.Ascending) {
					// Ascending sort is selected, return normal result of compare operation
					return compareResult;
				} else if (OrderOfSort == SortOrder.Descending) {
					// Descending sort is selected, return negative result of compare operation
					return (-compareResult);
				} else {
					// Return '0' to indicate they are equal
					return 0;
				}
			} catch (Exception) {
				return 0;
			}
		}
		/// <value>
		/// Gets or sets the number of the column to which to 
		/// apply the sorting operation (Defaults to '0').
		/// </value>
		public int SortColumn {
			set {
				ColumnToSort = value;
			}
			get {
				return ColumnToSort;
			}
		}
		/// <value>
		/// Gets or sets the order of sorting to apply 
		/// (for example, 'Ascending' or 'Descending').
		/// </value>
		public SortOrder Order {
			set {
				OrderOfSort = value;
			}
			get {
				return OrderOfSort;
			}
		}
	}
}
