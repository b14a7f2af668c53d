using System;
using AlnoZa.GarreVik;

namespace AlnoZa.Utils
{
	/// <summary>
	/// The site's video files and formats.
	/// </summary>
	public static class YoutubeRelatedTypes
	{
		/// <summary>
		/// Names of the formats, in the order of <see cref="WebMediaFormatType"/>.
		/// </summary>
		private static readonly string[] FormatNames = { "Unknown", "MP4", "FLV", "3GP", "WebM" };

		/// <summary>
		/// The format of a file extension ("mp4", ".WebM", ...).
		/// </summary>
		public static WebMediaFormatType GetFormatByExt(string ext)
		{
			string name = (ext ?? string.Empty).TrimStart('.');
			int index = Array.FindIndex(FormatNames, format => string.Equals(format, name, StringComparison.OrdinalIgnoreCase));
			// Index 0 ("Unknown") is never matched by name, so an unknown extension gives
			// MEDIA_FORMAT_TYPE_UNKNOWN.
			return index > 0 ? (WebMediaFormatType)index : WebMediaFormatType.MEDIA_FORMAT_TYPE_UNKNOWN;
		}

		/// <summary>
		/// One file of a video: format, frame size and size in bytes.
		/// </summary>
		public class VideoFileInfo
		{
			/// <summary>
			/// The standard frame heights (144p ... 2160p).
			/// </summary>
			private static readonly uint[] StandardHeights = { 144, 240, 360, 480, 720, 1080, 1440, 2160 };

			public uint FrameWidth;

			public uint FrameHeight;

			public ulong Id;

			public ulong Size;

			public WebMediaFormatType VideoFormat;

			public VideoFileInfo(uint frameWidth, uint frameHeight, ulong id, ulong size, WebMediaFormatType videoFormat)
			{
				FrameWidth = frameWidth;
				FrameHeight = frameHeight;
				Id = id;
				Size = size;
				VideoFormat = videoFormat;
			}

			/// <summary>
			/// The display resolution standard of the file, as the standard frame height (e.g. 720).
			/// </summary>
			public uint DRStandard
			{
				get { return GetDRStandard(FrameHeight); }
			}

			/// <summary>
			/// The display resolution standard of a frame height: the least standard height that holds it.
			/// </summary>
			public static uint GetDRStandard(uint frameHeight)
			{
				foreach (uint height in StandardHeights)
				{
					// Heights between standards round up: 1000 gives 1080.
					if (frameHeight <= height)
					{
						return height;
					}
				}
				// Above 2160 the height is returned as it is: 2200 gives 2200.
				return frameHeight;
			}

			/// <summary>
			/// The size as shown in the list ("12.3 MB"), empty when unknown.
			/// </summary>
			public string GetSizeStr()
			{
				if (Size == 0)
				{
					return string.Empty;
				}
				// Binary megabytes: 1572864 bytes is "1.5 MB" and 1610612736 bytes is "1.5 GB",
				// with the decimal mark of the current culture.
				double megabytes = Size / 1048576.0;
				return megabytes >= 1024.0 ? string.Format("{0:0.#} GB", megabytes / 1024.0) : string.Format("{0:0.#} MB", megabytes);
			}

			/// <summary>
			/// The format as shown in the list: "MP4 1280x720".
			/// </summary>
			public override string ToString()
			{
				// VideoFormat must be an index of FormatNames, else this throws.
				string name = FormatNames[(int)VideoFormat];
				// Without a frame size only the name is shown, as for audio.
				return FrameWidth == 0 || FrameHeight == 0 ? name : string.Format("{0} {1}x{2}", name, FrameWidth, FrameHeight);
			}
		}
	}
}
