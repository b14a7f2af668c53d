/*
 * Orders SortableItem values by the unsigned key from GetKey, negating the result when the stored
 * order is descending.
 */
using System.Collections.Generic;
using System.Windows.Forms;

internal partial class KeySortComparer : IComparer<SortableItem>
{
	internal KeySortComparer()
	{
		ResetState();
		iy(this);
		// Descending is the default, so items with larger keys come first.
		sortOrder = SortOrder.Descending;
	}

	public int Compare(SortableItem x, SortableItem y)
	{
		int result;
		if (GetSortKey(x) < GetSortKey(y))
		{
			result = -1;
		}
		else if (GetSortKey(x) > GetSortKey(y))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}

		if (sortOrder == SortOrder.Ascending)
		{
			return result;
		}
		if (sortOrder == SortOrder.Descending)
		{
			return -result;
		}
		// Any other order, such as SortOrder.None, treats every pair as equal.
		return 0;
	}

	internal static void ResetState()
	{
		Diagnostics.Instance.Reset();
	}

	internal static uint GetSortKey(object item)
	{
		return ((SortableItem)item).GetKey();
	}

	private SortOrder sortOrder;
}
