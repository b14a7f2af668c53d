/*
 * Event handlers and helpers for the main download window. They react to the auto-download
 * checkbox, the category and preset combo boxes, search input, tag editing and folder menu
 * actions, and they save choices through GetProvider(). Category and preset changes flow into
 * ApplyDefaultFormatToItems and ApplyOutputFolder, which walk itemView.Items and reassign a preset
 * or output folder to each item. OnCategoryChanged and OnPresetChanged both return at once while
 * isInitialized is true. Opening a folder falls back from the selected item's file, to its folder,
 * to the saved output folder.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using App.Presets;
using AlnoZa;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Controls;
using AlnoZa.DialogForms;
using AlnoZa.DownloadStatistics;
using AlnoZa.GarreVik.Update;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.SubscriptionMgr;
using AlnoZa.Utils;

namespace FreeAllDownload
{
	public partial class Main : DvsMain
	{
		/// <summary>
		/// Only multi-item entries are touched, and only when their info is found and their items
		/// are not yet ready. Full download mode is switched off when the detailed-info setting is
		/// false; it is never switched on here.
		/// </summary>
		private void UpdateFullDownloadMode()
		{
			foreach (DliItem dli in itemView.Items)
			{
				if (!dli.IsMultiItem)
					continue;
				DliItemInfo dliItemInfo;
				if (!DownloadItemHelper.TryGetItemInfo(dli, out dliItemInfo))
					continue;
				if (dliItemInfo.ItemsReadyToDownload)
					continue;
				if (!GetProvider().GetBool(PN.GetDetailedInfo.ToString()))
					dliItemInfo.FullDownloadMode = false;
			}
		}

		private void OnAutoDownloadChanged(object sender, EventArgs e)
		{
			// An indeterminate state is collapsed to Unchecked so that Checked reads false, and
			// both settings are stored with that same value.
			if (autoDownloadCheckBox.CheckState == CheckState.Indeterminate)
				autoDownloadCheckBox.CheckState = CheckState.Unchecked;
			GetProvider().Set(Defs.PN.AutoPasteUrl.ToString(), autoDownloadCheckBox.Checked);
			GetProvider().Set(PN.AutoDownload.ToString(), autoDownloadCheckBox.Checked);
		}

		private void OnCategoryChanged(object sender, EventArgs e)
		{
			// Returns while isInitialized is set, so selection changes made during that time
			// neither save settings nor touch items.
			if (isInitialized)
				return;

			if (Log.IsDebugEnabled)
				Log.Debug("+ cbDefProfile_SelectedIndexChanged");

			var senderCb = sender as ComboBox;
			if (senderCb.SelectedItem == null)
				return;

			int iSelectedIndex = senderCb.SelectedIndex;
			if (iSelectedIndex == -1 && downloadEngine != null)
				downloadEngine.SetDefaultTaskProperty(PropertyType.NoMediaConvert, true);

			// Presets for the new index are loaded before the index is saved and before formats
			// and the output folder are reapplied to items.
			LoadPresetSelection(iSelectedIndex);
			RefreshSelectionState();
			GetProvider().Set(Defs.PN.LastCategoryIndex.ToString(), iSelectedIndex);

			if (Programs.GetProgramID(Id) == Programs.ID.FreeYouTubeDownload)
				ApplyDefaultFormatToItems();

			// Passing null as the item list makes the saved output folder apply to every item in
			// itemView.
			ApplyOutputFolder(null, GetProvider().GetString(Defs.PN.OutputFolder.ToString()));

			if (Log.IsDebugEnabled)
				Log.Debug("- cbDefProfile_SelectedIndexChanged");
		}

		private void OnPresetChanged(object sender, EventArgs e)
		{
			if (isInitialized)
				return;

			if (Log.IsDebugEnabled)
				Log.Debug("+ OnPresetChanged");

			if (downloadEngine != null)
				ApplyConversionPresets();

			// With no selection (-1), index 0 is stored instead.
			int presetIndex = presetComboBox.SelectedIndex > -1 ? presetComboBox.SelectedIndex : 0;
			// For this program with the first category selected, the preset becomes the default
			// format and is pushed to unfinished items; otherwise it is only saved as the last
			// preset index.
			if (Programs.GetProgramID(Id) == Programs.ID.FreeYouTubeDownload && categoryComboBox.SelectedIndex == 0)
			{
				GetProvider().Set(Defs.PN.DefaultFormatIndex.ToString(), presetIndex);
				ApplyDefaultFormatToItems();
			}
			else
			{
				GetProvider().Set(Defs.PN.LastPresetIndex.ToString(), presetIndex);
			}

			// The estimated size in megabytes is sent through appExtender's UpdateSize action
			// after the settings are saved.
			appExtender.DoAction(Defs.ACT.UpdateSize, this, EstimateFileSizeMb(), null);
		}

		private void ApplyDefaultFormatToItems()
		{
			List<DliItem> tobeExtraction;

			tobeExtraction = new List<DliItem>();
			int mediaFormatSelected;
			foreach (DliItem dli in itemView.Items)
			{
				// Cancelled, failed and completed items are skipped, and every other state gets
				// the default format. For example, with items in Ready, Completed and Failed
				// states, only the Ready one goes to AssignPresetToItems.
				if ((dli.State == DliItem.ItemState.Cancelled)
					|| dli.State == DliItem.ItemState.Failed)
					continue;
				if (dli.State == DliItem.ItemState.Completed)
					continue;
				tobeExtraction.Add(dli);
			}
			mediaFormatSelected = GetProvider().GetInt(Defs.PN.DefaultFormatIndex.ToString());

			if (Log.IsDebugEnabled)
				Log.Debug(string.Format("ApplyDefaultFormatToItems, mediaFormatSelected = {0}", mediaFormatSelected));

			AssignPresetToItems(tobeExtraction, mediaFormatSelected);
		}

		private void CreateSampleTags(object sender, EventArgs e)
		{
			var conversionInfo = new ConversionInfo(new TagsInfo("Sample title", "", 1, "Sample album", "", "", ""));
			conversionInfo.Artist = "Sample artist";
			new ConversionItem("", "Sample item", conversionInfo, null);
		}

		private void OpenCompanyWebsite(object sender, EventArgs e)
		{
			ShowCompanyRedirect(LocaleUtils.FormatDvsStringWithCultureName(Programs.CompanyRedirectUrlTemplate, false, 1));
		}

		private void linkLabelFacebook_Click(object sender, EventArgs e)
		{
			ShowCompanyRedirect(Programs.FacebookDVSPage);
		}

		private void OnSearchTextChanged(object sender, EventArgs e)
		{
			UpdateSearchResults();
			// The search box gets focus back after the results are refreshed.
			searchTextBox.Focus();
		}

		private void OnSearchKeyPress(object sender, KeyPressEventArgs e)
		{
			// A Backspace keypress puts focus back on the search box.
			if (e.KeyChar == (char)Keys.Back)
				searchTextBox.Focus();
		}

		private void EditTags(object sender, EventArgs e)
		{
			TagsFormStateData stateBeforeForm;
			TagsFormStateData stateAfterForm;
			IList<ConversionInfo> conversionList;

			if (Log.IsDebugEnabled)
				Log.Debug("+ mTagsChangeMenu_Click");

			// The state captured before the form opens is handed to the tags form. Edited tags are
			// written back only when ShowModal returns true.
			conversionList = CollectSelectedConversions(true, out stateBeforeForm);
			if (!GetTagsForm().ShowModal(this, conversionList, out stateAfterForm, stateBeforeForm))
				return;
			DistributeConversionInfos(conversionList, stateAfterForm);
		}

		private void RefreshControls()
		{
			RefreshSelectionState();
		}

		private void OnOpenFolderClick(object sender, EventArgs e)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("+ mShowFileMenuItem_Click");

			// With nothing selected, the saved output folder opens. Otherwise only the first
			// selected item counts: the folder holding its output file if that file exists, else
			// its own output folder if that exists, else the saved folder.
			if (itemView.SelectedItems.Count == 0)
			{
				FileUtils.OpenDirectory(GetProvider().GetString(Defs.PN.OutputFolder.ToString()));
				return;
			}

			var dli = itemView.SelectedItems[0];
			DliItemInfo dii;
			if (!DownloadItemHelper.TryGetItemInfo(dli, out dii))
				return;

			var sFile = dii.OutputFullFileName;
			if (File.Exists(sFile))
			{
				FileUtils.OpenContainingFolder(sFile);
				return;
			}
			var sDirectory = Directory.Exists(dii.OutputFolder)
				? dii.OutputFolder
				: GetProvider().GetString(Defs.PN.OutputFolder.ToString());
			FileUtils.OpenDirectory(sDirectory);
		}

		private void OnChooseOutputFolder(object sender, EventArgs e)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("+ mChangeFolderMenuItem_Click");

			using (var dfd = new FolderBrowserDialog())
			{
				if (itemView.SelectedItems.Count > 0)
				{
					// The dialog starts in the first selected item's folder when that folder
					// exists. The chosen path is then applied to the selected items only.
					string sDefaultOutputPath = (itemView.SelectedItems[0].UserData as DliItemInfo).OutputFolder;
					if (Directory.Exists(sDefaultOutputPath))
						dfd.SelectedPath = sDefaultOutputPath;
				}
				if (dfd.ShowDialog() != DialogResult.OK)
					return;

				ApplyOutputFolder(itemView.SelectedItems, dfd.SelectedPath);
			}
		}

		private void OnShowStatistics(object sender, EventArgs e)
		{
			using (var objOfForm = new StatisticsForm(this))
			{
				objOfForm.ShowForm(GetDownloadStatistics());
			}
		}

		private void UpdateProgress(bool aborting = false)
		{
			float currentProgressValue;

			currentProgressValue = GetOverallProgress();
			// Progress is shown only while the stop button is visible.
			if (!stopButton.Visible)
			{
				ChangeProgressState(UIProgressState.NoProgress);
				return;
			}

			// The negated comparison sends both negative values and NaN to NoProgress. For
			// example, -1 clears the progress display, while 0.5 is shown through DisplayProgress.
			if (!(currentProgressValue >= 0))
			{
				ChangeProgressState(UIProgressState.NoProgress);
				return;
			}

			DisplayProgress(currentProgressValue);
		}

		#region RefreshItem
		/// <summary>
		/// Refresh the links which are ready
		/// </summary>
		private void ProcessReadyItems()
		{
			if (Log.IsDebugEnabled)
				Log.Debug("+RefreshReadyItems");

			foreach (DliItem dli in itemView.Items)
			{
				// Ready single items are configured with a count of 1, and Ready multi-items go
				// through QueueSelectedFiles.
				if (dli.State != DliItem.ItemState.Ready)
					continue;
				if (!dli.IsMultiItem)
					ConfigureFileDownload(dli, (ulong)1);
				else
					QueueSelectedFiles(dli);
			}
		}
		#endregion RefreshItem

		private void ApplyOutputFolder(IEnumerable<DliItem> items, string outputDir)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("+DV_SetDirectoryForAllItems, new directory = " + outputDir);

			// A null items argument stands for all items in itemView.
			IEnumerable list = items;
			if (items == null)
				list = itemView.Items;
			foreach (DliItem dli in list)
			{
				SetItemOutputFolder(dli, outputDir);
			}

			if (Log.IsDebugEnabled)
				Log.Debug("-DV_SetDirectoryForAllItems");
		}
	}
}
