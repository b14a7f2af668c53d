using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using AlnoZa.MediaDownloaderEngine;
using Xunit;

namespace FreeYouTubeDownload.Tests
{
	public class EngineTests : IClassFixture<MediaSiteFixture>, IDisposable
	{
		readonly MediaSiteFixture site;
		readonly DownloadEngine engine = new DownloadEngine();
		readonly string folder = Path.Combine(Path.GetTempPath(), "fyd-engine-" + Guid.NewGuid().ToString("N"));
		readonly List<string> log = new List<string>();

		public EngineTests(MediaSiteFixture site)
		{
			this.site = site;
			engine.OutputDirectoryForDownloadedFiles = folder;
			engine.OutputDirectoryForConvertedFiles = Path.Combine(folder, "Audio");
			engine.SetDefaultTaskProperty(PropertyType.WaitForConfirmationToDownloadContent, true);
			engine.SetDefaultTaskProperty(PropertyType.NoMediaConvert, true);
			engine.DownloadUrlInfoEvent += (task, status, info) => Add("UrlInfo " + status);
			engine.DownloadPlaylistInfoEvent += (task, status, info) => Add("PlaylistInfo " + status + Error(info.OccurredException));
			engine.DownloadPlaylistItemInfoEvent += (task, item, type, status, info) => Add("ItemInfo " + item + " " + type + " " + status + Error(info.OccurredException));
			engine.DownloadPlaylistItemContentEvent += (task, item, status, info) => Add("ItemContent " + item + " " + status);
			engine.DownloadFileContentEvent += (task, item, session, status, info) => Add(status == OperationStatusType.Execution ? "Progress " + item : "FileContent " + item + " " + status + " " + info.OutputFileName);
			engine.ConvertFileEvent += (task, item, session, status, info) => Add(status == OperationStatusType.Execution ? "Converting " + item : "ConvertFile " + item + " " + status + " " + info.OutputFileName);
			engine.ConvertPlaylistItemFilesEvent += (task, item, status, info) => Add("ConvertItemFiles " + item + " " + status);
			engine.CompleteTaskEvent += task => Add("CompleteTask");
			engine.FullCompleteEvent += () => Add("FullComplete");
		}

		public void Dispose()
		{
			engine.Dispose();
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
		}

		static string Error(DownloadException ex)
		{
			return ex == null ? "" : " " + ex.CustomError;
		}

		void Add(string line)
		{
			lock (log)
			{
				log.Add(line);
				Monitor.PulseAll(log);
			}
		}

		string[] Logged()
		{
			lock (log)
			{
				return log.ToArray();
			}
		}

		string WaitFor(string start)
		{
			Stopwatch clock = Stopwatch.StartNew();
			lock (log)
			{
				while (true)
				{
					string line = log.Find(l => l.StartsWith(start));
					if (line != null)
					{
						return line;
					}
					Assert.True(clock.Elapsed.TotalSeconds < 60, "No \"" + start + "\" in: " + string.Join(" | ", log));
					Monitor.Wait(log, 500);
				}
			}
		}

		ITask AddAndDetect(string link, string lastInfo)
		{
			ulong id = engine.AddTask(site.Root + link);
			WaitFor(lastInfo);
			return engine.Tasks.GetTaskById(id);
		}

		[Fact]
		public void VideoLinkIsDetectedAndTheChosenFileDownloadedWhole()
		{
			ITask task = AddAndDetect("watch?v=sunrise01", "ItemInfo 1 DownloadInfoForAllPlaylistItems");
			Assert.True(task.FullVideoPlaylist.ItIsSingleMediaSource);
			DownloadVideoPlaylistItem video = task.FullVideoPlaylist.Items.Single();
			Assert.Equal("Sunrise over the Hills", video.Title);
			Assert.Equal(5u, video.Duration);
			Assert.True(File.Exists(video.CoverPath));
			Assert.Equal("MP4 WEBM FLV 3GP", string.Join(" ", video.Files.Select(f => f.FormatType.ToString().Substring(18))));
			Assert.Equal(640u, video.Files[0].FrameWidth);
			DownloadVideoFile webm = video.Files[1];

			task.AddFileToDownload(new MediaFileOptions(1, webm.Id, "sunrise"));
			task.StartDownload();
			WaitFor("FullComplete");

			string file = Path.Combine(folder, "sunrise.webm");
			Assert.Equal((long)webm.Size, new FileInfo(file).Length);
			Assert.Equal(new[]
			{
				"UrlInfo Execution", "UrlInfo Completed", "PlaylistInfo Completed",
				"ItemInfo 1 DownloadInfoForSinglePlaylistItem Completed", "ItemInfo 1 DownloadInfoForAllPlaylistItems Completed",
				"ItemContent 1 Execution", "FileContent 1 Completed " + file, "ItemContent 1 Completed",
				"ConvertItemFiles 1 Completed", "CompleteTask", "FullComplete"
			}, Logged().Where(l => !l.StartsWith("Progress")));
			Assert.Equal(OperationStatusType.Completed, task.GetDownloadContentStatus());
			Assert.True(engine.GetDownloadStatistics().nDownloadedBytesCount >= webm.Size);
		}

