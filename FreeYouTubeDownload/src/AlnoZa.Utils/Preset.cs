using System.Reflection;
using System.Text;

namespace AlnoZa.Utils
{
	/// <summary>
	/// An output format: presets of the first category download a file of the site as it is (format by Extension,
	/// frame size by VideoWidth and VideoHeight); the others convert to it (ffmpeg codec names and settings).
	/// </summary>
	public class Preset
	{
		public string Category { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// File extension without the dot ("mp4", "mp3").
		/// </summary>
		public string Extension { get; set; }

		public string AudioFormat { get; set; }

		/// <summary>
		/// Audio bitrate in kbit/s.
		/// </summary>
		public int AudioBitrate { get; set; }

		public int AudioSampleRate { get; set; }

		public int AudioChannels { get; set; }

		public string VideoFormat { get; set; }

		/// <summary>
		/// Video bitrate in kbit/s.
		/// </summary>
		public int VideoBitrate { get; set; }

		/// <summary>
		/// Frames per second; 0 keeps the source's.
		/// </summary>
		public int VideoFrameRate { get; set; }

		public int VideoWidth { get; set; }

		public int VideoHeight { get; set; }

		public bool IsAudioOnly()
		{
			// A width or a height of 0 is enough to make the preset audio only, so a video preset
			// needs both.
			return VideoWidth == 0 || VideoHeight == 0;
		}

		/// <summary>
		/// All the values, "Name=value; ...", for the log.
		/// </summary>
		public string AsString()
		{
			StringBuilder text = new StringBuilder();
			// GetProperties promises no order, so the order in the log may vary; null values print
			// as empty.
			foreach (PropertyInfo property in typeof(Preset).GetProperties())
			{
				text.AppendFormat("{0}={1}; ", property.Name, property.GetValue(this, null));
			}
			return text.ToString();
		}
	}
}
