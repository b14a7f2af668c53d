/*
 * Orders video file entries by frame height, tallest first. The sort order is fixed to descending
 * when the comparer is built and is never changed, so the raw ascending result is always negated.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using static AlnoZa.Utils.YoutubeRelatedTypes;

namespace VideoFileSorting
{
	internal class VideoFrameHeightComparer : IComparer<VideoFileInfo>
	{
		private SortOrder sortOrder;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal VideoFrameHeightComparer()
		{
			sortOrder = SortOrder.Descending;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Compare(VideoFileInfo x, VideoFileInfo y)
		{
			int result;
			if (x.FrameHeight < y.FrameHeight)
			{
				result = -1;
			}
			else if (x.FrameHeight > y.FrameHeight)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}

			// Equal heights return 0 in either direction, so their relative order is left to the
			// sorting routine.
			if (sortOrder == SortOrder.Ascending)
			{
				return result;
			}
			if (sortOrder == SortOrder.Descending)
			{
				return -result;
			}
			return 0;
		}
	}
}
