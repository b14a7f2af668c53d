/*
 * Orders DliItem rows of a list view by one column and a direction, set through SetSortColumn and
 * SetSortOrder and held in fields that Compare reads on every call. Compare first works out an
 * ascending result for the selected column, then negates it for Descending and returns 0 for any
 * other order. Values that can't be read or parsed make the pair compare as equal instead of
 * throwing.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AlnoZa.Utils;
using App.Presets;

namespace ListSorting
{
	class DliItemComparer : IComparer<DliItem>
	{
		private const int ResolutionColumn = 0;
		private const int TitleColumn = 1;
		private const int DurationColumn = 2;
		private const int FormatColumn = 3;
		private const int PublishedColumn = 4;

		/// <summary>
		/// Column -1 matches no case, so every pair compares equal until a column is set.
		/// </summary>
		internal DliItemComparer() {
			SetSortOrder(SortOrder.Ascending);
			SetSortColumn(-1);
		}
		
		private int _SortColumn;

		internal int GetSortColumn() {
			return _SortColumn;
		}

		internal void SetSortColumn(int value) {
			_SortColumn = value;
		}

		private SortOrder _Order;

		internal SortOrder GetSortOrder() {
			return _Order;
		}

		internal void SetSortOrder(SortOrder value) {
			_Order = value;
		}

		#region IComparer<DliItem> Members

		public int Compare(DliItem x, DliItem y)
		{
			int result = 0;
			DliItemInfo xInfo;
			DliItemInfo yInfo;
			
			switch(GetSortColumn()) {
				case TitleColumn:
					// CompareTo may return any magnitude, so the result is reduced to -1, 0 or 1.
					int titleOrder = x.Title.CompareTo(y.Title);
					if(titleOrder < 0)
						result = -1;
					else if(titleOrder > 0)
						result = 1;
					else
						result = 0;
					break;
				case DurationColumn:
					try {
						// For example, "1:05:00" (3900 s) against "0:59:00" (3540 s) gives 1; a
						// parse failure on either side gives 0.
						TimeSpan tx = TimeSpan.Parse(x.Duration);
						TimeSpan ty = TimeSpan.Parse(y.Duration);
						double dtx = tx.TotalSeconds;
						double dty = ty.TotalSeconds;
						if(dtx > dty)
							result = 1;
						else if(dtx < dty)
							result = -1;
						else
							result = 0;
					} catch(Exception) { result = 0; }
					break;
				case ResolutionColumn:
					// Both items need item info; if either lookup fails, the pair is equal.
					if(DownloadItemHelper.TryGetItemInfo(x, out xInfo)) {
						if(DownloadItemHelper.TryGetItemInfo(y, out yInfo)) {
							try { result = xInfo.Id.CompareTo(yInfo.Id); } catch(Exception) { result = 0; }
						} else
							result = 0;
					} else
						result = 0;
					break;
				case FormatColumn:
					if(DownloadItemHelper.TryGetItemInfo(x, out xInfo)) {
						if(DownloadItemHelper.TryGetItemInfo(y, out yInfo)) {
							try {
								// The format column sorts by the byte size of each item's selected
								// format.
								UInt64 fileSize = xInfo.GetSelectedFormat().Size;
								UInt64 prevSize = yInfo.GetSelectedFormat().Size;
								if(fileSize > prevSize)
									result = 1;
								else if(fileSize < prevSize)
									result = -1;
								else
									result = 0;
							} catch(Exception) { result = 0; }
						} else
							result = 0;
					} else
						result = 0;
					break;
				case PublishedColumn:
					if(DownloadItemHelper.TryGetItemInfo(x, out xInfo)) {
						if(DownloadItemHelper.TryGetItemInfo(y, out yInfo)) {
							try {
								result = xInfo.UploadDate.CompareTo(yInfo.UploadDate);
							} catch(Exception) { result = 0; }
						} else
							result = 0;
					} else
						result = 0;
					break;
				default:
					result = 0;
					break;
			}
			
			// The sign flip keeps one ascending result per case for both directions.
			if(GetSortOrder() == SortOrder.Ascending)
				return result;
			else if(GetSortOrder() == SortOrder.Descending)
				return -result;
			else
				return 0;
		}

		#endregion
	}
}
