/*
 * Tests PlaylistForm over a playlist built in memory, with no site. Playlist makes a playlist item
 * whose DliItemInfo holds one checked sub item per title, each with one MP4 file. WhileShown opens
 * the dialog modally and lets a timer run the test body once the view is filled. It then closes
 * the form and rethrows any failure after ShowDialog returns, so assertions made inside the
 * message loop still fail the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using AlnoZa.Controls;
using AlnoZa.GarreVik;
using AlnoZa.Utils;
using FreeAllDownload;
using Xunit;
using VideoFileInfo = AlnoZa.Utils.YoutubeRelatedTypes.VideoFileInfo;

namespace FreeYouTubeDownload.Tests
{
	public class PlaylistFormTests
	{
		/// <summary>
		/// These two presets are passed to ShowDialog as the choices the dialog offers.
		/// </summary>
		private static readonly List<Preset> Presets = new List<Preset>
		{
			new Preset { Name = "MP4 720p", Extension = "mp4", VideoWidth = 1280, VideoHeight = 720 },
			new Preset { Name = "MP3 128 kbps", Extension = "mp3", AudioBitrate = 128 },
		};

		private static DliItem Playlist(params string[] titles)
		{
			// The playlist has Id 1; its sub items get Ids 101, 102 and so on, one per title.
			DliItemInfo info = new DliItemInfo { Id = 1, ItemsReadyToDownload = true };
			for (int i = 0; i < titles.Length; i++)
			{
				// The file's id of 7 matches each sub item's SelectedItemFileId, so every video
				// has its selected file among its files.
				VideoFileInfo file = new VideoFileInfo(1280, 720, 7, 10 << 20, WebMediaFormatType.MEDIA_FORMAT_TYPE_MP4);
				info.AddSubItem(new DliItem("http://127.0.0.1/watch?v=" + i)
				{
					Title = titles[i], Duration = "0:01:00", Checked = true,
					UserData = new DliItemInfo((ulong)(101 + i), new List<VideoFileInfo> { file }) { SelectedItemFileId = 7, InfoDetectedSuccessfully = true },
				});
			}
			return new DliItem("http://127.0.0.1/playlist?list=p") { Title = "Playlist", Kind = DliItem.ItemKind.Playlist, UserData = info };
		}

		/// <summary>
		/// Opens the dialog on the playlist, runs <paramref name="action"/> once the list is filled, then closes it.
		/// </summary>
		private static void WhileShown(DliItem playlist, Action<PlaylistForm, DliView> action)
		{
			PlaylistForm form = new PlaylistForm(null);
			DliView view = (DliView)form.Controls.Find("itemView", true)[0];
			int count = ((DliItemInfo)playlist.UserData).SubItems.Count;
			Exception failure = null;
			// This is the Windows Forms timer, so Tick runs on the UI thread inside ShowDialog's
			// message loop.
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				// The form fills the list in steps, letting events run between rows; it is done once it redraws again.
				if (view.Items.Count < count || !view.RefreshUpdateOnItemCountChanged)
				{
					return;
				}
				// The timer stops before the body runs, so the body runs only once even if it
				// pumps messages.
				timer.Stop();
				try
				{
					action(form, view);
				}
				catch (Exception ex)
				{
					failure = ex;
				}
				form.Close();
			};
			timer.Start();
			form.ShowDialog(playlist, Path.GetTempPath(), Presets);
			timer.Dispose();
			form.Dispose();
			if (failure != null)
			{
				// ExceptionDispatchInfo rethrows the failure with its original stack trace.
				ExceptionDispatchInfo.Capture(failure).Throw();
			}
		}

		[Fact]
		public void SortingByNameOrdersTheRows()
		{
			DliItem playlist = Playlist("Cherry", "Apple", "Banana");
			WhileShown(playlist, (form, view) =>
			{
				// The sort submenu is the context-menu item named deleteMenuItem.
				ToolStripMenuItem sortMenu = (ToolStripMenuItem)view.ContextMenuStrip.Items["deleteMenuItem"];
				ToolStripMenuItem byName = (ToolStripMenuItem)sortMenu.DropDownItems["sortByNameMenuItem"];
				byName.PerformClick();

				Assert.Equal(new[] { "Apple", "Banana", "Cherry" }, view.Items.Select(item => item.Title));
				// Sorting also reorders the playlist's SubItems, not just the rows in the view.
				Assert.Equal(new[] { "Apple", "Banana", "Cherry" }, ((DliItemInfo)playlist.UserData).SubItems.Select(item => item.Title));
				Assert.True(byName.Checked);
				Assert.False(((ToolStripMenuItem)sortMenu.DropDownItems["sortByDateMenuItem"]).Checked);
			});
		}

		[Fact]
		public void UncheckingADownloadingVideoThatTheUserKeepsDownloadingLeavesItChecked()
		{
			DliItem playlist = Playlist("Apple", "Banana");
			DliItem apple = ((DliItemInfo)playlist.UserData).SubItems[0];
			// The video is set to Downloading before the dialog opens, so changing it raises the
			// question whether to stop the download.
			apple.State = DliItem.ItemState.Downloading;
			WhileShown(playlist, (form, view) =>
			{
				// Empty handlers are attached to the pause and resume events before the menu is
				// clicked.
				form.PauseActionClick += (item, id) => { };
				form.ResumeActionClick += (item, id) => { };
				view.SelectItem(apple);
				// The question whether to stop its download is closed, as No.
				using (Timer answer = new Timer { Interval = 50 })
				{
					// Every modal form other than the playlist dialog is closed on each tick; the
					// inner timer is disposed once the click returns.
					answer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(dialog => dialog != form && dialog.Modal).ToList().ForEach(dialog => dialog.Close());
					answer.Start();
					((ToolStripMenuItem)view.ContextMenuStrip.Items["previewMenuItem"]).PerformClick();
				}
				// The video is still checked after the question is closed.
				Assert.True(apple.Checked);
			});
		}
	}
}
