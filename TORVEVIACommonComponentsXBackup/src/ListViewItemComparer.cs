/*
 * Compares two ListView rows by the text of a single column, in either direction, so a list can be
 * sorted by whichever column is chosen.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace TORVEVIA.CommonComponents.XBackup
{
    /// <summary>
    /// Implements the manual sorting of items by columns.
    /// </summary>
    public class ListViewItemComparer : IComparer
    {
        /// <summary>
        /// Index into SubItems of the column being compared; index 0 is the item's own text, which
        /// is what the parameterless constructor uses.
        /// </summary>
        private int col;

        public SortOrder Order = SortOrder.Ascending;

        /// <summary>
        /// When true the rows compare in ascending text order; when false the two arguments are
        /// swapped, giving descending order.
        /// </summary>
        public bool sort1;
        public ListViewItemComparer()
        {
            col = 0;
        }
        public ListViewItemComparer(int column, bool sort)
        {
            col = column;
            sort1 = sort;
        }

        /// <summary>
        /// The method of comparison of items.
        /// </summary>
        public int Compare(object x, object y)
        {
            // For example, with "a" and "b" in the chosen column, true returns a negative value
            // and false returns a positive one.
            if (sort1)
                return String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
            else
                return String.Compare(((ListViewItem)y).SubItems[col].Text, ((ListViewItem)x).SubItems[col].Text);
        }
    }
}
