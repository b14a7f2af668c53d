/*
 * Each test opens the program's real main window through the MainWindow host, with links and
 * option overrides. It then clicks buttons, rows and menus. Answer puts a callback on
 * window.Answer that acts on forms of the wanted type and closes any other. After running the
 * opening action, it waits until window.Dialogs has grown and no form of that type is still open.
 * Texts recorded in Dialogs also carry the completion and statistics messages. Several tests open
 * a second window to check what the first one saved on closing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlnoZa.Controls;
using AlnoZa.Utils;
using AlnoZa.AppFx;
using FreeAllDownload;
using Microsoft.Win32;
using Xunit;

namespace FreeYouTubeDownload.Tests
{
	/// <summary>
	/// The main window's dialogs, opened by its own buttons, rows and menus and answered as they show; its history.
	/// </summary>
	public class MainFormDialogTests : IClassFixture<MediaSiteFixture>
	{
		private readonly MediaSiteFixture site;

		public MainFormDialogTests(MediaSiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// Searches the form's whole control tree by name and takes the first match. If no control
		/// has that name, indexing the empty result throws.
		/// </summary>
		private static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>Opens a dialog of type <typeparamref name="T"/>, answers it (others are closed), waits until it is gone.</summary>
		private static void Answer<T>(MainWindow window, Action open, Action<T> answer) where T : Form
		{
			// The count taken before opening makes the wait require a new entry, not one left by
			// an earlier dialog.
			int before = window.Dialogs.Count;
			window.Answer = form => { if (form is T) answer((T)form); else form.Close(); };
			open();
			// The wait is over only once a new dialog has been recorded and no form of type T
			// remains open.
			Assert.True(window.WaitUntil(() => window.Dialogs.Count > before && !Application.OpenForms.OfType<T>().Any()));
		}

		[Fact]
		public void ThePlaylistDialogUnchecksAVideoAndOnlyTheCheckedOneIsDownloaded()
		{
			// The override makes a video link with a list parameter load as the playlist it
			// belongs to, as the Kind assert shows.
			using (MainWindow window = new MainWindow(new[] { site.Root + "watch?v=ocean03&list=calm" }, p => p.Set("PasteVideoAsPlaylist", true)))
			{
				Assert.True(window.WaitForState("list=calm", DliItem.ItemState.Ready));
				DliItem playlist = window.Item("list=calm");
				Assert.Equal(DliItem.ItemKind.Playlist, playlist.Kind);
				Assert.Equal(2, playlist.VideoCount);
				// The playlist's videos must be detected before its format button opens the
				// dialog.
				Assert.True(window.WaitUntil(() => MainWindow.Info(playlist).ItemsReadyToDownload));
				Answer<PlaylistForm>(window, () => window.ClickRow(playlist, ListItemActionType.FormatButtonClicked), form =>
				{
					// The dialog fills its list in steps; it is done once it redraws again.
					DliView view = Find<DliView>(form, "itemView");
					// A call that comes earlier does nothing and leaves the dialog open.
					if (view.Items.Count == 2 && view.RefreshUpdateOnItemCountChanged)
					{
						DliItem sunrise = view.Items.First(video => video.Url.Contains("sunrise01"));
						// OnRowAction is not public, so reflection raises the check-box click the
						// row itself would raise. This unchecks the sunrise video.
						typeof(DliView).GetMethod("OnRowAction", BindingFlags.Instance | BindingFlags.NonPublic)
							.Invoke(view, new object[] { new DliView.RowActionEventArgs(sunrise, ListItemActionType.CheckClicked, false) });
						Find<Button>(form, "okButton").PerformClick();
					}
				});
				// Only the ocean video stays checked, so the playlist's duration becomes that
				// video's 00:00:06.
				Assert.Equal(1, playlist.CheckedVideoCount);
				Assert.Equal("00:00:06", playlist.Duration);

				window.Click("downloadButton");
				Assert.True(window.WaitForState("list=calm", DliItem.ItemState.Completed));
				// The playlist's files go into a folder named after the playlist, and only the
				// checked video is written there.
				Assert.Equal(new[] { "Ocean Waves.mp4" }, Directory.GetFiles(Path.Combine(window.OutputFolder, "Calm Evenings")).Select(Path.GetFileName));
			}
		}

		[Fact]
		public void TheOptionsDialogChangesTheOutputFolderAndTheScreenReaderMode()
		{
			using (MainWindow window = new MainWindow(new[] { site.Root + "watch?v=sunrise01" }))
			{
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Ready));
				string other = Path.Combine(window.OutputFolder, "other");
				Answer<OptionsForm>(window, () => window.Click("optionsButton"), form =>
				{
					Find<TextBox>(form, "txtOutputFolder").Text = other;
					Find<CheckBox>(form, "chkNonVisualAccessSupport").Checked = true;
					form.AcceptButton.PerformClick();
				});
				// Blind is the view's mode for the non-visual access option ticked in the dialog.
				Assert.True(window.View.Blind);

				window.Click("downloadButton");
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Completed));
				// The file lands in the folder typed into the dialog, not in the default output
				// folder.
				Assert.True(File.Exists(Path.Combine(other, "Sunrise over the Hills.mp4")));
			}
		}

		[Fact]
		public void AStoredActivationLeavesAcceleratedDownloadOff()
		{
			// Removes the program's registry key, with no error if it is absent, and stores only
			// IsActivated = 1. The window therefore starts from that one stored value.
			Registry.CurrentUser.DeleteSubKeyTree(DvsMain.appRegKey, false);
			Registry.CurrentUser.CreateSubKey(DvsMain.appRegKey).SetValue("IsActivated", 1);
			using (MainWindow window = new MainWindow(new string[0], null, false))
			{
				bool enabled = true;
				Answer<OptionsForm>(window, () => window.Click("optionsButton"), form =>
				{
					enabled = Find<CheckBox>(form, "chkAcceleratedDownload").Enabled;
					form.Close();
				});
				// The stored flag by itself leaves the accelerated download check box disabled.
				Assert.False(enabled);
			}
		}

		[Fact]
		public void TheLogLevelChosenInOptionsIsShownAgain()
		{
			using (MainWindow window = new MainWindow(new string[0]))
			{
				Answer<OptionsForm>(window, () => window.Click("optionsButton"), form =>
				{
					// Index 2 is picked and accepted. The second opening below must show it again.
					Find<ComboBox>(form, "cbxLogLevel").SelectedIndex = 2;
					form.AcceptButton.PerformClick();
				});
				int level = -1;
				Answer<OptionsForm>(window, () => window.Click("optionsButton"), form =>
				{
					level = Find<ComboBox>(form, "cbxLogLevel").SelectedIndex;
					form.Close();
				});
				Assert.Equal(2, level);
			}
		}

		[Fact]
		public void ThePresetEditorRenamesThePresetAndSavesThePresets()
		{
			// The editor rewrites Presets.xml next to the main assembly. So the text is saved
			// first and written back in finally, even when an assert fails.
			string presets = Path.Combine(Path.GetDirectoryName(typeof(Main).Assembly.Location), "data", "Presets.xml");
			string saved = File.ReadAllText(presets);
			try
			{
				using (MainWindow window = new MainWindow(new string[0]))
				{
					Answer<AlnoZa.PresetEditor.PresetEditor>(window, () => window.Click("editPresetButton"), form =>
					{
						Find<TextBox>(form, "nameTextBox").Text = "MP4 Full HD";
						Find<Button>(form, "okButton").PerformClick();
					});
					// The renamed preset stays the selected one, the first category stays
					// selected, and the name reaches the file on disk.
					Assert.Equal("MP4 Full HD", ((Preset)window.Get<ComboBox>("presetComboBox").SelectedItem).Name);
					Assert.Equal(0, window.Get<ComboBox>("categoryComboBox").SelectedIndex);
					Assert.Contains("MP4 Full HD", File.ReadAllText(presets));
				}
			}
			finally
			{
				File.WriteAllText(presets, saved);
			}
		}

		[Fact]
		public void TheTagsEditorGivesTheMp3ItsTitle()
		{
			using (MainWindow window = new MainWindow(new[] { site.Root + "watch?v=sunrise01", site.Root + "watch?v=gone404" }))
			{
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Ready));
				// The second link is expected to fail detection, so the selection below mixes a
				// failed row with a ready one.
				Assert.True(window.WaitForState("gone404", DliItem.ItemState.Failed));
				DliItem video = window.Item("sunrise01");
				// Category index 1 gives an output whose tags TagLib reads back below.
				window.Get<ComboBox>("categoryComboBox").SelectedIndex = 1;
				// The failed link above it, selected too, has no tags: the title is the video's all the same.
				window.View.SelectItem(window.Item("gone404"));
				// Ctrl adds the video to the selection that already holds the failed row.
				window.View.SelectRow(window.View.Items.IndexOf(video), Keys.Control);
				// The tags button is enabled although one selected item failed.
				Assert.True(window.Get<Button>("tagsButton").Enabled);
				Answer<TagsForm>(window, () => window.Click("tagsButton"), form =>
				{
					Find<TextBox>(form, "titleTextBox").Text = "Morning";
					Find<Button>(form, "okButton").PerformClick();
				});

				window.Click("downloadButton");
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Completed));
				// Reading the title back from the written file shows that the edited title reached
				// it.
				using (TagLib.File tags = TagLib.File.Create(MainWindow.Info(video).OutputFullFileName))
				{
					Assert.Equal("Morning", tags.Tag.Title);
				}
			}
		}

		[Fact]
		public void WithScreenReadersADownloadEndsInTheCompleteWindowAndTheStatisticsCountItsBytes()
		{
			using (MainWindow window = new MainWindow(new[] { site.Root + "watch?v=sunrise01" }, p => p.Set("NonVisualAccessSupport", true)))
			{
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Ready));
				window.Click("downloadButton");
				Assert.True(window.WaitUntil(() => window.Dialogs.Count > 0));
				// With the screen-reader option, completion appears as a recorded dialog whose
				// text begins "Downloading completed".
				Assert.StartsWith("Downloading completed", window.Dialogs[0]);

				window.ClickMenu("menuStatistics");
				Assert.True(window.WaitUntil(() => window.Dialogs.Count > 1));
				long bytes = new FileInfo(MainWindow.Info(window.Item("sunrise01")).OutputFullFileName).Length;
				// Statistics show the bytes in kilobytes with one decimal. For example, a
				// 10,240-byte file reads "10.0 KB".
				Assert.Contains((bytes / 1024.0).ToString("0.0") + " KB", window.Dialogs[1]);
			}
		}

		[Theory]
		[InlineData(true, "001", "002")]
		[InlineData(false, "002", "003")]
		public void APlaylistIsNumberedFromOneOnlyWithSeparateEnumeration(bool separate, string first, string second)
		{
			string[] links = { site.Root + "watch?v=citywalk02", site.Root + "watch?v=ocean03&list=calm" };
			using (MainWindow window = new MainWindow(links, p =>
			{
				p.Set("PasteVideoAsPlaylist", true);
				p.Set("EnumerateOutputFileNames", true);
				p.Set("SeparateEnumeration", separate);
			}))
			{
				// Both rows, including the playlist's videos, must be detected before a single
				// click downloads them all.
				Assert.True(window.WaitUntil(() => window.View.Items.Count == 2 && window.View.Items.All(item => MainWindow.Info(item).ItemsReadyToDownload)));
				window.Click("downloadButton");
				Assert.True(window.WaitUntil(() => window.View.Items.All(item => item.State == DliItem.ItemState.Completed)));
				string calm = "Calm Evenings" + Path.DirectorySeparatorChar;
				// With separate enumeration the playlist numbers its files from 001 on its own.
				// Without it, numbering goes on after the single video's 001, so the playlist gets
				// 002 and 003. The paths are made relative to the output folder and sorted.
				Assert.Equal(new[] { "001 - A Walk in the City.mp4", calm + first + " - Ocean Waves.mp4", calm + second + " - Sunrise over the Hills.mp4" },
					Directory.GetFiles(window.OutputFolder, "*", SearchOption.AllDirectories).Select(file => file.Substring(window.OutputFolder.Length + 1)).OrderBy(file => file));
			}
		}

		[Fact]
		public void FinishedAndFailedItemsComeBackInTheNextWindowAndRefreshReloadsThem()
		{
			// Kept from the first window so the reopened window's failure text can be compared
			// with it.
			string error;
			using (MainWindow window = new MainWindow(new[] { site.Root + "watch?v=sunrise01", site.Root + "watch?v=gone404" }))
			{
				Assert.True(window.WaitForState("gone404", DliItem.ItemState.Failed));
				error = MainWindow.Info(window.Item("gone404")).LastErrorMessage;
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Ready));
				window.Click("downloadButton");
				Assert.True(window.WaitForState("sunrise01", DliItem.ItemState.Completed));
			}
			// This window gets no links, so its two rows can only come from the history the first
			// window left.
			using (MainWindow window = new MainWindow(new string[0], null, false))
			{
				Assert.Equal(2, window.View.Items.Count);
				DliItem video = window.Item("sunrise01");
				Assert.Equal(DliItem.ItemState.Completed, video.State);
				Assert.Equal("Sunrise over the Hills", video.Title);
				Assert.EndsWith("Sunrise over the Hills.mp4", MainWindow.Info(video).OutputFullFileName);
				DliItem missing = window.Item("gone404");
				Assert.Equal(DliItem.ItemState.Failed, missing.State);
				// The failure code 5022 and its message survive the reload.
				Assert.Equal(5022ul, MainWindow.Info(missing).LastError);
				Assert.Equal(error, MainWindow.Info(missing).LastErrorMessage);

				// Removing the history empties the list. Refresh brings both items back and hides
				// the hint panel, and a second Refresh does not add duplicates.
				window.ClickMenu("menuRemoveHistory");
				Assert.Equal(0, window.View.Items.Count);
				window.ClickMenu("menuRefresh");
				Assert.Equal(2, window.View.Items.Count);
				Assert.False(window.Get<HintPanel>("hintPanel").Visible);
				window.ClickMenu("menuRefresh");
				Assert.Equal(2, window.View.Items.Count);
			}
			// Without SaveHistory the history is not shown, and closing forgets it.
			using (MainWindow window = new MainWindow(new string[0], p => p.Set("SaveHistory", false), false))
			{
				Assert.Equal(0, window.View.Items.Count);
			}
			using (MainWindow window = new MainWindow(new string[0], p => p.Set("SaveHistory", true), false))
			{
				// Zero rows here show that the previous window's close dropped the history, not
				// just hid it.
				Assert.Equal(0, window.View.Items.Count);
			}
		}
	}
}
