using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.Controls;
using AlnoZa.Utils;
using Xunit;

namespace FreeYouTubeDownload.Tests
{
	/// <summary>
	/// The main window's list, one test a job: adding links, stopping and starting, removing, copying and saving rows,
	/// changing formats; then the rules of the output file names.
	/// </summary>
	public class MainFormListTests : IClassFixture<MediaSiteFixture>
	{
		private const DliItem.ItemState Ready = DliItem.ItemState.Ready;
		private readonly MediaSiteFixture site;

		public MainFormListTests(MediaSiteFixture site)
		{
			this.site = site;
		}

		private string Link(string id)
		{
			return site.Root + "watch?v=" + id;
		}

		private static MainWindow ReadyWindow(params string[] links)
		{
			MainWindow window = new MainWindow(links);
			Detected(window, links.Length);
			return window;
		}

		/// <summary>Waits until the list holds this many items, each detected to its last event (a download started sooner takes them along).</summary>
		private static void Detected(MainWindow window, int count)
		{
			Assert.True(window.WaitUntil(() => window.View.Items.Count(item => item.State == Ready && ((DliItemInfo)item.UserData).ItemsReadyToDownload) == count));
		}

		/// <summary>Right-clicks the item's row (selecting it unless it is selected) and clicks the menu item.</summary>
		private static void RightClick(MainWindow window, DliItem item, string menuItem)
		{
			Rectangle row = window.View.GetActionBounds(window.View.Items.IndexOf(item), ListItemActionType.RemoveButtonClicked);
			Cursor.Position = window.View.PointToScreen(new Point(row.X + row.Width / 2, row.Y + row.Height / 2));
			window.ClickMenu(menuItem);
		}

		[Fact]
		public void PasteAddsTheClipboardsLinksAndRefusesTextWithoutOne()
		{
			using (MainWindow window = new MainWindow(new string[0]))
			{
				Clipboard.SetText("a shopping list");
				window.Click("startButton");
				Assert.True(window.WaitUntil(() => window.Dialogs.Count > 0));
				Assert.Contains("\"a shopping list\"\n\nThis is not a valid video link.", window.Dialogs[0]);
				Assert.Equal(0, window.View.Items.Count);

				Clipboard.SetText(Link("sunrise01") + "\r\n" + Link("ocean03"));
				window.Click("startButton");
				Assert.True(window.WaitForState("sunrise01", Ready));
				Assert.True(window.WaitForState("ocean03", Ready));
			}
		}

