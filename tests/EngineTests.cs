/*
 * Runs the download engine against a local media site and turns each engine event into a text line
 * in a shared log. The test thread waits on that log. Engine callbacks add lines under a lock and
 * pulse waiters; WaitFor blocks until a line with a given prefix shows up, or fails after a
 * minute. Tasks are added by link and inspected once detection has logged its last info line.
 * Downloads go to a per-instance temporary folder that Dispose deletes after disposing the engine.
 */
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
		/// <summary>
		/// A GUID in the name gives each test instance its own output folder.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), "fyd-engine-" + Guid.NewGuid().ToString("N"));
		readonly List<string> log = new List<string>();

		public EngineTests(MediaSiteFixture site)
		{
			this.site = site;
			engine.OutputDirectoryForDownloadedFiles = folder;
			// Tasks are set to wait for confirmation before fetching content, and files are saved
			// without conversion. So the pause test starts the download itself and can compare the
			// saved bytes with the site's.
			engine.SetDefaultTaskProperty(PropertyType.WaitForConfirmationToDownloadContent, true);
			engine.SetDefaultTaskProperty(PropertyType.NoMediaConvert, true);
			engine.DownloadPlaylistInfoEvent += (task, status, info) => Add("PlaylistInfo " + status + Error(info.OccurredException));
			engine.DownloadPlaylistItemInfoEvent += (task, item, type, status, info) => Add("ItemInfo " + item + " " + type + " " + status + Error(info.OccurredException));
			engine.DownloadPlaylistItemContentEvent += (task, item, status, info) => Add("ItemContent " + item + " " + status);
			// Execution status marks a progress tick. Any other status logs the file's final state
			// and its output file name.
			engine.DownloadFileContentEvent += (task, item, session, status, info) => Add(status == OperationStatusType.Execution ? "Progress " + item : "FileContent " + item + " " + status + " " + info.OutputFileName);
			engine.CompleteTaskEvent += task => Add("CompleteTask");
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

		/// <summary>
		/// Events arrive on engine threads, so each line is added under the lock. PulseAll wakes a
		/// WaitFor that is blocked on the log.
		/// </summary>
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

		/// <summary>
		/// The whole log is searched for a line starting with the prefix, so a line logged before
		/// the call still counts. Monitor.Wait releases the lock and wakes on a pulse or after 500
		/// ms. The assert then fails the test after 60 seconds and lists the log so far.
		/// </summary>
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
			// AddTask returns only an id. The task object is looked up after detection has logged
			// the line the caller expects.
			ulong id = engine.AddTask(site.Root + link);
			WaitFor(lastInfo);
			return engine.Tasks.GetTaskById(id);
		}

		[Fact]
		public void PlaylistLinkYieldsItsVideos()
		{
			// The last info event for a three-item playlist has item number 3. The third item's
			// single-item detection fails with 5022, and the item is titled as a deleted video.
			ITask task = AddAndDetect("playlist?list=travel", "ItemInfo 3 DownloadInfoForAllPlaylistItems Completed");
			Assert.False(task.FullVideoPlaylist.ItIsSingleMediaSource);
			Assert.Equal("Travel Diary", task.FullVideoPlaylist.Title);
			Assert.Equal(new[] { "Sunrise over the Hills", "A Walk in the City", "[Deleted video]" }, task.FullVideoPlaylist.Items.Select(i => i.Title));
			Assert.Equal(new ulong[] { 1, 2, 3 }, task.FullVideoPlaylist.Items.Select(i => i.Id));
			Assert.Equal(2, task.FullVideoPlaylist.Items[1].Files.Count);
			Assert.Contains("ItemInfo 3 DownloadInfoForSinglePlaylistItem Failed 5022", Logged());
		}

		[Fact]
		public void PauseThenResumeFinishesTheFile()
		{
			ITask task = AddAndDetect("watch?v=sunrise01", "ItemInfo 1 DownloadInfoForAllPlaylistItems");
			engine.SetDefaultTaskProperty(PropertyType.SingleDownloadThreadCount, 2);
			DownloadVideoFile mp4 = task.FullVideoPlaylist.Items[0].Files[0];
			// Asks for the item's first file under the name "paused", so it is saved as paused.mp4
			// in the folder.
			task.AddFileToDownload(new MediaFileOptions(1, mp4.Id, "paused"));
			task.StartDownload();
			// Pausing after the first progress line stops a transfer that is already under way.
			WaitFor("Progress 1");
			task.Pause();
			WaitFor("ItemContent 1 Paused");
			Assert.Equal(OperationStatusType.Paused, task.GetDownloadContentStatus());
			// No FileContent line means the file neither finished nor failed while paused.
			Assert.DoesNotContain(Logged(), l => l.StartsWith("FileContent"));

			task.Resume();
			WaitFor("CompleteTask");
			// Fetches the same file straight from the site, so the check proves that resuming gave
			// identical bytes.
			byte[] expected = new WebClient().DownloadData(site.Root + "videoplayback?v=sunrise01&itag=" + mp4.Id);
			Assert.Equal(expected, File.ReadAllBytes(Path.Combine(folder, "paused.mp4")));
		}
	}
}
