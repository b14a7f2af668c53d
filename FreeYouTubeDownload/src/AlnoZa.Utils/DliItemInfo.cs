using System;
using System.Collections.Generic;
using VideoFileInfo = AlnoZa.Utils.YoutubeRelatedTypes.VideoFileInfo;

namespace AlnoZa.Utils
{
	/// <summary>
	/// What the program knows of a list item (kept in <see cref="DliItem.UserData"/>): the download task id, the
	/// video's files and the chosen one, a playlist's videos, the output and the last error.
	/// </summary>
	public class DliItemInfo
	{
		public ulong Id;

		public List<DliItem> SubItems;

		public List<VideoFileInfo> ItemFiles;

		public ulong SelectedItemFileId;

		public DateTime UploadDate;

		public string OutputFolder;

		public string OutputFullFileName;

		public ulong LastError;

		public string LastErrorMessage;

		public bool InfoDetectedSuccessfully;

		public bool BelongsToPlaylist;

		public bool ItemsReadyToDownload;

		public bool FullDownloadMode;

		public int DefaultFormatForPlaylist;

		public int EnumeratedIndex;

		/// <summary>
		/// The tags to write into the item's output file.
		/// </summary>
		public ConversionItem ConvItem;

		public DliItemInfo()
		{
		}

		public DliItemInfo(ulong id, List<VideoFileInfo> itemFiles)
		{
			Id = id;
			ItemFiles = itemFiles;
		}

		public void AddSubItem(DliItem item)
		{
			if (SubItems == null)
			{
				SubItems = new List<DliItem>();
			}
			SubItems.Add(item);
		}

		public void AddFileInfo(VideoFileInfo file)
		{
			if (ItemFiles == null)
			{
				ItemFiles = new List<VideoFileInfo>();
			}
			ItemFiles.Add(file);
		}

		/// <summary>
		/// The file chosen to download, or null when none is known.
		/// </summary>
		public VideoFileInfo GetSelectedFormat()
		{
			// Returns the first file whose Id matches. While SelectedItemFileId is unset (0), it
			// matches only a file with Id 0.
			return ItemFiles == null ? null : ItemFiles.Find(file => file.Id == SelectedItemFileId);
		}

		/// <summary>
		/// The bytes to download: the chosen files of a playlist's checked videos, or the video's chosen file.
		/// </summary>
		public ulong TotalSize
		{
			get
			{
				VideoFileInfo file = GetSelectedFormat();
				// A non-null SubItems marks a playlist, so the item's own file is ignored even
				// when the list is empty, which gives 0.
				return SubItems != null ? SelectedVideosSize : file == null ? 0 : file.Size;
			}
		}

		/// <summary>
		/// The checked videos of a playlist (empty when it has none).
		/// </summary>
		public List<DliItem> CheckedSubItems
		{
			// Builds a new list on each call, so changes to it do not reach SubItems.
			get { return SubItems == null ? new List<DliItem>() : SubItems.FindAll(item => item.Checked); }
		}

		/// <summary>
		/// True when the info of every checked video has been detected.
		/// </summary>
		public bool CheckedItemsReadyToDownload
		{
			get
			{
				// With no checked videos this returns true.
				foreach (DliItem item in CheckedSubItems)
				{
					DliItemInfo info = item.UserData as DliItemInfo;
					if (info == null || !info.InfoDetectedSuccessfully)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// The length of the checked videos, in seconds.
		/// </summary>
		public double SelectedVideosDuration
		{
			get
			{
				double seconds = 0.0;
				foreach (DliItem item in CheckedSubItems)
				{
					TimeSpan duration;
					// Durations that do not parse count as 0; "1:02:03" adds 3723 seconds.
					if (TimeSpan.TryParse(item.Duration, out duration))
					{
						seconds += duration.TotalSeconds;
					}
				}
				return seconds;
			}
		}

		/// <summary>
		/// The size of the chosen files of the checked videos, in bytes.
		/// </summary>
		public ulong SelectedVideosSize
		{
			get
			{
				ulong size = 0;
				foreach (DliItem item in CheckedSubItems)
				{
					DliItemInfo info = item.UserData as DliItemInfo;
					// A video with no info or no chosen file adds nothing.
					VideoFileInfo file = info == null ? null : info.GetSelectedFormat();
					if (file != null)
					{
						size += file.Size;
					}
				}
				return size;
			}
		}
	}
}