		[Fact]
		public void PlaylistLinkYieldsItsVideos()
		{
			ITask task = AddAndDetect("playlist?list=travel", "ItemInfo 3 DownloadInfoForAllPlaylistItems Completed");
			Assert.False(task.FullVideoPlaylist.ItIsSingleMediaSource);
			Assert.Equal("Travel Diary", task.FullVideoPlaylist.Title);
			Assert.Equal(new[] { "Sunrise over the Hills", "A Walk in the City", "[Deleted video]" }, task.FullVideoPlaylist.Items.Select(i => i.Title));
			Assert.Equal(new ulong[] { 1, 2, 3 }, task.FullVideoPlaylist.Items.Select(i => i.Id));
			Assert.Equal(2, task.FullVideoPlaylist.Items[1].Files.Count);
			Assert.Contains("ItemInfo 3 DownloadInfoForSinglePlaylistItem Failed 5022", Logged());
		}

		[Fact]
		public void MissingVideoEndsFailedWithItsErrorCode()
		{
			ITask task = AddAndDetect("watch?v=nosuchvideo", "PlaylistInfo");
			Assert.Equal("PlaylistInfo Failed 5022", WaitFor("PlaylistInfo"));
			task.StartDownload();
			Assert.Equal(OperationStatusType.None, task.GetDownloadContentStatus());
		}

		[Fact]
		public void PauseThenResumeFinishesTheFile()
		{
			ITask task = AddAndDetect("watch?v=sunrise01", "ItemInfo 1 DownloadInfoForAllPlaylistItems");
			engine.SetDefaultTaskProperty(PropertyType.SingleDownloadThreadCount, 2);
			DownloadVideoFile mp4 = task.FullVideoPlaylist.Items[0].Files[0];
			task.AddFileToDownload(new MediaFileOptions(1, mp4.Id, "paused"));
			task.StartDownload();
			WaitFor("Progress 1");
			task.Pause();
			WaitFor("ItemContent 1 Paused");
			Assert.Equal(OperationStatusType.Paused, task.GetDownloadContentStatus());
			Assert.DoesNotContain(Logged(), l => l.StartsWith("FileContent"));

			task.Resume();
			WaitFor("CompleteTask");
			byte[] expected = new WebClient().DownloadData(site.Root + "videoplayback?v=sunrise01&itag=" + mp4.Id);
			Assert.Equal(expected, File.ReadAllBytes(Path.Combine(folder, "paused.mp4")));
		}

		[Fact]
		public void ConversionToMp3MakesAnMp3ThatFfmpegReads()
		{
			ITask task = AddAndDetect("watch?v=citywalk02", "ItemInfo 1 DownloadInfoForAllPlaylistItems");
			task.SettingsSetter.SetProperty(PropertyType.NoMediaConvert, false);
			task.SettingsSetter.SetProperty(PropertyType.ConversionAudioPreset, new AudioPreset("libmp3lame", 128, 44100, 2));
			task.SettingsSetter.SetProperty(PropertyType.ExtensionForConvertedFile, "mp3");
			task.SettingsSetter.SetProperty(PropertyType.DeleteDownloadedFiles, true);
			task.StartDownload();
			WaitFor("CompleteTask");

			string mp3 = Path.Combine(folder, "Audio", "A Walk in the City.mp3");
			Assert.Contains("ConvertFile 1 Completed " + mp3, Logged());
			Assert.False(File.Exists(Path.Combine(folder, "A Walk in the City.mp4")));
			ProcessStartInfo probe = new ProcessStartInfo("ffprobe", "-v error -show_entries stream=codec_name -of csv=p=0 \"" + mp3 + "\"");
			probe.UseShellExecute = false;
			probe.RedirectStandardOutput = true;
			using (Process ffprobe = Process.Start(probe))
			{
				Assert.Equal("mp3", ffprobe.StandardOutput.ReadToEnd().Trim());
				ffprobe.WaitForExit();
				Assert.Equal(0, ffprobe.ExitCode);
			}
		}
	}
}
