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
		void CollectFailedDownloads(object e, EventArgs m)
		{
			bool cancel;
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7590));
			QueryCancel(out cancel);
			if (cancel) return;

			ClearDliItems(failedItems);
			foreach (DliItem z in itemView.Items)
			{
				if (z.State == DliItem.ItemState.Completed || z.State == DliItem.ItemState.Cancelled || z.State == DliItem.ItemState.Failed)
					failedItems.Add(z);
			}
			isBackgroundMode= true;

			ApplyDownloadSettings();
			StartItemDownload2(null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)] 
		void EditPreset(object e, EventArgs m)
		{
			PresetEditor p;
			Preset t;
			Preset s;
			int r;
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7646));

			p = GetPresetEditor();
			if (p == null) return;

			r = presetComboBox.SelectedIndex;
			presetEditorProvider.Set((string)GetCapabilityPN(p), GetAVConverter().GetCapability());
			InitPresetEditor(p, presetCollection);
			t = presetComboBox.SelectedItem != null ? SelectedPreset() : new Preset();
			if (p.ShowModal(this, presetEditorProvider, t, out s))
			{
				presetCollection = (PresetCollection)FetchPresetCollection(p);
				presetCollection.Save();
				FillCategoryComboBox();
				LoadPresetSelection(categoryComboBox.SelectedIndex);
				if (r < presetComboBox.Items.Count && r > 0)
					presetComboBox.SelectedIndex = r;
				else
					presetComboBox.SelectedIndex = presetComboBox.Items.Count > 0 ? 0 : -1;
			}
			if (s != null && SelectedPreset() != null) SelectPresetIndex(presetComboBox.Items.IndexOf(s));
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7690));
		}

		[MethodImpl(MethodImplOptions.NoInlining)] 
		void BrowseOutputFolder(object e, EventArgs m)
		{
			string url;
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7734));
			if (!ClipboardHasText()) return;

			url = (string)GetClipboardText();
			SetControlCursor(this, GetWaitCursor());
			if (IsControlFocused(outputFolderTextBox))
			{
				outputFolderTextBox.Text = url;
				OnSearchTextChanged(e, m);
				SetControlCursor(this, GetDefaultCursor());
				return;
			}
			AddUrls((string)GetClipboardText(), false, false, true);
			SetControlCursor(this, GetDefaultCursor());
		}

		[MethodImpl(MethodImplOptions.NoInlining)] 
		void ResetProgress(object e, EventArgs m)
		{
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7784));
			isBackgroundMode=false;
			ChangeProgressState(UIProgressState.NoProgress);
			StopDownloads(null);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)] 
		void ApplyItemInfo(DliItemInfo e, ulong m)
		{
			DliItem item ;
			string s;

			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7832));
			if (!FindItemById(e.Id, out item)) return;

			if (App.Presets.DownloadItemHelper.IsItemActive(item))
			{
				if (item.State != DliItem.ItemState.Paused) PauseItem(item);

				s = (string)FormatText(LocalizedText.StringTable.GetString(7910), StringResources.UrlIsProcessing, StringResources.RedownloadQuestion);
				if (App.Presets.DownloadItemHelper.AskYesNo(this, s))
				{
					if (m > 0) e.SelectedItemFileId = m;
					item.SelectedFormat = e.GetSelectedFormat().ToString();
					item.EstimatedSize = e.GetSelectedFormat().GetSizeStr();
					StopItem(item, false);
					ConfigureFileDownload(item, 1);
					ResumeItem(item);
				}
				else
				{
					ResumeItem2(item);
				}
			}
			else
			{
				if (m > 0) e.SelectedItemFileId = m;
				item.SelectedFormat = e.GetSelectedFormat().ToString();
				item.EstimatedSize = e.GetSelectedFormat().GetSizeStr();
				ConfigureFileDownload(item, 1);
			}

			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(7928));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void LoadSettings(object e, EventArgs m)
		{
			DialogResult r;
			int i, w;
			string p, n;

			bool v;
			bool b;
			if (Log.IsDebugEnabled) Log.Debug(LocalizedText.StringTable.GetString(8006));
			b = GetProvider().GetBool(Defs.PN.AutoPasteUrl.ToString());
			v = GetProvider().GetBool(Main.PN.NonVisualAccessSupport.ToString());
			w = GetProvider().GetInt(Defs.PN.DefaultFormatIndex.ToString());
			p = GetProvider().GetString(Defs.PN.OutputFolder.ToString());
			new PropsBuffer(GetProvider());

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
			i = GetProvider().GetInt(Main.PN.SlotsForContentDownload.ToString());
			if (i > contentDownloadSlots)
			{
				GetProvider().Set(Main.PN.SlotsForContentDownload.ToString(), contentDownloadSlots);
			}
			i = GetProvider().GetInt(Main.PN.ThreadsForContentDownload.ToString());
			if (i > 30)
			{
				GetProvider().Set(Main.PN.ThreadsForContentDownload.ToString(), 30);
			}
			GetProvider().Set(Defs.PN.CheckUpdateResult.ToString(), updateChecker.Result);
			GetProvider().Set(Defs.PN.LogLevel.ToString(), Regedit.ReadInt(false, string.Concat(Programs.DVS_REG_ROOT, Defs.PN.Logger.ToString()), Defs.PN.LogLevel.ToString(), 5));
			GetProvider().Set(Defs.PN.AppTitleWithVersion.ToString(), GetAppTitleWithVersion());

			r = CreateOptionsForm().ShowModal(GetProvider());
			if (r == DialogResult.OK)
			{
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

				n = GetProvider().GetString(Defs.PN.OutputFolder.ToString());
				if (CompareTextIgnoreCase(p, n, true) != 0)
				{
					n = ResolveConvertedFolder(n);
					ApplyOutputFolder(null, n);
				}

				if (!b && GetProvider().GetBool(Defs.PN.AutoPasteUrl.ToString()) && ClipboardHasText())
				{
					AddUrls((string)GetClipboardText(), true, false, true);
				}

				if (v != GetProvider().GetBool(Main.PN.NonVisualAccessSupport.ToString()))
				{
					this.itemView.Blind = GetProvider().GetBool(Main.PN.NonVisualAccessSupport.ToString());
				}

				if (string.Equals(propman.GetObject(LocalizedText.StringTable.GetString(8050)) as string, presetCollection.Categories[categoryComboBox.SelectedIndex]))
				{
					presetComboBox.SelectedIndex = GetProvider().GetInt(Defs.PN.DefaultFormatIndex.ToString());
				}
				else if (w != GetProvider().GetInt(Defs.PN.DefaultFormatIndex.ToString()))
				{
					StartDownloads();
				}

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
