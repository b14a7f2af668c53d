/*
 * Shows the options dialog over a PropsProvider read from an in-memory store of fixed sample
 * settings. Write discards everything it is given, so provider.values is the only record of what
 * the dialog wrote back. OK with nothing changed must leave those values equal to the ones read.
 * Cancel after four boxes have been changed must leave them equal too.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.Utils;
using FreeAllDownload;
using Xunit;

namespace FreeYouTubeDownload.Tests
{
	public class OptionsFormTests
	{
		/// <summary>
		/// Read builds a new dictionary on every call, so the expected values in the asserts are a
		/// copy the dialog never touched.
		/// </summary>
		private class MemoryStore : IPropsReader
		{
			public IDictionary<string, object> Read()
			{
				return new Dictionary<string, object>
				{
					{ "CurrentCulture", "en" }, { "AutoPasteUrl", true }, { "AskToPastePlaylist", true }, { "AskToPasteAddedUrls", false },
					{ "ShutDown", false }, { "AutoDownload", true }, { "AutoStart", false }, { "SaveHistory", true },
					{ "GetDetailedInfo", true }, { "NonVisualAccessSupport", false }, { "SkipDownloading", false },
					{ "EnablePresetEditor", true }, { "CreateITunesPlaylist", false }, { "EnableAcceleratedDownload", true },
					{ "DefaultFormatIndex", 1 }, { "SaveOriginalFiles", false }, { "OverrideExistingFiles", true },
					{ "OutputFolder", "/tmp/videos" }, { "ShowInTheBrowserContextMenu", false }, { "UseProxy", true },
					{ "ProxyAddress", "proxy.example.org" }, { "ProxyPort", "8080" }, { "ProxyUserName", "me" }, { "ProxyPassword", "pw" },
					{ "NamePrefix", "yt" }, { "NamePostfix", "" }, { "IncludeOriginalFileName", true }, { "IncludeDownloadDate", false },
					{ "IncludeUploadDate", true }, { "EnumerateOutputFileNames", true }, { "SeparateEnumeration", false },
					{ "SeparatorIndex", 1 }, { "LogLevel", 5 }, { "IsActivated", false }, { "TagsEditingEnabled", true },
					{ "AutoNumberTracks", true }, { "AutoCompleteTags", false }, { "WriteCurrentYearToTags", true },
					{ "DefaultComment", "comment" }, { "AddArtwork", true }, { "CudaAvailableInByHardwareAndDrivers", 2 }
				};
			}

			public void Write(IDictionary<string, object> values)
			{
			}
		}

		/// <summary>
		/// Find searches all nested controls and takes the first match; with no match, indexing the
		/// empty array throws.
		/// </summary>
		private static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>Shows the dialog over the sample settings, lets <paramref name="act"/> work on it, and gives the settings.</summary>
		private static PropsProvider ShowOptions(DialogResult expected, Action<Form> act)
		{
			PropsProvider provider = new PropsProvider(new MemoryStore());
			// ShowModal returns the DialogResult, which is compared with the expected one.
			using (Form parent = new Form { Text = "Free YouTube Download" })
			using (OptionsForm form = new OptionsForm(parent))
			{
				// Three video presets fill the default format box, so index 2 set in ChangeBoxes
				// exists, as does the stored DefaultFormatIndex of 1.
				form.FillVideoPresets(new List<Preset> { new Preset { Name = "MP4 720p" }, new Preset { Name = "MP4 360p" }, new Preset { Name = "FLV 360p" } });
				// act runs from Shown, so the dialog is visible and its modal loop is running when
				// the buttons are clicked.
				form.Shown += (sender, e) => act(form);
				Assert.Equal(expected, form.ShowModal(provider));
			}
			return provider;
		}

		/// <summary>
		/// Four settings are changed through a text box, a check box and two combo boxes, so Cancel
		/// is tested against each kind of control.
		/// </summary>
		private static void ChangeBoxes(Form form)
		{
			Find<TextBox>(form, "txtProxyAddress").Text = "other.example.org";
			Find<CheckBox>(form, "chkSaveHistory").Checked = false;
			Find<ComboBox>(form, "ctrlDefaultVideoFormatCombo").SelectedIndex = 2;
			Find<ComboBox>(form, "cbxLogLevel").SelectedIndex = 1;
		}

		[Fact]
		public void OkWritesBackWhatWasShown()
		{
			PropsProvider provider = ShowOptions(DialogResult.OK, f => f.AcceptButton.PerformClick());

			// Assert.Equal compares the dictionaries by content, so every key and value must
			// round-trip unchanged through the dialog.
			Assert.Equal(new MemoryStore().Read(), provider.values);
		}

		[Fact]
		public void CancelChangesNothing()
		{
			PropsProvider provider = ShowOptions(DialogResult.Cancel, f =>
			{
				ChangeBoxes(f);
				f.CancelButton.PerformClick();
			});

			Assert.Equal(new MemoryStore().Read(), provider.values);
		}
	}
}
