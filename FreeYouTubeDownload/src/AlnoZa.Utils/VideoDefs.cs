using System;
using System.IO;
using AlnoZa.GarreVik;

namespace AlnoZa.Utils
{
	/// <summary>
	/// The video file extensions: a file of another extension is audio.
	/// </summary>
	public static class VideoDefs
	{
		private static readonly string[] VideoExtensions = { ".mp4", ".flv", ".webm", ".3gp", ".avi", ".mkv", ".mov", ".wmv", ".mpg", ".m4v" };

		public static bool IsVideoFormat(string fileName)
		{
			// The extension is compared in lower case, so "clip.MKV" is video; a name without an
			// extension counts as audio.
			return Array.IndexOf(VideoExtensions, (Path.GetExtension(fileName) ?? string.Empty).ToLowerInvariant()) >= 0;
		}
	}

	/// <summary>
	/// The program's predefined values.
	/// </summary>
	public static class Predefs
	{
		/// <summary>
		/// The index of the first preset of the original formats that downloads the format (the presets list MP4 first).
		/// </summary>
		public static int VideoFormatToInt(WebMediaFormatType format)
		{
			// MP4 (1) gives 0, and Unknown (0) also gives 0.
			return Math.Max(0, (int)format - 1);
		}
	}
}
