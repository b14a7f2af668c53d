/*
 * Fills the options form's controls from the settings provider and rebuilds the lists whose labels
 * depend on the current language. SetCulture reapplies localized texts, rebuilds the separator
 * combo and refreshes the dependent controls. BeforeSetControlValues rebuilds the separator items
 * before DoSetControlValues reads stored settings into checkboxes, text boxes and combos.
 * DoSetControlValues checks stored indices against the combos' current item counts, so those items
 * must already be filled. The activation and CUDA states choose embedded bitmaps and turn related
 * options on or off.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using AlnoZa.DialogForms;
using AlnoZa.Utils;
using static AlnoZa.Utils.Programs;
using AlnoZa.GarreVik;
using AlnoZa.Resources;
using AlnoZa.AppFxApi;
using App.Presets;
using AppFxApi = AlnoZa.AppFxApi;

namespace FreeAllDownload {
	public partial class OptionsForm : OptionsFormBase {
		private void SyncPresetMode() {
			UpdatePresetControls();
		}

		/// <summary>
		/// Rebuilds the separator items from the separators map, with each label localized. The
		/// previous selection is kept only if it is above zero and still in range; otherwise the
		/// first item is chosen, or -1 when the list is empty. For example, a previous index of 3
		/// with 2 items gives 0.
		/// </summary>
		private void SaveAdditionalParams() {
			var idx = cbxSeparator.SelectedIndex;
			cbxSeparator.Items.Clear();
			foreach (KeyValuePair<string, string> pair in separators)
				cbxSeparator.Items.Add(new NamedStr(pair.Key, pair.Key + LocalizedText.StringTable.GetString(21496) + pair.Value + LocalizedText.StringTable.GetString(21504)));
			cbxSeparator.SelectedIndex = idx > 0 && cbxSeparator.Items.Count > idx ? idx : (cbxSeparator.Items.Count > 0 ? 0 : -1);
		}

		/// <summary>
		/// The localized format string gets the preset name as argument 0 and its description as
		/// argument 1.
		/// </summary>
		private string BuildPresetLabel(Preset preset) {
			string name = preset.Name;
			return string.Format(LocalizedText.StringTable.GetString(21510), name, preset.Description);
		}

		/// <summary>
		/// A null list leaves the combo untouched. The selection comes from
		/// CompareWithDefault(presetMode) and becomes -1 when it is past the last item.
		/// </summary>
		public void FillVideoPresets(IList<Preset> presets) {
			if (presets == null) return;
			ctrlDefaultVideoFormatCombo.Items.Clear();
			foreach (Preset code in presets) ctrlDefaultVideoFormatCombo.Items.Add(BuildPresetLabel(code));
			var idx = DownloadItemHelper.CompareWithDefault(presetMode);
			ctrlDefaultVideoFormatCombo.SelectedIndex = ctrlDefaultVideoFormatCombo.Items.Count > idx ? idx : -1;
		}

		protected override ComboBox GetLanguageCombo() {
			return ctrlLanguageCombo;
		}

		/// <summary>
		/// The base culture is applied first, so the localized texts and the rebuilt separator
		/// labels use the new language. Provider controls are refreshed only once a provider
		/// exists.
		/// </summary>
		public override void SetCulture(string culture) {
			base.SetCulture(culture);
			ApplyLocalizedTexts();
			SaveAdditionalParams();
			if (provider != null) UpdateProviderControls();
			UpdateDependentControls();
			lblCaption.Text = parent.Text;
			label1.AdjustSize();
			lblHint.Text = lblHint.Text.Replace(LocalizedText.StringTable.GetString(21534), LocalizedText.StringTable.GetString(21542));
			UpdatePresetControls();
		}
		
		/// <summary>
		/// The separator combo must hold items before DoSetControlValues restores the stored
		/// separator index, which is checked against the item count.
		/// </summary>
		public override void BeforeSetControlValues() {
			SaveAdditionalParams();
		}
		
		protected override void DoSetControlValues() {
			pbIsActivated.SizeMode = PictureBoxSizeMode.CenterImage;

			if (HfcLog.IsDebugEnabled) HfcLog.Debug("RF_AddOptControls done");
			
			// If any read in this block throws, it is logged and the rest of the block is skipped.
			// The settings after the catch are still loaded.
			try {
				chkAutoPasteUrl.Checked = provider.GetBool(AppFxApi.Defs.PN.AutoPasteUrl.ToString());
				chkAskToPastePlaylist.Checked = provider.GetBool(Main.PN.AskToPastePlaylist.ToString());
				chkAskToPasteAddedUrls.Checked = provider.GetBool(Main.PN.AskToPasteAddedUrls.ToString());
				chkShutDown.Checked = provider.GetBool(AppFxApi.Defs.PN.ShutDown.ToString());
				chkAutoDownload.Checked = provider.GetBool(Main.PN.AutoDownload.ToString());
				chkAutoStart.Checked = provider.GetBool(AppFxApi.Defs.PN.AutoStart.ToString());
				chkSaveHistory.Checked = provider.GetBool(Main.PN.SaveHistory.ToString());
				chkGetDetailedInfo.Checked = provider.GetBool(Main.PN.GetDetailedInfo.ToString());
				chkNonVisualAccessSupport.Checked = provider.GetBool(Main.PN.NonVisualAccessSupport.ToString());
				chkSkipDownloading.Checked = provider.GetBool(Main.PN.SkipDownloading.ToString());
				// When the forbid flag is set, the preset editor box is forced off and locked,
				// whatever value is stored.
				if (provider.Get<bool>(Main.PN.ForbidPresetEditor.ToString())) {
					chkEnablePresetEditor.Checked = false;
					chkEnablePresetEditor.Enabled = false;
				} else {
					chkEnablePresetEditor.Checked = provider.GetBool(Main.PN.EnablePresetEditor.ToString());
				}
				// The iTunes option is also hidden when forbidden, not just disabled.
				if (provider.Get<bool>(AppFxApi.Defs.PN.ForbidITunesOption.ToString())) {
					chkCreateITunesPlaylist.Checked = false;
					chkCreateITunesPlaylist.Enabled = false;
					chkCreateITunesPlaylist.Visible = false;
				} else {
					chkCreateITunesPlaylist.Checked = provider.GetBool(AppFxApi.Defs.PN.CreateITunesPlaylist.ToString());
				}
				// Accelerated download can be ticked only when activated. The stored flag defaults
				// to false and counts only while the box is enabled.
				chkAcceleratedDownload.Enabled = provider.Get<bool>(AppFxApi.Defs.PN.IsActivated.ToString());
				chkAcceleratedDownload.Checked = chkAcceleratedDownload.Enabled && provider.Get<bool>(Main.PN.EnableAcceleratedDownload.ToString(), false);
			} catch {
				HfcLog.Error("Error setting common controls getting from registry");
			}

			// The stored format index is used only if the combo has items and the index is below
			// the count; otherwise there is no selection.
			var formatIdx = provider.GetInt(AppFxApi.Defs.PN.DefaultFormatIndex.ToString());
			ctrlDefaultVideoFormatCombo.SelectedIndex = ctrlDefaultVideoFormatCombo.Items.Count > 0 && formatIdx < ctrlDefaultVideoFormatCombo.Items.Count ? formatIdx : -1;
			chkSaveOriginalFiles.Checked = provider.GetBool(AppFxApi.Defs.PN.SaveOriginalFiles.ToString());
			chkOverrideExistingFiles.Checked = provider.GetBool(Main.PN.OverrideExistingFiles.ToString());
			SetOutputFolder(provider.GetString(AppFxApi.Defs.PN.OutputFolder.ToString()));
			chkShowInBrowserContextMenu.Checked = provider.GetBool(RVN.ShowInTheBrowserContextMenu.ToString());
			chkUseProxy.Checked = provider.GetBool(AppFxApi.Defs.PN.UseProxy.ToString());
			txtProxyAddress.Text = provider.GetString(AppFxApi.Defs.PN.ProxyAddress.ToString());
			txtProxyPort.Text = provider.GetString(AppFxApi.Defs.PN.ProxyPort.ToString());
			txtProxyUserName.Text = provider.GetString(AppFxApi.Defs.PN.ProxyUserName.ToString());
			txtProxyPassword.Text = provider.GetString(AppFxApi.Defs.PN.ProxyPassword.ToString());
			txtNamePrefix.Text = provider.GetString(AppFxApi.Defs.PN.NamePrefix.ToString());
			txtNamePostfix.Text = provider.GetString(AppFxApi.Defs.PN.NamePostfix.ToString());
			chkIncludeOriginalFileName.Checked = provider.GetBool(AppFxApi.Defs.PN.IncludeOriginalFileName.ToString());
			chkIncludeDownloadDate.Checked = provider.GetBool(AppFxApi.Defs.PN.IncludeDownloadDate.ToString());
			// Writes the value just read back to the provider.
			provider.Set(AppFxApi.Defs.PN.IncludeDownloadDate.ToString(), chkIncludeDownloadDate.Checked);
			chkIncludeUploadDate.Checked = provider.GetBool(AppFxApi.Defs.PN.IncludeUploadDate.ToString());
			chkEnumerateOutputFileNames.Checked = provider.GetBool(Main.PN.EnumerateOutputFileNames.ToString());
			chkSeparateEnumeration.Checked = provider.GetBool(Main.PN.SeparateEnumeration.ToString());
			// Separate enumeration can be edited only while output file enumeration is on.
			chkSeparateEnumeration.Enabled = chkEnumerateOutputFileNames.Checked;

			var separatorIdx = provider.GetInt(AppFxApi.Defs.PN.SeparatorIndex.ToString());
			// An out-of-range stored index falls back to the first item. For example, a stored 5
			// with 3 items gives 0, and an empty list gives -1.
			cbxSeparator.SelectedIndex = separatorIdx >= 0 && separatorIdx < cbxSeparator.Items.Count ? separatorIdx : (cbxSeparator.Items.Count > 0 ? 0 : -1);
			UpdateNamingControls();
			languageIndex = ctrlLanguageCombo.SelectedIndex;
			UpdateLanguageControls();
			UpdateProviderControls();
			UpdateDependentControls();
			UpdateDownloadControls();
			UpdateOptionControls();

			var logLevel = provider.GetInt(AppFxApi.Defs.PN.LogLevel.ToString());
			chkEnableLogging.Checked = logLevel > 0;
			// The handler is called directly so that cbxLogLevel.Enabled matches the checkbox
			// before the index is chosen. Stored levels start at 1, so level 2 selects index 1. A
			// level of 0 disables logging and selects index 0.
			chkEnableLogging_CheckedChanged(this, null);
			cbxLogLevel.SelectedIndex = cbxLogLevel.Enabled ? logLevel - 1 : 0;

			var isActivated = provider.GetBool(AppFxApi.Defs.PN.IsActivated.ToString());
			pbActivationState.SizeMode = PictureBoxSizeMode.AutoSize;
			// The resource name joins three localized parts, and the middle part is left out when
			// activated.
			pbActivationState.Image = new Bitmap(typeof(CommonData).Assembly.GetManifestResourceStream(LocalizedText.StringTable.GetString(21660) + (isActivated ? "" : LocalizedText.StringTable.GetString(21772)) + LocalizedText.StringTable.GetString(21786)));
			pbIsActivated.Image = new Bitmap(typeof(CommonData).Assembly.GetManifestResourceStream(LocalizedText.StringTable.GetString(21798)));
			pbIsActivated.Visible = isActivated;

			pbCudaAvailable.SizeMode = PictureBoxSizeMode.AutoSize;
			// A missing value defaults to 2 before being cast to ENvResult. The image name drops
			// its middle part only when the state is 0, and only kNv_Ready enables the CUDA box.
			var cudaState = (SystemHelper.ENvResult)provider.Get<int>(AppFxApi.Defs.PN.CudaAvailableInByHardwareAndDrivers.ToString(), 2);
			pbCudaAvailable.Image = new Bitmap(typeof(CommonData).Assembly.GetManifestResourceStream(LocalizedText.StringTable.GetString(21914) + (cudaState == 0 ? "" : LocalizedText.StringTable.GetString(22000)) + LocalizedText.StringTable.GetString(22014)));
			chkUseCuda.Enabled = cudaState == SystemHelper.ENvResult.kNv_Ready;
			chkUseCuda.Checked = chkUseCuda.Enabled && provider.Get<bool>(AppFxApi.Defs.PN.UseCuda.ToString(), false);
			// Runs after all other controls are set, so the not-activated state is applied to
			// their final values.
			if (!isActivated) SetNotActivatedState(true);

			// When tag editing is off, the tags tab is removed and the field cleared. The Contains
			// check keeps a second call from removing it again.
			if (provider.GetBool(AppFxApi.Defs.PN.TagsEditingEnabled.ToString())) {
				chkAutoNumberTracks.Checked = provider.GetBool(AppFxApi.Defs.PN.AutoNumberTracks.ToString());
				rbNoAutoCompleteTags.Checked = !provider.GetBool(AppFxApi.Defs.PN.AutoCompleteTags.ToString());
				rbAutoCompleteTags.Checked = provider.GetBool(AppFxApi.Defs.PN.AutoCompleteTags.ToString());
				chkWriteCurrentYearToTags.Checked = provider.GetBool(AppFxApi.Defs.PN.WriteCurrentYearToTags.ToString());
				txtDefaultComment.Text = provider.GetString(AppFxApi.Defs.PN.DefaultComment.ToString());
				chkAddArtwork.Checked = provider.GetBool(AppFxApi.Defs.PN.AddArtwork.ToString());
			} else if (tabTags != null && tabControl.TabPages.Contains(tabTags)) {
				tabControl.TabPages.Remove(tabTags);
				tabTags = null;
			}
		}

	}

}
