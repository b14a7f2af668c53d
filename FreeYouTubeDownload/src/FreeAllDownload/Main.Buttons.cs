/*
 * Handles the main window's button and menu commands: starting and stopping all downloads, pasting
 * links, editing presets, changing one item's format, and showing the options dialog. The handlers
 * share form state: the failedItems list, the isBackgroundMode flag, presetCollection, the
 * category and preset combo boxes, and the property provider. Each handler updates that state
 * first and then calls form-wide helpers to apply settings or to start or stop work. The options
 * handler loads values into the provider before the dialog opens and, on OK, writes them back and
 * reapplies every setting that depends on them.
 */
using System;
using System.Text;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.AVConverter;
using AlnoZa.Controls;
using AlnoZa.DialogForms;
using AlnoZa.Utils;
using AlnoZa.PresetEditor;
using AlnoZa.RockIdHelper;
using System.Diagnostics;
using AlnoZa.GarreVik;
using AlnoZa.SubscriptionMgr;
using System.Linq;
using System.Runtime.CompilerServices;

namespace FreeAllDownload
{
	public partial class Main : DvsMain
	{

		#region ~ event handlers ~
		[MethodImpl(MethodImplOptions.NoInlining)] 
		void DownloadAll(object sender, EventArgs e)
		{
			bool cancel;
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7590));
			// If QueryCancel reports cancel, the method returns before failedItems or background
			// mode are touched.
			QueryCancel(out cancel);
			if (cancel) return;

			// The list is rebuilt on each call from items in any of three end states: completed,
			// cancelled or failed.
			ClearDliItems(failedItems);
			foreach (DliItem item in itemView.Items)
			{
				if (item.State == DliItem.ItemState.Completed || item.State == DliItem.ItemState.Cancelled || item.State == DliItem.ItemState.Failed)
					failedItems.Add(item);
			}
			// Background mode is set before settings are applied and downloads start;
			// StopAllDownloads clears it again.
			isBackgroundMode= true;

