/*
 * Orders download-list items by one of five keys picked by Stage: id, title, duration, size of the
 * selected format, or upload date. All keys except title and duration come from item info fetched
 * through the download item helper. A failed lookup or an exception while comparing counts the
 * pair as equal. Direction then keeps or negates the raw result, and any other direction makes
 * every pair equal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using AlnoZa.Utils;

namespace DliItemSorting
{
	internal class DliItemComparer : IComparer<DliItem>
	{
		internal int Stage { get; set; }

		internal SortOrder Direction { get; set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal DliItemComparer()
		{
			Direction = SortOrder.Ascending;
			// Stage -1 matches no case, so every comparison returns 0 until a key is chosen.
			Stage = -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Compare(DliItem x, DliItem y)
		{
			int result = 0;
			DliItemInfo info;
			DliItemInfo info2;
			switch (Stage)
			{
			case 0:
				// Both lookups must succeed, and the second is skipped if the first fails;
				// otherwise result stays 0.
				if (App.Presets.DownloadItemHelper.TryGetItemInfo(x, out info) && App.Presets.DownloadItemHelper.TryGetItemInfo(y, out info2))
				{
					try
					{
						ulong id = info.Id;
						result = id.CompareTo(info2.Id);
					}
					catch (Exception)
					{
						result = 0;
					}
				}
				break;
			case 1:
			{
				// The culture-aware string comparison may return any signed value, and it is
				// reduced to -1, 0 or 1 here.
				int titleOrder = CompareTitles(x.Title, y.Title);
				if (titleOrder < 0)
				{
					result = -1;
				}
				else if (titleOrder > 0)
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
				break;
			}
			case 2:
				try
				{
					// TimeSpan.Parse throws on a null or malformed duration, and the catch turns
					// that into equality; "1:30" parses as one hour thirty minutes, giving 5400
					// seconds.
					double totalSeconds = ParseDuration(x.Duration).TotalSeconds;
					double totalSeconds2 = ParseDuration(y.Duration).TotalSeconds;
					if (totalSeconds < totalSeconds2)
					{
						result = -1;
					}
					else if (totalSeconds > totalSeconds2)
					{
						result = 1;
					}
					else
					{
						result = 0;
					}
				}
				catch (Exception)
				{
					result = 0;
				}
				break;
			case 3:
				if (App.Presets.DownloadItemHelper.TryGetItemInfo(x, out info) && App.Presets.DownloadItemHelper.TryGetItemInfo(y, out info2))
				{
					try
					{
						ulong size = info.GetSelectedFormat().Size;
						ulong size2 = info2.GetSelectedFormat().Size;
						if (size < size2)
						{
							result = -1;
						}
						else if (size > size2)
						{
							result = 1;
						}
						else
						{
							result = 0;
						}
					}
					catch (Exception)
					{
						result = 0;
					}
				}
				break;
			case 4:
				if (App.Presets.DownloadItemHelper.TryGetItemInfo(x, out info) && App.Presets.DownloadItemHelper.TryGetItemInfo(y, out info2))
				{
					try
					{
						DateTime uploadDate = info.UploadDate;
						result = uploadDate.CompareTo(info2.UploadDate);
					}
					catch (Exception)
					{
						result = 0;
					}
				}
				break;
			default:
				result = 0;
				break;
			}

			if (Direction == SortOrder.Ascending)
			{
				return result;
			}
			if (Direction == SortOrder.Descending)
			{
				// Descending negates the result: sizes 10 and 20 give -1 ascending and 1
				// descending.
				return -result;
			}
			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int CompareTitles(string x, string y)
		{
			return x.CompareTo(y);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static TimeSpan ParseDuration(string value)
		{
			return TimeSpan.Parse(value);
		}
	}
}
