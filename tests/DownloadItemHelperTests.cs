/*
 * Checks the static helpers that download rows rely on. They pick a file for a preset, turn error
 * codes into messages and statuses, format sizes, and weigh a playlist's progress by video
 * duration. The file also checks the sorting comparer across its stages and directions. Items are
 * built with detected info in UserData, the place where the helpers look for files, sub-items and
 * the selected file.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AlnoZa.GarreVik;
using AlnoZa.Utils;
using App.Presets;
using DliItemSorting;
using Xunit;
using VideoFileInfo = AlnoZa.Utils.YoutubeRelatedTypes.VideoFileInfo;

namespace FreeYouTubeDownload.Tests
{
	public class DownloadItemHelperTests
	{
		/// <summary>
		/// Preset index 0 asks for MP4 within 1280x720 and index 1 asks for WebM at 640x360. The
		/// tests pass these indexes, or -1 for no preset.
		/// </summary>
		private static readonly List<Preset> Presets = new List<Preset>
		{
			new Preset { Name = "MP4 720p", Extension = "mp4", VideoWidth = 1280, VideoHeight = 720 },
			new Preset { Name = "WebM 360p", Extension = "webm", VideoWidth = 640, VideoHeight = 360 },
		};

		/// <summary>
		/// Builds a checked video whose UserData marks detection as successful and holds the given
		/// files, which may be none.
		/// </summary>
		private static DliItem Video(string title, string duration, float progress, DliItem.ItemState state, params VideoFileInfo[] files)
		{
			return new DliItem("http://127.0.0.1/watch?v=" + title)
			{
				Title = title, Duration = duration, Progress = progress, State = state, Checked = true,
				UserData = new DliItemInfo(0, new List<VideoFileInfo>(files)) { InfoDetectedSuccessfully = true },
			};
		}

		[Fact]
		public void SelectBestFormatTakesTheLargestFileOfThePresetFormatWithinItsFrameElseTheNearestFrame()
		{
			// Each file is given as (width, height, id, size, format). A shift of 20 gives
			// megabytes, so 100 << 20 is 100 MB.
			DliItem item = Video("a", "0:01:00", 0, DliItem.ItemState.Ready,
				new VideoFileInfo(1920, 1080, 1, 300 << 20, WebMediaFormatType.MEDIA_FORMAT_TYPE_MP4),
				new VideoFileInfo(640, 360, 2, 20 << 20, WebMediaFormatType.MEDIA_FORMAT_TYPE_MP4),
				new VideoFileInfo(1280, 720, 3, 100 << 20, WebMediaFormatType.MEDIA_FORMAT_TYPE_MP4),
				new VideoFileInfo(854, 480, 4, 50 << 20, WebMediaFormatType.MEDIA_FORMAT_TYPE_FLV));
			DownloadItemHelper.SelectBestFormat(Presets, 0, item);
			// The 640x360 and 1280x720 MP4 files fit the 720p frame, and the larger one wins. The
			// 1080p file is too big and the 480p file is FLV.
			Assert.Equal("MP4 1280x720", item.SelectedFormat);
			// A chosen size of 100 << 20 bytes is shown as a whole 100 MB.
			Assert.Equal("100 MB", item.EstimatedSize);

			// No WebM file: the file nearest to 640x360 in both width and height.
			DownloadItemHelper.SelectBestFormat(Presets, 1, item);
			// The 640x360 file matches the preset's frame exactly, so no other file is nearer.
			Assert.Equal("MP4 640x360", item.SelectedFormat);

			// No preset chosen: the first file.
			DownloadItemHelper.SelectBestFormat(Presets, -1, item);
			Assert.Equal("MP4 1920x1080", item.SelectedFormat);

			// A video without files keeps its format.
			DliItem empty = Video("b", "0:01:00", 0, DliItem.ItemState.Ready);
			DownloadItemHelper.SelectBestFormat(Presets, 0, empty);
			Assert.Null(empty.SelectedFormat);
		}

		[Fact]
		public void ErrorCodesGiveTheirMessageAndStatusAndOthersTheDefault()
		{
			// Code 112 gives a message made of two resource strings, so each part is checked with
			// Contains.
			Assert.Contains(FreeAllDownload.StringResources.CantDetectVideo, DownloadItemHelper.GetErrorMessage(112));
			Assert.Contains(FreeAllDownload.StringResources.SendThisLinkToSupport, DownloadItemHelper.GetErrorMessage(112));
			Assert.Equal(FreeAllDownload.StringResources.URLNotSupported, DownloadItemHelper.GetErrorMessage(119));
			// An unknown code gives null.
			Assert.Null(DownloadItemHelper.GetErrorMessage(404));

			DliItem item = new DliItem("http://127.0.0.1/watch?v=x");
			// SetErrorStatus writes the text for a known code into item.Status. Code 120 maps to
			// the not-enough-space text and code 5022 to the not-available text.
			DownloadItemHelper.SetErrorStatus(item, 120, "Failed");
			Assert.Equal(AlnoZa.Resources.CommonData.NotEnoughSpace, item.Status);
			DownloadItemHelper.SetErrorStatus(item, 5022, "Failed");
			Assert.Equal(FreeAllDownload.StringResources.RequesetedVideoNotAvailable, item.Status);
			DownloadItemHelper.SetErrorStatus(item, 404, "Failed");
			// For unknown code 404, the default passed in is used as the status.
			Assert.Equal("Failed", item.Status);
		}

		[Fact]
		public void FileSizeTextUsesMegabytesOrGigabytesAndMarksEstimates()
		{
			// Replace(',', '.') keeps the check independent of the culture's decimal separator. A
			// whole number of megabytes shows no decimals.
			Assert.Equal("12 MB", DownloadItemHelper.FormatFileSize(12 << 20, false).Replace(',', '.'));
			// (25 << 20) / 2 is exactly 12.5 MB, and the estimate flag adds the leading tilde.
			Assert.Equal("~12.5 MB", DownloadItemHelper.FormatFileSize((25 << 20) / 2, true).Replace(',', '.'));
			// 2048 MB switches to gigabytes and is shown as 2 GB.
			Assert.Equal("2 GB", DownloadItemHelper.FormatFileSize(2048UL << 20, false).Replace(',', '.'));
			// Zero is shown as "0 MB" with no tilde, even when it is an estimate.
			Assert.Equal("0 MB", DownloadItemHelper.FormatFileSize(0, true));
		}

		[Fact]
		public void PlaylistProgressWeighsEachCheckedVideoByItsDuration()
		{
			// A playlist has weighted progress only while it is being downloaded, as the -1 after
			// completion shows.
			DliItem playlist = new DliItem("http://127.0.0.1/playlist?list=p") { Kind = DliItem.ItemKind.Playlist, State = DliItem.ItemState.Downloading };
			DliItemInfo info = new DliItemInfo();
			info.AddSubItem(Video("done", "0:01:00", 100, DliItem.ItemState.Completed));
			info.AddSubItem(Video("half", "0:03:00", 50, DliItem.ItemState.Downloading));
			DliItem unchecked_ = Video("skipped", "0:10:00", 80, DliItem.ItemState.Downloading);
			unchecked_.Checked = false;
			info.AddSubItem(unchecked_);
			playlist.UserData = info;

			// Only the two checked videos count: 1 + 3 = 4 minutes in all. 100% × 1/4 = 25 and 50%
			// × 3/4 = 37.5. With conversion, the half-downloaded video counts 25% × 3/4 = 18.75,
			// while the completed one keeps its full 25.
			Assert.Equal(25f + 37.5f, DownloadItemHelper.GetWeightedProgress(playlist, false), 3);
			// With conversion, downloading is the first half of a video's work.
			Assert.Equal(25f + 18.75f, DownloadItemHelper.GetWeightedProgress(playlist, true), 3);

			playlist.State = DliItem.ItemState.Completed;
			// A completed playlist gives -1. A single video also gives -1, even while it is
			// downloading.
			Assert.Equal(-1f, DownloadItemHelper.GetWeightedProgress(playlist, false));
			Assert.Equal(-1f, DownloadItemHelper.GetWeightedProgress(info.SubItems[1], false));
		}

		[Fact]
		public void ComparerOrdersByTitleDurationAndSizeInBothDirections()
		{
			// The small item has title b, 10 minutes and 5 bytes, and the large one has title a, 2
			// minutes and 9 bytes. So each stage orders them in a different way.
			// SelectedItemFileId chooses the file whose size is compared.
			DliItem small = Video("b", "0:10:00", 0, DliItem.ItemState.Ready, new VideoFileInfo(640, 360, 1, 5, WebMediaFormatType.MEDIA_FORMAT_TYPE_MP4));
			DliItem large = Video("a", "0:02:00", 0, DliItem.ItemState.Ready, new VideoFileInfo(640, 360, 1, 9, WebMediaFormatType.MEDIA_FORMAT_TYPE_MP4));
			((DliItemInfo)small.UserData).SelectedItemFileId = 1;
			((DliItemInfo)large.UserData).SelectedItemFileId = 1;
			DliItemComparer comparer = new DliItemComparer();

			// Stage 0 treats them as equal. Stage 1 compares titles (b > a) and stage 2 durations
			// (10 > 2); stage 3 compares sizes, where 5 < 9 makes small come first.
			Assert.Equal(0, comparer.Compare(small, large));
			comparer.Stage = 1;
			Assert.True(comparer.Compare(small, large) > 0);
			comparer.Stage = 2;
			Assert.True(comparer.Compare(small, large) > 0);
			comparer.Stage = 3;
			Assert.True(comparer.Compare(small, large) < 0);
			// Descending flips the size result, and SortOrder.None makes every pair equal.
			comparer.Direction = SortOrder.Descending;
			Assert.True(comparer.Compare(small, large) > 0);
			comparer.Direction = SortOrder.None;
			Assert.Equal(0, comparer.Compare(small, large));
		}
	}
}