			ApplyDownloadSettings();
			StartItemOrAllDownloads(null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)] 
		void EditPreset(object sender, EventArgs e)
		{
			PresetEditor editor;
			Preset preset;
			Preset editedPreset;
			int presetIndex;
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7646));

			editor = GetPresetEditor();
			if (editor == null) return;

			// The index is saved before the editor runs because refilling the combo boxes
			// afterwards replaces their items.
			presetIndex = presetComboBox.SelectedIndex;
			presetEditorProvider.Set((string)GetCapabilityPN(editor), GetAVConverter().GetCapability());
			InitPresetEditor(editor, presetCollection);
			// With nothing selected, the editor starts from a new empty Preset.
			preset = presetComboBox.SelectedItem != null ? SelectedPreset() : new Preset();
			if (editor.ShowModal(this, presetEditorProvider, preset, out editedPreset))
			{
				presetCollection = (PresetCollection)FetchPresetCollection(editor);
				presetCollection.Save();
				FillCategoryComboBox();
				LoadPresetSelection(categoryComboBox.SelectedIndex);
				// The old index is restored only if it is above 0 and still in range; otherwise
				// the first item is chosen, or -1 when the list is empty. For example, old index 3
				// with two items left selects 0.
				if (presetIndex < presetComboBox.Items.Count && presetIndex > 0)
					presetComboBox.SelectedIndex = presetIndex;
				else
					presetComboBox.SelectedIndex = presetComboBox.Items.Count > 0 ? 0 : -1;
			}
			// This runs whether or not the editor returned true; IndexOf returns -1 when
			// editedPreset is not in the list.
			if (editedPreset != null && SelectedPreset() != null) SelectPresetIndex(presetComboBox.Items.IndexOf(editedPreset));
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7690));
		}

		[MethodImpl(MethodImplOptions.NoInlining)] 
		void PasteLinks(object sender, EventArgs e)
		{
			string url;
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7734));
			if (!ClipboardHasText()) return;

			url = (string)GetClipboardText();
			SetControlCursor(this, GetWaitCursor());
			// When the search box has focus, the clipboard text becomes the search text and the
			// search handler runs instead of adding URLs; the cursor is reset on both return
			// paths.
			if (IsControlFocused(searchTextBox))
			{
				searchTextBox.Text = url;
				OnSearchTextChanged(sender, e);
				SetControlCursor(this, GetDefaultCursor());
				return;
			}
			AddUrls((string)GetClipboardText(), false, false, true);
			SetControlCursor(this, GetDefaultCursor());
		}

		[MethodImpl(MethodImplOptions.NoInlining)] 
		void StopAllDownloads(object sender, EventArgs e)
		{
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7784));
			// The progress indicator is cleared before downloads stop.
			isBackgroundMode=false;
			ChangeProgressState(UIProgressState.NoProgress);
			StopDownloads(null);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)] 
		void ApplySelectedFormat(DliItemInfo info, ulong fileId)
		{
			DliItem item ;
			string question;

			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7832));
			if (!FindItemById(info.Id, out item)) return;

			// An active item is paused before the question is shown. On yes, the new format is
			// applied, the item is stopped, reconfigured and resumed; on no, it resumes unchanged.
			if (App.Presets.DownloadItemHelper.IsItemActive(item))
			{
				if (item.State != DliItem.ItemState.Paused) PauseItem(item);

				question = (string)FormatText(LocalizedText.StringTable.GetString(7910), StringResources.UrlIsProcessing, StringResources.RedownloadQuestion);
				if (App.Presets.DownloadItemHelper.AskYesNo(this, question))
				{
					// A fileId of 0 keeps the info's current file selection.
					if (fileId > 0) info.SelectedItemFileId = fileId;
					item.SelectedFormat = info.GetSelectedFormat().ToString();
					item.EstimatedSize = info.GetSelectedFormat().GetSizeStr();
					StopItem(item, false);
					ConfigureFileDownload(item, 1);
					ResumeItem(item);
				}
				else
				{
					ResumeItemOrAll(item);
				}
			}
			else
			{
				if (fileId > 0) info.SelectedItemFileId = fileId;
				item.SelectedFormat = info.GetSelectedFormat().ToString();
				item.EstimatedSize = info.GetSelectedFormat().GetSizeStr();
				ConfigureFileDownload(item, 1);
			}

			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7928));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ShowOptionsDialog(object sender, EventArgs e)
		{
			DialogResult result;
			int count, defaultFormatIndex;
			string oldOutputFolder, outputFolder;

			bool nonVisualAccess;
			bool autoPaste;
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(8006));
			// These values are saved before the dialog opens so that changes can be detected after
			// OK.
			autoPaste = GetProvider().GetBool(Defs.PN.AutoPasteUrl.ToString());
			nonVisualAccess = GetProvider().GetBool(Main.PN.NonVisualAccessSupport.ToString());
			defaultFormatIndex = GetProvider().GetInt(Defs.PN.DefaultFormatIndex.ToString());
			oldOutputFolder = GetProvider().GetString(Defs.PN.OutputFolder.ToString());
			new PropsBuffer(GetProvider());

			// With accelerated download on, slots and threads come from the form's fields;
			// otherwise both are 1.
			if (GetProvider().Get(Main.PN.EnableAcceleratedDownload.ToString(), false))
			{
				GetProvider().Set(Main.PN.SlotsForContentDownload.ToString(), contentDownloadSlots);
				GetProvider().Set(Main.PN.ThreadsForContentDownload.ToString(), threadsForContentDownload);
			}
			else
			{
				GetProvider().Set(Main.PN.SlotsForContentDownload.ToString(), 1);
				GetProvider().Set(Main.PN.ThreadsForContentDownload.ToString(), 1);
			}
			count = GetProvider().GetInt(Main.PN.SlotsForContentDownload.ToString());
			if (count > contentDownloadSlots)
			{
				GetProvider().Set(Main.PN.SlotsForContentDownload.ToString(), contentDownloadSlots);
			}
			count = GetProvider().GetInt(Main.PN.ThreadsForContentDownload.ToString());
			// Threads are capped at 30, so a threadsForContentDownload of 40 is stored as 30.
			if (count > 30)
			{
				GetProvider().Set(Main.PN.ThreadsForContentDownload.ToString(), 30);
			}
			GetProvider().Set(Defs.PN.CheckUpdateResult.ToString(), updateChecker.Result);
			// The log level is read from the registry under the logger key, defaulting to 5 when
			// absent.
			GetProvider().Set(Defs.PN.LogLevel.ToString(), Regedit.ReadInt(false, string.Concat(Programs.DVS_REG_ROOT, Defs.PN.Logger.ToString()), Defs.PN.LogLevel.ToString(), 5));
			GetProvider().Set(Defs.PN.AppTitleWithVersion.ToString(), GetAppTitleWithVersion());

			result = CreateOptionsForm().ShowModal(GetProvider());
			if (result == DialogResult.OK)
			{
				// Slots and threads are recomputed because the dialog may have toggled accelerated
				// download.
				if (GetProvider().Get(Main.PN.EnableAcceleratedDownload.ToString(), false))
				{
					GetProvider().Set(Main.PN.SlotsForContentDownload.ToString(), contentDownloadSlots);
					GetProvider().Set(Main.PN.ThreadsForContentDownload.ToString(), threadsForContentDownload);
				}
				else
				{
					GetProvider().Set(Main.PN.SlotsForContentDownload.ToString(), 1);
					GetProvider().Set(Main.PN.ThreadsForContentDownload.ToString(), 1);
				}
				WriteProviderValues();
				Regedit.WriteInt(false, string.Concat(Programs.DVS_REG_ROOT, Defs.PN.Logger.ToString()), Defs.PN.LogLevel.ToString(), GetProvider().GetInt(Defs.PN.LogLevel.ToString()));
				ProcessReadyItems();
				UpdateAutoDownloadCheckState();
				ApplyProxySettings();

				outputFolder = GetProvider().GetString(Defs.PN.OutputFolder.ToString());
				// A nonzero result means the folder changed, ignoring case; only then is it
				// resolved and applied.
				if (CompareTextIgnoreCase(oldOutputFolder, outputFolder, true) != 0)
				{
					outputFolder = ResolveConvertedFolder(outputFolder);
					ApplyOutputFolder(null, outputFolder);
				}

				// Clipboard URLs are added only when auto-paste was off before the dialog and is
				// now on.
				if (!autoPaste && GetProvider().GetBool(Defs.PN.AutoPasteUrl.ToString()) && ClipboardHasText())
				{
					AddUrls((string)GetClipboardText(), true, false, true);
				}

				// The view's Blind flag is reassigned only when the setting changed.
				if (nonVisualAccess != GetProvider().GetBool(Main.PN.NonVisualAccessSupport.ToString()))
				{
					this.itemView.Blind = GetProvider().GetBool(Main.PN.NonVisualAccessSupport.ToString());
				}

				// If the stored value matches the current category name, the preset combo jumps to
				// the default format index. Otherwise, a changed default index is applied to the
				// items.
				if (string.Equals(propman.GetObject(LocalizedText.StringTable.GetString(8050)) as string, presetCollection.Categories[categoryComboBox.SelectedIndex]))
				{
					presetComboBox.SelectedIndex = GetProvider().GetInt(Defs.PN.DefaultFormatIndex.ToString());
				}
				else if (defaultFormatIndex != GetProvider().GetInt(Defs.PN.DefaultFormatIndex.ToString()))
				{
					ApplyDefaultFormatToItems();
				}

				// These apply steps run on every OK, whatever changed.
				ApplyDownloadSettings();
				UpdateFullDownloadMode();
				ApplyOutputSettings();
				ApplyTagOptions();
			}
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(8104));
		}
		#endregion

	}
}
