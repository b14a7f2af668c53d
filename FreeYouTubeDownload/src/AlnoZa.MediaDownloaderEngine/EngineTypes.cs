using System;
using System.Collections.Generic;
using AlnoZa.GarreVik;

namespace AlnoZa.MediaDownloaderEngine
{
	/// <summary>
	/// State of an operation as the engine reports it in its events and in ITask.GetDownloadContentStatus().
	/// None: not asked for yet; Pending: asked for, waiting (for the info or a slot); Stoped: stopped by the user.
	/// </summary>
	public enum OperationStatusType
	{
		None,
		Pending,
		Execution,
		Paused,
		Stoped,
		Completed,
		Aborted,
		Failed
	}

	/// <summary>
	/// Which info a DownloadPlaylistItemInfo event is about: one video of the task, or all of them (the last event).
	/// </summary>
	public enum OperationEventType
	{
		DownloadInfoForSinglePlaylistItem,
		DownloadInfoForAllPlaylistItems
	}

	/// <summary>
	/// How a file is cut among the download threads: in as many equal parts as threads, or in parts of a set size
	/// that the threads take in turn.
	/// </summary>
	public enum DownloadAlgorithmType
	{
		/// <summary>
		/// FileDownload cuts the size into threadCount parts, rounded up: 10,000,001 bytes on 4
		/// threads gives three parts of 2,500,001 bytes and one of 2,499,998.
		/// </summary>
		EqualFileDivision,
		/// <summary>
		/// FileDownload uses fixed 1 MiB parts (1 &lt;&lt; 20 bytes); a 3.5 MiB file gives four
		/// parts, the last one half a MiB, taken in queue order by the threads.
		/// </summary>
		SetBySize
	}

	/// <summary>
	/// Task settings (DownloadEngine.SetDefaultTaskProperty, ITask.SettingsSetter and SettingsGetter).
	/// </summary>
	public enum PropertyType
	{
		/// <summary>string: folder of the downloaded files.</summary>
		OutputDirectoryForDownloadedFiles,
		/// <summary>string: folder of the converted files.</summary>
		OutputDirectoryForConvertedFiles,
		/// <summary>bool: after the info is read, wait for StartDownload before downloading content (else go on at once).</summary>
		WaitForConfirmationToDownloadContent,
		/// <summary>bool: after a file is downloaded, wait for StartDownload before converting it.</summary>
		WaitForConfirmationToConvert,
		/// <summary>read only: the IList&lt;MediaFileOptions&gt; chosen with AddFileToDownload.</summary>
		FilesForContentDownloading,
		/// <summary>bool: delete the downloaded file once it is converted.</summary>
		DeleteDownloadedFiles,
		/// <summary>int: videos of one task downloaded at the same time.</summary>
		SlotsForContentDownload,
		/// <summary>int: threads (HTTP connections) for one file.</summary>
		SingleDownloadThreadCount,
		/// <summary>bool: replace a file of the same name; else the new file gets an index appended to its name.</summary>
		OverrideExistingFiles,
		/// <summary>bool: keep the downloaded file as it is (no conversion step).</summary>
		NoMediaConvert,
		/// <summary>AudioPreset of the conversion.</summary>
		ConversionAudioPreset,
		/// <summary>VideoPreset of the conversion (an empty format: audio only).</summary>
		ConversionVideoPreset,
		/// <summary>string: extension of the converted file ("mp3", "mp4", ...).</summary>
		ExtensionForConvertedFile,
		/// <summary>bool: hand the cover to the ConvertFile event as a file of its own (ArtWorkFileName).</summary>
		SaveArtwork,
		/// <summary>int: 1 lets the converter use CUDA (kept; this converter has no GPU path).</summary>
		UseCuda
	}

	/// <summary>
	/// An error of the engine: CustomError is the program's error code (DownloadItemHelper.GetErrorMessage), SystemError
	/// the HTTP status or system error behind it.
	/// </summary>
	public class DownloadException : Exception
	{
		/// <summary>
		/// Zero for both codes is what FileDownload uses when a connection closes before its part
		/// is complete.
		/// </summary>
		public ulong CustomError;
		public int SystemError;
		public string ExtendedErrorMessage;

		/// <summary>
		/// extendedMessage is optional; it stays null when not given.
		/// </summary>
		public DownloadException(ulong customError, int systemError, string message, string extendedMessage = null) : base(message)
		{
			CustomError = customError;
			SystemError = systemError;
			ExtendedErrorMessage = extendedMessage;
		}
	}

	public class DownloadUrlInfoStatus
	{
		public float Progress;
		public string Title;
		public DownloadException OccurredException;
	}

	public class DownloadPlaylistInfoStatus
	{
		public float Progress;
		public DownloadException OccurredException;
	}

