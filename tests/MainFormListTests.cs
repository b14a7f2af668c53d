/*
 * Each test drives a MainWindow opened over the fixture's local site. Window turns video ids into
 * site links with Link and hands them over as command-line arguments. Detected then blocks until
 * exactly that many items are Ready with their info marked ready to download, so each such test
 * starts from a detected list. RightClick puts the cursor on a row before the context menu is
 * opened through MainWindow.ClickMenu. A dialog is answered by the Answer delegate set just before
 * the step that opens it. Tests that touch files use a GUID-named temp file or folder and delete
 * it after the window is disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.Controls;
using AlnoZa.Utils;
using Xunit;

namespace FreeYouTubeDownload.Tests
{
	/// <summary>
	/// The main window's list, one test a job: add links, stop and start, remove, copy, move and save rows, change
	/// formats; then the rules of the output file names.
	/// </summary>
	public class MainFormListTests : IClassFixture<MediaSiteFixture>
	{
		/// <summary>
		/// Ready is the state an item holds once detected and again after a stop; Completed follows
		/// a finished download.
		/// </summary>
		const DliItem.ItemState Ready = DliItem.ItemState.Ready, Completed = DliItem.ItemState.Completed;
		/// <summary>
		/// IClassFixture makes xUnit share one fixture, and so one site process, across every test
		/// of this class.
		/// </summary>
		readonly MediaSiteFixture site;

		public MainFormListTests(MediaSiteFixture site)
		{
			this.site = site;
		}

		string Link(string id)
		{
			// Root ends with a slash, so "sunrise01" gives Root + "watch?v=sunrise01";
			// MainWindow.Item later finds rows by this id as a substring of the URL.
			return site.Root + "watch?v=" + id;
		}

		/// <summary>Waits until this many items are detected to their last event (a download started sooner takes them along).</summary>
		static MainWindow Detected(MainWindow window, int count)
		{
			// The count must match exactly, so an extra Ready row keeps the wait going until
			// WaitUntil's 60-second default runs out and the assertion fails.
			Assert.True(window.WaitUntil(() => window.View.Items.Count(item => item.State == Ready && MainWindow.Info(item).ItemsReadyToDownload) == count));
			return window;
		}

		MainWindow Window(params string[] ids)
		{
			// A null settings action leaves every setting as MainWindow sets it.
			return Window(null, ids);
		}

		MainWindow Window(Action<PropsProvider> settings, params string[] ids)
		{
			// The wait count is ids.Length, so Window("sunrise01", "ocean03") returns only once
			// two items are detected.
			return Detected(new MainWindow(ids.Select(Link).ToArray(), settings), ids.Length);
		}

		/// <summary>Right-clicks the item's row (it is selected unless it is already) and clicks the menu item.</summary>
		static void RightClick(MainWindow window, DliItem item, string menuItem)
		{
			// The row's special point is turned into the cursor position, so the menu opens where
			// a right click on that row would open it.
			Cursor.Position = window.View.GetRowSpecialPoint(item);
			window.ClickMenu(menuItem);
		}

		[Fact]
		public void PasteAddsTheClipboardsLinksReAddRepeatsOneAndTextWithoutALinkIsRefused()
		{
			// An empty argument list gives an empty window, so nothing is waited on before
			// pasting.
			using (MainWindow window = new MainWindow(new string[0]))
			{
				// Text with no link in it is refused with a dialog quoting it; the default Answer
				// closes that dialog.
				Clipboard.SetText("a shopping list");
				window.Click("pasteButton");
				Assert.True(window.WaitUntil(() => window.Dialogs.Count > 0));
				Assert.Contains("\"a shopping list\"\n\nThis is not a valid video link.", window.Dialogs[0]);
				Assert.Equal(0, window.View.Items.Count);
				// Two links on separate CRLF-separated lines become two rows.
				Clipboard.SetText(Link("sunrise01") + "\r\n" + Link("ocean03"));
				window.Click("pasteButton");
				Detected(window, 2);
				// Add again makes a second row for the same link, so two Ready rows contain
				// sunrise01 afterwards.
				RightClick(window, window.Item("sunrise01"), "menuAddAgain");
				Assert.True(window.WaitUntil(() => window.View.Items.Count(item => item.Url.Contains("sunrise01") && item.State == Ready) == 2));
			}
		}

		[Fact]
		public void ATextFileOfLinksOnTheCommandLineIsImported()
		{
			// The "N" format gives 32 hex digits without hyphens, so each run gets a file name of
			// its own.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			// The lines are link, empty, link; because Detected needs exactly two items, the empty
			// line must add nothing.
			File.WriteAllText(file, Link("sunrise01") + "\r\n\r\n" + Link("citywalk02") + "\r\n");
			using (MainWindow window = new MainWindow(new[] { file }))
			{
				Detected(window, 2);
			}
			File.Delete(file);
		}

		[Fact]
		public void TheStopButtonStopsTheDownloadAndItCanStartAgain()
		{
			// The item is caught while Downloading, so the stop acts on a running download.
			using (MainWindow window = Window("citywalk02"))
			{
				window.Click("downloadButton");
				Assert.True(window.WaitForState("citywalk02", DliItem.ItemState.Downloading));
				// Stop returns the item to Ready at once, checked with no wait.
				window.Click("stopButton");
				Assert.Equal(Ready, window.Item("citywalk02").State);
				// With a 3-second limit, false means Completed was not reached, so the stopped
				// download did not go on in the background.
				Assert.False(window.WaitForState("citywalk02", Completed, 3));
				window.Click("downloadButton");
				Assert.True(window.WaitForState("citywalk02", Completed));
			}
		}

		[Fact]
		public void ARowsStartButtonDownloadsThatItemAloneAndItsStopButtonStopsIt()
		{
			using (MainWindow window = Window("sunrise01", "citywalk02"))
			{
				// ClickRow raises the row's action directly, without a mouse click; starting one
				// row leaves the other at Ready, as checked after the first completes.
				window.ClickRow(window.Item("sunrise01"), ListItemActionType.StartButtonClicked);
				Assert.True(window.WaitForState("sunrise01", Completed));
				Assert.Equal(Ready, window.Item("citywalk02").State);
				window.ClickRow(window.Item("citywalk02"), ListItemActionType.StartButtonClicked);
				Assert.True(window.WaitForState("citywalk02", DliItem.ItemState.Downloading));
				window.ClickRow(window.Item("citywalk02"), ListItemActionType.StopButtonClicked);
				Assert.Equal(Ready, window.Item("citywalk02").State);
				Assert.False(window.WaitForState("citywalk02", Completed, 3));
			}
		}

		[Fact]
		public void RemoveSelectedTakesTheSelectedRowAndRemoveAllTheRest()
		{
			using (MainWindow window = Window("sunrise01", "citywalk02", "ocean03"))
			{
				RightClick(window, window.Item("citywalk02"), "menuRemove");
				// The expected titles follow the view's Items order, which puts ocean03's row
				// first here, not the order the links were given.
				Assert.Equal(new[] { "Ocean Waves", "Sunrise over the Hills" }, window.View.Items.Select(item => item.Title));
				// Remove all clears every row, whichever row the menu was opened on.
				RightClick(window, window.Item("ocean03"), "menuRemoveAll");
				Assert.Equal(0, window.View.Items.Count);
			}
		}

		[Fact]
		public void RemoveHistoryItemsTakesTheRestoredItemsAndLeavesTheNewOnes()
		{
			// Both windows save history, so the second restores what the first completed.
			Action<PropsProvider> history = provider => provider.Set("SaveHistory", true);
			using (MainWindow window = Window(history, "sunrise01"))
			{
				window.Click("downloadButton");
				Assert.True(window.WaitForState("sunrise01", Completed));
			}
			// freshSettings false keeps the registry key and history folder that the first window
			// left, so sunrise01 comes back Completed.
			using (MainWindow window = new MainWindow(new[] { Link("citywalk02") }, history, false))
			{
				Assert.True(window.WaitForState("citywalk02", Ready));
				Assert.Equal(Completed, window.Item("sunrise01").State);
				// The menu is opened on the new row, yet only the restored row is removed.
				RightClick(window, window.Item("citywalk02"), "menuRemoveHistory");
				Assert.Equal(new[] { "A Walk in the City" }, window.View.Items.Select(item => item.Title));
			}
		}

		[Fact]
		public void CopyTitlesAndCopyLinksPutTheSelectedRowsOnTheClipboard()
		{
			using (MainWindow window = Window("sunrise01", "ocean03"))
			{
				// Control adds row 1 to the selection as a ctrl-click would, so both rows are
				// copied.
				window.View.SelectRow(0, Keys.None);
				window.View.SelectRow(1, Keys.Control);
				RightClick(window, window.Item("sunrise01"), "menuCopyTitles");
				// Titles are joined by "\n" in the view's row order, with no trailing newline.
				Assert.Equal("Ocean Waves\nSunrise over the Hills", Clipboard.GetText());
				RightClick(window, window.Item("sunrise01"), "menuCopyLinks");
				// Links follow the same row order, so ocean03's link comes first.
				Assert.Equal(Link("ocean03") + "\n" + Link("sunrise01"), Clipboard.GetText());
			}
		}

		[Fact]
		public void ChangeFolderSendsTheSelectedItemsFileThere()
		{
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			using (MainWindow window = Window("sunrise01"))
			{
				// The dialog that opens is a form whose non-public "owner" field holds the
				// FolderBrowserDialog; its SelectedPath is set there before OK is clicked.
				window.Answer = dialog =>
				{
					((FolderBrowserDialog)dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).SelectedPath = folder;
					dialog.Controls.OfType<Button>().First(button => button.Text == "OK").PerformClick();
				};
				// The folder changes before the download, so the file must land in the new folder
				// and not in window.OutputFolder.
				RightClick(window, window.Item("sunrise01"), "menuChangeFolder");
				window.Click("downloadButton");
				Assert.True(window.WaitForState("sunrise01", Completed));
				// The file name is the video's title plus the format's extension.
				Assert.True(File.Exists(Path.Combine(folder, "Sunrise over the Hills.mp4")));
			}
			Directory.Delete(folder, true);
		}

		[Fact]
		public void SaveLinksWritesTheListsLinksToTheChosenFile()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			using (MainWindow window = Window("sunrise01", "ocean03"))
			{
				window.Answer = dialog =>
				{
					// The file name goes into the editable combo box, the one with DropDown style,
					// before Save is clicked.
					dialog.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
					dialog.Controls.OfType<Button>().First(button => button.Text == "Save").PerformClick();
				};
				RightClick(window, window.Item("sunrise01"), "menuSaveLinks");
				// Every row's link is written one per line, in the order the links were given,
				// though the menu was opened on a single row.
				Assert.Equal(new[] { Link("sunrise01"), Link("ocean03") }, File.ReadAllLines(file));
			}
			File.Delete(file);
		}

		[Fact]
		public void ThePresetsMenuAndTheFormatsDialogChangeAnItemsFormat()
		{
			using (MainWindow window = Window("sunrise01"))
			{
				DliItem video = window.Item("sunrise01");
				// The menu is opened on the row first, so its presets submenu is set up before one
				// of its items is clicked.
				RightClick(window, video, "menuPresets");
				window.Get<ToolStripMenuItem>("menuPresets").DropDownItems.Cast<ToolStripItem>().First(item => item.Text.StartsWith("WebM 360p")).PerformClick();
				// Choosing the preset named "WebM 360p" gives the item the format labelled "WebM
				// 640x360".
				Assert.Equal("WebM 640x360", video.SelectedFormat);
				// The formats dialog is answered by checking the radio button named file5 and
				// clicking OK; the row's format button opens it.
				window.Answer = dialog =>
				{
					((RadioButton)dialog.Controls.Find("file5", true)[0]).Checked = true;
					((Button)dialog.Controls.Find("okButton", true)[0]).PerformClick();
				};
				window.ClickRow(video, ListItemActionType.FormatButtonClicked);
				// The answer comes from MainWindow's dialog timer, so the new format is waited
				// for, not read at once.
				Assert.True(window.WaitUntil(() => video.SelectedFormat == "FLV 320x240"));
			}
		}

		[Fact]
		public void NumberingPrefixesTheFileNamesInTheListsOrderAndAFileAlreadyThereIsKept()
		{
			// Numbering prefixes each name with a three-digit number and " - ".
			using (MainWindow window = Window(provider => provider.Set("EnumerateOutputFileNames", true), "sunrise01", "ocean03"))
			{
				window.Click("downloadButton");
				Assert.True(window.WaitUntil(() => window.View.Items.All(item => item.State == Completed)));
				// The names are sorted before comparing, so finish order does not matter; 001 goes
				// to sunrise01, the first link.
				Assert.Equal(new[] { "001 - Sunrise over the Hills.mp4", "002 - Ocean Waves.mp4" }, Directory.GetFiles(window.OutputFolder).Select(Path.GetFileName).OrderBy(name => name));
			}
			// The second window has an OutputFolder of its own, which starts out empty.
			using (MainWindow window = Window(provider => provider.Set("SkipDownloading", true), "sunrise01"))
			{
				// CreateDirectory makes the folder if it is not there yet; the file takes the
				// exact name the download would use.
				string file = Path.Combine(Directory.CreateDirectory(window.OutputFolder).FullName, "Sunrise over the Hills.mp4");
				File.WriteAllText(file, "kept");
				window.Click("downloadButton");
				// With SkipDownloading the item is Completed right after the click, with no wait,
				// and the file already there keeps its text.
				Assert.Equal(Completed, window.Item("sunrise01").State);
				Assert.Equal("kept", File.ReadAllText(file));
			}
		}
	}
}