		[Fact]
		public void ATextFileOfLinksOnTheCommandLineIsImported()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, Link("sunrise01") + "\r\n" + Link("citywalk02") + "\r\n");
			using (MainWindow window = new MainWindow(new[] { file }))
			{
				Detected(window, 2);
				Assert.Equal(new[] { "A Walk in the City", "Sunrise over the Hills" }, window.View.Items.Select(item => item.Title));
			}
			File.Delete(file);
		}

		[Fact]
		public void ReAddPutsTheSelectedLinkInTheListAgain()
		{
			using (MainWindow window = ReadyWindow(Link("sunrise01")))
			{
				RightClick(window, window.Item("sunrise01"), "menuProperties");
				Assert.True(window.WaitUntil(() => window.View.Items.Count(item => item.Url.Contains("sunrise01") && item.State == Ready) == 2));
			}
		}

		[Fact]
		public void TheStopButtonStopsTheDownloadAndItCanStartAgain()
		{
			using (MainWindow window = ReadyWindow(Link("citywalk02")))
			{
				window.Click("stopButton");
				Assert.True(window.WaitForState("citywalk02", DliItem.ItemState.Downloading));
				window.Click("actionButton");
				Assert.Equal(Ready, window.Item("citywalk02").State);
				Assert.False(window.WaitForState("citywalk02", DliItem.ItemState.Completed, 3));
				window.Click("stopButton");
				Assert.True(window.WaitForState("citywalk02", DliItem.ItemState.Completed));
			}
		}

		[Fact]
		public void ARowsStartButtonDownloadsThatItemAloneAndItsStopButtonStopsIt()
		{
			using (MainWindow window = ReadyWindow(Link("sunrise01"), Link("citywalk02")))
			{
				window.ClickRow(window.Item("sunrise01"), ListItemActionType.StartButtonClicked);
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Completed));
				Assert.Equal(Ready, window.Item("citywalk02").State);

				window.ClickRow(window.Item("citywalk02"), ListItemActionType.StartButtonClicked);
				Assert.True(window.WaitForState("citywalk02", DliItem.ItemState.Downloading));
				window.ClickRow(window.Item("citywalk02"), ListItemActionType.StopButtonClicked);
				Assert.Equal(Ready, window.Item("citywalk02").State);
				Assert.False(window.WaitForState("citywalk02", DliItem.ItemState.Completed, 3));
			}
		}

		[Fact]
		public void RemoveSelectedTakesTheSelectedRowAndRemoveAllTheRest()
		{
			using (MainWindow window = ReadyWindow(Link("sunrise01"), Link("citywalk02"), Link("ocean03")))
			{
				RightClick(window, window.Item("citywalk02"), "menuOpenFile");
				Assert.Equal(new[] { "Ocean Waves", "Sunrise over the Hills" }, window.View.Items.Select(item => item.Title));
				RightClick(window, window.Item("ocean03"), "menuSaveAll");
				Assert.Equal(0, window.View.Items.Count);
				Assert.True(window.Get<HintPanel>("hintPanel").Visible);
			}
		}

		[Fact]
		public void RemoveHistoryItemsTakesTheRestoredItemsAndLeavesTheNewOnes()
		{
			Action<AlnoZa.AppFx.PropsProvider> history = provider => provider.Set("SaveHistory", true);
			using (MainWindow window = new MainWindow(new[] { Link("sunrise01") }, history))
			{
				Detected(window, 1);
				window.Click("stopButton");
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Completed));
			}
			using (MainWindow window = new MainWindow(new[] { Link("citywalk02") }, history, false))
			{
				Assert.True(window.WaitForState("citywalk02", Ready));
				Assert.Equal(DliItem.ItemState.Completed, window.Item("sunrise01").State);
				RightClick(window, window.Item("citywalk02"), "menuSavePreset");
				Assert.Equal(new[] { "A Walk in the City" }, window.View.Items.Select(item => item.Title));
			}
		}

		[Fact]
		public void CopyTitlesAndCopyLinksPutTheSelectedRowsOnTheClipboard()
		{
			using (MainWindow window = ReadyWindow(Link("sunrise01"), Link("ocean03")))
			{
				window.View.SelectRow(0, Keys.None);
				window.View.SelectRow(1, Keys.Control);
				RightClick(window, window.Item("sunrise01"), "menuMoveUp");
				Assert.Equal("Ocean Waves\nSunrise over the Hills", Clipboard.GetText());
				RightClick(window, window.Item("sunrise01"), "menuRemove");
				Assert.Equal(Link("ocean03") + "\n" + Link("sunrise01"), Clipboard.GetText());
			}
		}

		[Fact]
		public void SaveLinksWritesTheListsLinksToTheChosenFile()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			using (MainWindow window = ReadyWindow(Link("sunrise01"), Link("ocean03")))
			{
				window.Answer = dialog =>
				{
					dialog.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
					dialog.Controls.OfType<Button>().First(button => button.Text == "Save").PerformClick();
				};
				RightClick(window, window.Item("sunrise01"), "menuClearAll");
				Assert.Equal(new[] { Link("sunrise01"), Link("ocean03") }, File.ReadAllLines(file));
			}
			File.Delete(file);
		}

		[Fact]
		public void ThePresetsMenuAndTheFormatsDialogChangeAnItemsFormat()
		{
			using (MainWindow window = ReadyWindow(Link("sunrise01")))
			{
				DliItem video = window.Item("sunrise01");
				RightClick(window, video, "menuPresets");
				window.Get<ToolStripMenuItem>("menuPresets").DropDownItems.Cast<ToolStripItem>().First(item => item.Text.StartsWith("WebM 360p")).PerformClick();
				Assert.Equal("WebM 640x360", video.SelectedFormat);

				window.Answer = dialog =>
				{
					((RadioButton)dialog.Controls.Find("file5", true)[0]).Checked = true;
					((Button)dialog.Controls.Find("okButton", true)[0]).PerformClick();
				};
				window.ClickRow(video, ListItemActionType.FormatButtonClicked);
				Assert.True(window.WaitUntil(() => video.SelectedFormat == "FLV 320x240"));
			}
		}

		[Fact]
		public void NumberingPrefixesTheFileNames()
		{
			using (MainWindow window = new MainWindow(new[] { Link("sunrise01"), Link("ocean03") }, provider => provider.Set("EnumerateOutputFileNames", true)))
			{
				Detected(window, 2);
				window.Click("stopButton");
				Assert.True(window.WaitUntil(() => window.View.Items.All(item => item.State == DliItem.ItemState.Completed)));
				Assert.Equal(new[] { "001 - Sunrise over the Hills.mp4", "002 - Ocean Waves.mp4" }, Directory.GetFiles(window.OutputFolder).Select(Path.GetFileName).OrderBy(name => name));
			}
		}

		[Fact]
		public void AFileAlreadyInTheOutputFolderIsSkipped()
		{
			using (MainWindow window = new MainWindow(new[] { Link("sunrise01") }, provider => provider.Set("SkipDownloading", true)))
			{
				Detected(window, 1);
				string file = Path.Combine(window.OutputFolder, "Sunrise over the Hills.mp4");
				Directory.CreateDirectory(window.OutputFolder);
				File.WriteAllText(file, "kept");
				window.Click("stopButton");
				Assert.Equal(DliItem.ItemState.Completed, window.Item("sunrise01").State);
				Assert.Equal(file, ((DliItemInfo)window.Item("sunrise01").UserData).OutputFullFileName);
				Assert.Equal("kept", File.ReadAllText(file));
			}
		}
	}
}