	public class DownloadPlaylistItemInfoStatus
	{
		public float Progress;
		public DownloadException OccurredException;
	}

	public class DownloadPlaylistItemContentStatus
	{
		public float Progress;
		public DownloadException OccurredException;
	}

	public class DownloadFileContentStatus
	{
		public float Progress;
		public string OutputFileName;
		public DownloadException OccurredException;
	}

	public class ConvertFileStatus
	{
		public float Progress;
		public string InputFileName;
		public string OutputFileName;
		/// <summary>
		/// Filled as the SaveArtwork setting describes: the cover as a file of its own.
		/// </summary>
		public string ArtWorkFileName;
		public DownloadException OccurredException;
	}

	public class ConvertPlaylistItemFilesStatus
	{
		public float Progress;
		public DownloadException OccurredException;
	}

	/// <summary>
	/// The file to download for one video of a task: FileId is a DownloadVideoFile.Id, FileName the output name
	/// without folder and extension (empty: the video's title).
	/// </summary>
	public class MediaFileOptions
	{
		/// <summary>
		/// Which video of the task: the DownloadVideoPlaylistItem.Id, so 1 for a single video.
		/// </summary>
		public ulong ItemId;
		public ulong FileId;
		public string FileName;

		public MediaFileOptions(ulong itemId, ulong fileId, string fileName)
		{
			ItemId = itemId;
			FileId = fileId;
			FileName = fileName;
		}
	}

	/// <summary>
	/// Chooses the file of a video that has no file set with AddFileToDownload: the format, and the frame size nearest to this one.
	/// </summary>
	public class DownloadVideoFileRule
	{
		public WebMediaFormatType Format;
		/// <summary>
		/// Target frame size; the file whose size is nearest is chosen, so an exact match is not
		/// needed.
		/// </summary>
		public int Width;
		public int Height;

		public DownloadVideoFileRule(WebMediaFormatType format, int width, int height)
		{
			Format = format;
			Width = width;
			Height = height;
		}
	}

	public class AudioPreset
	{
		public string Format;
		public int Bitrate;
		public int SampleRate;
		public int Channels;

		public AudioPreset(string format, int bitrate, int sampleRate, int channels)
		{
			Format = format;
			Bitrate = bitrate;
			SampleRate = sampleRate;
			Channels = channels;
		}
	}

	public class VideoPreset
	{
		public string Format;
		public double FrameRate;
		public int Bitrate;
		public int Width;
		public int Height;
		public bool KeepAspectRatio;

		public VideoPreset(string format, double frameRate, int bitrate, int width, int height, bool keepAspectRatio)
		{
			Format = format;
			FrameRate = frameRate;
			Bitrate = bitrate;
			Width = width;
			Height = height;
			KeepAspectRatio = keepAspectRatio;
		}
	}

	/// <summary>
	/// What a task's link holds: one video (ItIsSingleMediaSource, one item of Id 1) or a playlist (items 1..n).
	/// </summary>
	public class DownloadVideoPlaylist
	{
		public bool ItIsSingleMediaSource;
		public string Title;
		public string CoverPath;
		/// <summary>
		/// Created with the object, so Items is not null on a new instance.
		/// </summary>
		public List<DownloadVideoPlaylistItem> Items = new List<DownloadVideoPlaylistItem>();
	}

	public class DownloadVideoPlaylistItem
	{
		public ulong Id;
		public string Url;
		public string Title;
		public uint Duration;
		public DateTime UploadDate;
		/// <summary>Local copy of the cover image (empty until the video's info is read).</summary>
		public string CoverPath;
		public List<DownloadVideoFile> Files = new List<DownloadVideoFile>();
	}

	public class DownloadVideoFile
	{
		/// <summary>
		/// The value MediaFileOptions.FileId names this file by.
		/// </summary>
		public ulong Id;
		public uint FrameWidth;
		public uint FrameHeight;
		public ulong Size;
		public WebMediaFormatType FormatType;
		/// <summary>With the dot: ".mp4".</summary>
		public string Extension;
		/// <summary>
		/// Internal: code outside the engine picks a file by Id and never sees its link.
		/// </summary>
		internal string Url;
	}

	public interface ISettingsGetter
	{
		/// <summary>
		/// Lets the caller check that a setting is present before reading it with GetProperty.
		/// </summary>
		bool ContainsKey(PropertyType property);
		/// <summary>
		/// Returns object: cast it to the type named on the PropertyType member (string, bool, int,
		/// AudioPreset, ...).
		/// </summary>
		object GetProperty(PropertyType property);
	}

	public interface ISettingsSetter
	{
		/// <summary>
		/// The value must have the type named on the PropertyType member;
		/// FilesForContentDownloading is read only.
		/// </summary>
		void SetProperty(PropertyType property, object value);
	}
}
