/*
 * Writes the dialog's controls into the base form's provider when OK is clicked, and keeps
 * controls enabled or disabled by rules that depend on other controls. The rule methods set only
 * the Enabled state of controls, and OnValueChanged runs the ones that follow typed text or check
 * marks. Those rules matter when saving: DoGetControlValues skips some keys whose control is
 * disabled or whose combo has no selection, so the stored value stays as it was. The tags tab is
 * optional and is guarded for null both when texts are set and when values are saved.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AlnoZa.DialogForms;
using AlnoZa.Utils;
using App.Presets;
using AppFxApi = AlnoZa.AppFxApi;

namespace FreeAllDownload {
	/// <summary>
	/// The options dialog: <see cref="OptionsFormBase.ShowModal"/> fills it from the settings (DoSetControlValues);
	/// OK writes every control back under the key it was read from, Cancel leaves the settings alone.
	/// </summary>
	public partial class OptionsForm : OptionsFormBase {
		/// <summary>The file name separators (text, name) in the order of the setting SeparatorIndex.</summary>
		private KeyValuePair<string, string>[] separators = new KeyValuePair<string, string>[0];

		private ComparableValue presetMode;
		private int languageIndex;

		public OptionsForm(Form parent) : base(parent) {
			InitializeComponent();
		}

		/// <summary>
		/// Sets every caption and rebuilds the log level list; the tag captions are set only when
		/// the tags tab exists.
		/// </summary>
		private void ApplyLocalizedTexts() {
			Text = "Options";
			tabGeneral.Text = "General";
			tabDownload.Text = "Download";
			tabNaming.Text = "File names";
			tabProxy.Text = "Proxy";
			tabActivation.Text = "Activation and log";
			chkAutoPasteUrl.Text = "Paste links from the clipboard automatically";
			chkAskToPastePlaylist.Text = "Ask whether to paste the whole playlist";
			chkAskToPasteAddedUrls.Text = "Ask before pasting links that are already in the list";
			chkAutoDownload.Text = "Start downloading as soon as a link is added";
			chkAutoStart.Text = "Start the program when Windows starts";
			chkShutDown.Text = "Shut the computer down when all downloads are done";
			chkSaveHistory.Text = "Keep the history of downloaded videos";
			chkNonVisualAccessSupport.Text = "Support screen readers";
			chkShowInBrowserContextMenu.Text = "Show the program in the browser's context menu";
			chkEnablePresetEditor.Text = "Enable the preset editor";
			chkCreateITunesPlaylist.Text = "Add converted files to an iTunes playlist";
			lblLanguage.Text = "Language:";
			lblOutputFolder.Text = "Output folder:";
			lblDefaultVideoFormat.Text = "Default video format:";
			chkGetDetailedInfo.Text = "Get detailed video information (exact file sizes)";
			chkSkipDownloading.Text = "Skip videos whose file is already in the output folder";
			chkOverrideExistingFiles.Text = "Overwrite existing files";
			chkSaveOriginalFiles.Text = "Keep the downloaded files after conversion";
			chkAcceleratedDownload.Text = "Accelerated download";
			chkUseCuda.Text = "Convert with NVIDIA CUDA";
			lblNamePrefix.Text = "Prefix:";
			lblNamePostfix.Text = "Postfix:";
			chkIncludeOriginalFileName.Text = "Include the video title";
			chkIncludeUploadDate.Text = "Include the upload date";
			chkIncludeDownloadDate.Text = "Include the download date";
			chkEnumerateOutputFileNames.Text = "Number the files";
			chkSeparateEnumeration.Text = "Number each playlist separately";
			lblSeparator.Text = "Separator:";
			lblHint.Text = "A file name is the number and \" - \", then the prefix, the title,\\nthe dates and the postfix, joined by the separator.";
			// The field's summary ties each pair's position to the value stored as SeparatorIndex,
			// so the order of the entries carries meaning.
			separators = new[] {
				new KeyValuePair<string, string>(" ", "space"),
				new KeyValuePair<string, string>("_", "underscore"),
				new KeyValuePair<string, string>("-", "hyphen"),
				new KeyValuePair<string, string>(".", "dot")
			};
			chkUseProxy.Text = "Use a proxy server";
			lblProxyAddress.Text = "Address:";
			lblProxyPort.Text = "Port:";
			lblProxyUserName.Text = "User name:";
			lblProxyPassword.Text = "Password:";
			// tabTags may be null, so every tag control is touched only inside this check;
			// DoGetControlValues uses the same guard.
			if (tabTags != null) {
				tabTags.Text = "Tags";
				chkAutoNumberTracks.Text = "Number the tracks of a playlist";
				rbAutoCompleteTags.Text = "Fill the tags from the video title";
				rbNoAutoCompleteTags.Text = "Leave the tags as they are";
				chkWriteCurrentYearToTags.Text = "Write the current year";
				lblDefaultComment.Text = "Comment:";
				chkAddArtwork.Text = "Add the video's picture as the cover";
			}
			label1.Text = "Accelerated download and conversion with NVIDIA CUDA work in the activated program only.";
			chkEnableLogging.Text = "Write a log, level:";
			// Clearing Items resets SelectedIndex to -1, so the chosen level is saved first and
			// restored after the list is rebuilt; item i stands for level i + 1, which
			// DoGetControlValues stores.
			var level = cbxLogLevel.SelectedIndex;
			cbxLogLevel.Items.Clear();
			cbxLogLevel.Items.AddRange(new object[] { "1 fatal", "2 errors", "3 warnings", "4 information", "5 debug", "6 trace" });
			cbxLogLevel.SelectedIndex = level;
			btnOK.Text = "OK";
			btnCancel.Text = "Cancel";
		}

		private void SetOutputFolder(string folder) {
			txtOutputFolder.Text = folder;
		}

		/// <summary>
		/// When not activated, the two options are unchecked and disabled, so DoGetControlValues
		/// writes neither key and their stored values stay as they were; when activated, only the
		/// label changes and the checkboxes are left as they are.
		/// </summary>
		private void SetNotActivatedState(bool notActivated) {
			lblActivationState.Text = notActivated ? "Not activated" : "Activated";
			if (!notActivated) return;
			chkAcceleratedDownload.Enabled = chkAcceleratedDownload.Checked = false;
			chkUseCuda.Enabled = chkUseCuda.Checked = false;
		}

		private void UpdatePresetControls() {
			// An empty format list leaves SelectedIndex at -1, which DoGetControlValues skips, so
			// the stored format index is kept.
			ctrlDefaultVideoFormatCombo.Enabled = ctrlDefaultVideoFormatCombo.Items.Count > 0;
		}

		private void UpdateLanguageControls() {
			// With one language or none there is nothing to choose.
			ctrlLanguageCombo.Enabled = ctrlLanguageCombo.Items.Count > 1;
		}

		private void UpdateProviderControls() {
			// The four proxy fields follow chkUseProxy; their text is still saved while they are
			// disabled.
			txtProxyAddress.Enabled = txtProxyPort.Enabled = chkUseProxy.Checked;
			txtProxyUserName.Enabled = txtProxyPassword.Enabled = chkUseProxy.Checked;
		}

		private void UpdateDependentControls() {
			chkSeparateEnumeration.Enabled = chkEnumerateOutputFileNames.Checked;
		}

		private void UpdateNamingControls() {
			// The separator joins the name parts, so it is enabled only when some part other than
			// the title is in use; an empty prefix and postfix with no dates and no numbering
			// disable it. Its index is still saved while it is disabled, as long as an entry is
			// selected.
			cbxSeparator.Enabled = txtNamePrefix.Text.Length > 0 || txtNamePostfix.Text.Length > 0 || chkIncludeUploadDate.Checked
				|| chkIncludeDownloadDate.Checked || chkEnumerateOutputFileNames.Checked;
		}

		private void UpdateDownloadControls() {
			// A video whose file exists is skipped: there is nothing to overwrite.
			chkOverrideExistingFiles.Enabled = !chkSkipDownloading.Checked;
		}

		private void UpdateOptionControls() {
			// Text such as "   " trims to length 0, so a blank or whitespace-only output folder
			// disables OK.
			btnOK.Enabled = txtOutputFolder.Text.Trim().Length > 0;
		}

		/// <summary>
		/// One handler runs every rule, so the dependent controls stay consistent whichever control
		/// changed; the order does not matter, because no rule reads an Enabled state that another
		/// rule sets.
		/// </summary>
		private void OnValueChanged(object sender, EventArgs e) {
			UpdateNamingControls();
			UpdateProviderControls();
			UpdateDependentControls();
			UpdateDownloadControls();
			UpdateOptionControls();
		}

		private void chkEnableLogging_CheckedChanged(object sender, EventArgs e) {
			// The level box is usable only while logging is on; DoGetControlValues ignores its
			// selection when logging is off.
			cbxLogLevel.Enabled = chkEnableLogging.Checked;
		}

		private void btnOK_Click(object sender, EventArgs e) {
			DoGetControlValues();
		}

		/// <summary>The mirror of DoSetControlValues: a control that shows no stored value (disabled by a rule) writes nothing.</summary>
		private void DoGetControlValues() {
			provider.Set(AppFxApi.Defs.PN.AutoPasteUrl.ToString(), chkAutoPasteUrl.Checked);
			provider.Set(Main.PN.AskToPastePlaylist.ToString(), chkAskToPastePlaylist.Checked);
			provider.Set(Main.PN.AskToPasteAddedUrls.ToString(), chkAskToPasteAddedUrls.Checked);
			provider.Set(AppFxApi.Defs.PN.ShutDown.ToString(), chkShutDown.Checked);
			provider.Set(Main.PN.AutoDownload.ToString(), chkAutoDownload.Checked);
			provider.Set(AppFxApi.Defs.PN.AutoStart.ToString(), chkAutoStart.Checked);
			provider.Set(Main.PN.SaveHistory.ToString(), chkSaveHistory.Checked);
			provider.Set(Main.PN.GetDetailedInfo.ToString(), chkGetDetailedInfo.Checked);
			provider.Set(Main.PN.NonVisualAccessSupport.ToString(), chkNonVisualAccessSupport.Checked);
			provider.Set(Main.PN.SkipDownloading.ToString(), chkSkipDownloading.Checked);
			// Only these three checkboxes, and CUDA below, are skipped while disabled, so a
			// disabled one keeps its stored value.
			if (chkEnablePresetEditor.Enabled) provider.Set(Main.PN.EnablePresetEditor.ToString(), chkEnablePresetEditor.Checked);
			if (chkCreateITunesPlaylist.Enabled) provider.Set(AppFxApi.Defs.PN.CreateITunesPlaylist.ToString(), chkCreateITunesPlaylist.Checked);
			if (chkAcceleratedDownload.Enabled) provider.Set(Main.PN.EnableAcceleratedDownload.ToString(), chkAcceleratedDownload.Checked);

			// An index of -1 (nothing listed or nothing chosen) leaves the stored format index
			// unchanged.
			if (ctrlDefaultVideoFormatCombo.SelectedIndex >= 0) provider.Set(AppFxApi.Defs.PN.DefaultFormatIndex.ToString(), ctrlDefaultVideoFormatCombo.SelectedIndex);
			provider.Set(AppFxApi.Defs.PN.SaveOriginalFiles.ToString(), chkSaveOriginalFiles.Checked);
			provider.Set(Main.PN.OverrideExistingFiles.ToString(), chkOverrideExistingFiles.Checked);
			provider.Set(AppFxApi.Defs.PN.OutputFolder.ToString(), txtOutputFolder.Text);
			provider.Set(Programs.RVN.ShowInTheBrowserContextMenu.ToString(), chkShowInBrowserContextMenu.Checked);
			provider.Set(AppFxApi.Defs.PN.UseProxy.ToString(), chkUseProxy.Checked);
			provider.Set(AppFxApi.Defs.PN.ProxyAddress.ToString(), txtProxyAddress.Text);
			provider.Set(AppFxApi.Defs.PN.ProxyPort.ToString(), txtProxyPort.Text);
			provider.Set(AppFxApi.Defs.PN.ProxyUserName.ToString(), txtProxyUserName.Text);
			provider.Set(AppFxApi.Defs.PN.ProxyPassword.ToString(), txtProxyPassword.Text);
			provider.Set(AppFxApi.Defs.PN.NamePrefix.ToString(), txtNamePrefix.Text);
			provider.Set(AppFxApi.Defs.PN.NamePostfix.ToString(), txtNamePostfix.Text);
			provider.Set(AppFxApi.Defs.PN.IncludeOriginalFileName.ToString(), chkIncludeOriginalFileName.Checked);
			provider.Set(AppFxApi.Defs.PN.IncludeDownloadDate.ToString(), chkIncludeDownloadDate.Checked);
			provider.Set(AppFxApi.Defs.PN.IncludeUploadDate.ToString(), chkIncludeUploadDate.Checked);
			provider.Set(Main.PN.EnumerateOutputFileNames.ToString(), chkEnumerateOutputFileNames.Checked);
			provider.Set(Main.PN.SeparateEnumeration.ToString(), chkSeparateEnumeration.Checked);
			if (cbxSeparator.SelectedIndex >= 0) provider.Set(AppFxApi.Defs.PN.SeparatorIndex.ToString(), cbxSeparator.SelectedIndex);

			// 0 means logging is off; a checked box stores the list index plus one, so "3
			// warnings" at index 2 is stored as 3. A checked box with no level selected gives -1 +
			// 1 = 0, the same as off.
			provider.Set(AppFxApi.Defs.PN.LogLevel.ToString(), chkEnableLogging.Checked ? cbxLogLevel.SelectedIndex + 1 : 0);
			if (chkUseCuda.Enabled) provider.Set(AppFxApi.Defs.PN.UseCuda.ToString(), chkUseCuda.Checked);

			// Stored only when the tab exists. The tag completion setting is taken from
			// rbAutoCompleteTags alone, so choosing the other radio button stores false.
			if (tabTags != null) {
				provider.Set(AppFxApi.Defs.PN.AutoNumberTracks.ToString(), chkAutoNumberTracks.Checked);
				provider.Set(AppFxApi.Defs.PN.AutoCompleteTags.ToString(), rbAutoCompleteTags.Checked);
				provider.Set(AppFxApi.Defs.PN.WriteCurrentYearToTags.ToString(), chkWriteCurrentYearToTags.Checked);
				provider.Set(AppFxApi.Defs.PN.DefaultComment.ToString(), txtDefaultComment.Text);
				provider.Set(AppFxApi.Defs.PN.AddArtwork.ToString(), chkAddArtwork.Checked);
			}
		}
	}
}
