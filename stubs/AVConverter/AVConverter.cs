// Stand-in for the AVConverter module (the native audio/video converter): conversion hands on to the ffmpeg program;
// CreateITunesPlaylist stands in for iTunes, which is not here: it logs the playlist it was given.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.Utils;

namespace AlnoZa.AVConverter
{
	public interface IAVConverter
	{
		void Init(object licenseKey, bool trial);
		void SetProperty(int property, int value);
		object GetCapability();
		void CreateITunesPlaylist(IList<string> fileNames);
		void Convert(string inputFile, string outputFile, AudioPreset audio, VideoPreset video, Action<float> progress, CancellationToken token);
	}

	public class AVConverter : IAVConverter
	{
		static readonly string[] AudioExtensions = { "mp3", "m4a", "aac", "ogg", "oga", "wav", "wma", "flac", "ac3", "opus" };
		static readonly Regex Time = new Regex(@"(?:Duration: |time=)(\d+):(\d+):(\d+(?:\.\d+)?)");

		readonly ILogWriter log;

		public AVConverter(ILogWriter log)
		{
			this.log = log;
		}

		public void Init(object licenseKey, bool trial)
		{
		}

		public void SetProperty(int property, int value)
		{
		}

		/// <summary>The extensions of the files it writes, separated by spaces.</summary>
		public object GetCapability()
		{
			return "mp3 m4a aac ogg wav wma flac ac3 mp4 m4v mov avi flv webm 3gp mkv wmv mpg";
		}

		public void CreateITunesPlaylist(IList<string> fileNames)
		{
			log.Info("iTunes playlist: " + string.Join(", ", fileNames));
		}

		/// <summary>
		/// Converts with ffmpeg: the presets' formats are ffmpeg encoder names (empty: ffmpeg's choice for the extension),
		/// bitrates in kbit/s; no video for an empty video format or an audio extension. Progress in percent.
		/// </summary>
		public void Convert(string inputFile, string outputFile, AudioPreset audio, VideoPreset video, Action<float> progress, CancellationToken token)
		{
			StringBuilder args = new StringBuilder("-y -nostdin -i \"" + inputFile + "\"");
			string extension = Path.GetExtension(outputFile).TrimStart('.').ToLowerInvariant();
			if (video == null || string.IsNullOrEmpty(video.Format) || Array.IndexOf(AudioExtensions, extension) >= 0)
			{
				args.Append(" -vn");
			}
			else
			{
				AppendCodec(args, "v", video.Format, video.Bitrate);
				if (video.FrameRate > 0)
				{
					args.Append(" -r " + video.FrameRate.ToString(CultureInfo.InvariantCulture));
				}
				if (video.Width > 0 && video.Height > 0)
				{
					args.Append(video.KeepAspectRatio ? " -vf scale=" + video.Width + ":-2" : " -s " + video.Width + "x" + video.Height);
				}
			}
			if (audio != null)
			{
				AppendCodec(args, "a", audio.Format, audio.Bitrate);
				if (audio.SampleRate > 0)
				{
					args.Append(" -ar " + audio.SampleRate);
				}
				if (audio.Channels > 0)
				{
					args.Append(" -ac " + audio.Channels);
				}
			}
			args.Append(" \"" + outputFile + "\"");

			log.Debug("ffmpeg " + args);
			ProcessStartInfo start = new ProcessStartInfo("ffmpeg", args.ToString());
			start.UseShellExecute = false;
			start.RedirectStandardError = true;
			start.CreateNoWindow = true;
			double duration = 0;
			string last = "";
			using (Process ffmpeg = Process.Start(start))
			using (token.Register(() => Kill(ffmpeg)))
			{
				string line;
				while ((line = ffmpeg.StandardError.ReadLine()) != null)
				{
					last = line.Trim().Length > 0 ? line.Trim() : last;
					foreach (Match match in Time.Matches(line))
					{
						double seconds = int.Parse(match.Groups[1].Value) * 3600 + int.Parse(match.Groups[2].Value) * 60 + double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
						if (match.Value.StartsWith("Duration"))
						{
							duration = seconds;
						}
						else if (duration > 0 && progress != null)
						{
							progress((float)Math.Min(100, 100 * seconds / duration));
						}
					}
				}
				ffmpeg.WaitForExit();
				if (token.IsCancellationRequested || ffmpeg.ExitCode != 0)
				{
					File.Delete(outputFile);
					token.ThrowIfCancellationRequested();
					log.Error("ffmpeg failed: " + last);
					throw new DownloadException(0, ffmpeg.ExitCode, "The conversion failed", last);
				}
			}
		}

		static void AppendCodec(StringBuilder args, string stream, string format, int bitrate)
		{
			if (!string.IsNullOrEmpty(format))
			{
				args.Append(" -c:" + stream + " " + format.Trim());
			}
			if (bitrate > 0)
			{
				args.Append(" -b:" + stream + " " + (bitrate >= 10000 ? bitrate : bitrate * 1000));
			}
		}

		static void Kill(Process process)
		{
			try
			{
				process.Kill();
			}
			catch (InvalidOperationException)
			{
			}
		}
	}
}
