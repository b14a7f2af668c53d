/*
 * Tests open a MainWindow with site links on its command line, or with none, and read results back
 * through the window's private controls and the DliItemInfo held in each item's UserData. Waits go
 * through WaitForState, so a test fails when an item does not reach its state within 60 seconds.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.Controls;
using AlnoZa.Utils;
using Xunit;

namespace FreeYouTubeDownload.Tests
{
	/// <summary>
	/// One test a job of the main window, against the stand-in site.
	/// </summary>
	public class MainFormTests : IClassFixture<MediaSiteFixture>
	{
		/// <summary>
		/// Root gives the site's base URL with a trailing slash, to which "watch?v=" and an id are
		/// added.
		/// </summary>
		private readonly MediaSiteFixture site;

		public MainFormTests(MediaSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void StartShowsTheCategoriesThePresetsAndTheHintOnAnEmptyList()
		{
			using (MainWindow window = new MainWindow(new string[0]))
			{
				ComboBox categories = window.Get<ComboBox>("categoryComboBox");
				// The categories appear in this order with the first selected, and the preset box
				// starts on the preset named "MP4 1080p".
				Assert.Equal(new[] { "Original formats", "MP3 audio", "MP4 video" }, categories.Items.Cast<string>());
				Assert.Equal(0, categories.SelectedIndex);
				Assert.Equal("MP4 1080p", ((Preset)window.Get<ComboBox>("presetComboBox").SelectedItem).Name);
				// The hint panel shows only while the list is empty; it is hidden once a link is
				// detected.
				Assert.True(window.Get<HintPanel>("hintPanel").Visible);
			}
		}

		[Fact]
		public void LinksOfTheCommandLineAreDetectedAndAMissingVideoFailsWithItsError()
		{
			using (MainWindow window = new MainWindow(new[] { site.Root + "watch?v=sunrise01", site.Root + "watch?v=gone404" }))
			{
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Ready));
				DliItem video = window.Item("sunrise01");
				Assert.Equal("Sunrise over the Hills", video.Title);
				Assert.Equal("00:00:05", video.Duration);
				// Four files are detected for the video, and the item's selected format reads "MP4
				// 640x360".
				Assert.Equal(4, MainWindow.Info(video).ItemFiles.Count);
				Assert.Equal("MP4 640x360", video.SelectedFormat);
				Assert.NotNull(video.Image);
				Assert.False(window.Get<HintPanel>("hintPanel").Visible);

				// The missing video ends in Failed; its LastError is compared as stored, and Learn
				// more opens a dialog holding LastErrorMessage.
				Assert.True(window.WaitForState("gone404", DliItem.ItemState.Failed));
				DliItem missing = window.Item("gone404");
				Assert.Equal(5022ul, MainWindow.Info(missing).LastError);
				window.ClickRow(missing, ListItemActionType.LearnMoreButtonClicked);
				Assert.True(window.WaitUntil(() => window.Dialogs.Count > 0));
				Assert.Contains(MainWindow.Info(missing).LastErrorMessage, window.Dialogs[0]);
			}
		}

		[Fact]
		public void DownloadAllSavesTheChosenFileInTheOutputFolder()
		{
			using (MainWindow window = new MainWindow(new[] { site.Root + "watch?v=sunrise01" }))
			{
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Ready));
				window.Click("downloadButton");
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Completed));
				string file = MainWindow.Info(window.Item("sunrise01")).OutputFullFileName;
				Assert.Equal(Path.Combine(window.OutputFolder, "Sunrise over the Hills.mp4"), file);
				// More than 1000 bytes shows that the file holds downloaded data and is not just
				// created.
				Assert.True(new FileInfo(file).Length > 1000);
			}
		}

		[Fact]
		public void AConvertingCategoryGivesAnMp3WithTheVideosTags()
		{
			using (MainWindow window = new MainWindow(new[] { site.Root + "watch?v=sunrise01" }))
			{
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Ready));
				// Index 1 is "MP3 audio" in the list checked by the first test, so the download is
				// followed by conversion.
				window.Get<ComboBox>("categoryComboBox").SelectedIndex = 1;
				window.Click("downloadButton");
				// The item's Status is the failure message, so a conversion error shows in the
				// test output.
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Completed), window.Item("sunrise01").Status);
				string file = MainWindow.Info(window.Item("sunrise01")).OutputFullFileName;
				Assert.Equal(".mp3", Path.GetExtension(file));
				// TagLib opens the MP3 to check that the title and a single front-cover image were
				// written into its tags.
				using (TagLib.File tags = TagLib.File.Create(file))
				{
					Assert.Equal("Sunrise over the Hills", tags.Tag.Title);
					Assert.Equal(TagLib.PictureType.FrontCover, tags.Tag.Pictures.Single().Type);
					Assert.StartsWith("image/", tags.Tag.Pictures[0].MimeType);
				}
			}
		}

		[Fact]
		public void PauseAllHoldsTheDownloadAndResumeAllFinishesIt()
		{
			using (MainWindow window = new MainWindow(new[] { site.Root + "watch?v=citywalk02" }))
			{
				Assert.True(window.WaitForState("citywalk02", DliItem.ItemState.Ready));
				window.Click("downloadButton");
				Assert.True(window.WaitForState("citywalk02", DliItem.ItemState.Downloading));
				window.ClickMenu("menuPauseAll");
				// Pause all sets Paused at once, with no wait, and the 3-second check shows the
				// download does not finish while paused.
				Assert.Equal(DliItem.ItemState.Paused, window.Item("citywalk02").State);
				Assert.False(window.WaitForState("citywalk02", DliItem.ItemState.Completed, 3));
				window.ClickMenu("menuResumeAll");
				Assert.True(window.WaitForState("citywalk02", DliItem.ItemState.Completed));
			}
		}
	}
}
