using System.Collections.Generic;
using System.Drawing;
using System.IO;
using AlnoZa.Controls;
using AlnoZa.Utils;
using mwPKimKcMWom1U1ABt;
using Xunit;

namespace FreeYouTubeDownload.Tests
{
	public class DliControllerTests
	{
		private static DliItem Item(string id, DliItem.ItemState state, DliItemInfo info)
		{
			return new DliItem("http://127.0.0.1:8000/watch?v=" + id) { Title = "Title " + id, Duration = "0:01:0" + id.Length, SelectedFormat = "MP4 640x360", EstimatedSize = "2 MB", State = state, Status = "status " + id, Checked = true, UserData = info };
		}

		[Fact]
		public void SavesFinishedItemsAndPlaylistsAndReadsThemBackWithTheLinksStillToOpen()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			DliView view = new DliView();
			DliController store = new DliController(view.Items, folder);

			DliItem done = Item("done", DliItem.ItemState.Completed, new DliItemInfo { OutputFullFileName = "/out/done.mp4" });
			done.Image = new Bitmap(32, 18);
			DliItem failed = Item("bad", DliItem.ItemState.Failed, new DliItemInfo { LastError = 404, LastErrorMessage = "The video is not available" });
			DliItemInfo playlistInfo = new DliItemInfo { OutputFullFileName = "/out", DefaultFormatForPlaylist = 2 };
			playlistInfo.AddSubItem(Item("p1", DliItem.ItemState.Completed, new DliItemInfo { OutputFullFileName = "/out/p1.mp4" }));
			DliItem unchecked2 = Item("p2", DliItem.ItemState.Failed, new DliItemInfo { LastError = 7, LastErrorMessage = "gone" });
			unchecked2.Checked = false;
			playlistInfo.AddSubItem(unchecked2);
			DliItem playlist = new DliItem("http://127.0.0.1:8000/playlist?list=L") { Title = "List", Kind = DliItem.ItemKind.Playlist, VideoCount = 2, State = DliItem.ItemState.Completed, UserData = playlistInfo };
			store.Items.AddRange(new[] { done, failed, playlist });
			view.Items.Add(new DliItem("http://127.0.0.1:8000/watch?v=new") { State = DliItem.ItemState.Opening, UserData = new DliItemInfo() });
			store.SaveToXml();

			DliController loaded = new DliController(new DliView().Items, folder);
			loaded.LoadWithLogging();

			Assert.Equal(new[] { "http://127.0.0.1:8000/watch?v=new" }, loaded.GetItemUrls());
			Assert.Equal(3, loaded.Items.Count);
			DliItem item = loaded.Items[0];
			Assert.Equal(new object[] { done.Url, "Title done", "0:01:04", "MP4 640x360", "2 MB", DliItem.ItemState.Completed, "status done", "/out/done.mp4" },
				new object[] { item.Url, item.Title, item.Duration, item.SelectedFormat, item.EstimatedSize, item.State, item.Status, ((DliItemInfo)item.UserData).OutputFullFileName });
			Assert.Equal(new Size(32, 18), item.Image.Size);
			DliItemInfo info = (DliItemInfo)loaded.Items[1].UserData;
			Assert.Equal(new object[] { DliItem.ItemState.Failed, 404ul, "The video is not available" }, new object[] { loaded.Items[1].State, info.LastError, info.LastErrorMessage });

			DliItem list = loaded.Items[2];
			info = (DliItemInfo)list.UserData;
			Assert.True(list.IsMultiItem);
			Assert.Equal(new object[] { "List", 2, 1, 2, DliItem.ItemState.Completed }, new object[] { list.Title, list.VideoCount, list.CheckedVideoCount, info.DefaultFormatForPlaylist, list.State });
			Assert.Equal(2, info.SubItems.Count);
			Assert.Equal(new object[] { "Title p1", DliItem.ItemState.Completed, true }, new object[] { info.SubItems[0].Title, info.SubItems[0].State, info.SubItems[0].Checked });
			DliItemInfo subInfo = (DliItemInfo)info.SubItems[1].UserData;
			Assert.Equal(new object[] { DliItem.ItemState.Failed, false, 7ul, "gone" }, new object[] { info.SubItems[1].State, info.SubItems[1].Checked, subInfo.LastError, subInfo.LastErrorMessage });
			Directory.Delete(folder, true);
		}
	}
}
