/*
 * Orders tree nodes by Text using an ordinal, case-sensitive comparison of character codes, so "Z"
 * (90) sorts before "a" (97).
 */
using System.Collections;
using System.Windows.Forms;

namespace DeviceDatabase
{
	internal class TreeNodeSorter : IComparer
	{
		#region public メソッド

		public int Compare(object x, object y)
		{
			TreeNode nx = (TreeNode)x, ny = (TreeNode)y;
			return string.CompareOrdinal(nx.Text, ny.Text);
		}

		#endregion
	}
}
