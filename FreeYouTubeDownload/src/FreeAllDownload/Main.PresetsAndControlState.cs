/*
 * Fills the preset combo box from the preset collection, either with every preset or with those of
 * one category, and picks a starting selection from stored settings. Several refresh methods walk
 * the item view's items to set the visibility and enabled state of the download and stop buttons,
 * the pause and resume menu entries, the auto-download checkbox, the hint panel and the search
 * box. ApplyDownloadState does its scan and updates under syncLock, and it can also stop the
 * download engine and clear queued items. The tags writer and AV converter are created on first
 * use and cached in fields, while the preset editor is fetched from propman on every call.
 */
namespace FreeAllDownload
{
    using AlnoZa.AppFx;
    using AlnoZa.AppFxApi;
    using AlnoZa.AVConverter;
    using AlnoZa.Controls;
    using AlnoZa.MediaDownloaderEngine;
    using AlnoZa.PresetEditor;
    using AlnoZa.Utils;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public partial class Main : DvsMain
    {
        /// <summary>
        /// Index -1 means no category filter: every preset is listed and the first one is selected.
        /// Otherwise an index past the category list becomes 0, and the selection comes from stored
        /// setting values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadPresetSelection(int categoryIndex)
        {
            if (Log.IsTraceEnabled)
            {
                Log.Trace(LocalizedText.StringTable.GetString(1638));
            }
            // OnPresetChanged is not detached in this branch, unlike in the category branch below.
            if (categoryIndex == -1)
            {
                this.SetPresetComboItems(GuiLib.CreateCustomItemsList(this.presetCollection.Presets));
                if (this.presetComboBox.Items.Count > 0)
                {
                    this.presetComboBox.SelectedIndex = 0;
                }
                this.presetComboBox.Enabled = true;
                return;
            }
            if (categoryIndex >= this.presetCollection.Categories.Length)
            {
                categoryIndex = 0;
            }
            // Both stored indices are read before the list is rebuilt. SelectPresetIndex falls
            // back to item 0 when a stored index is out of range for the new list, e.g. a stored
            // index of 7 with 3 presets selects index 0.
            int lastPresetIndex = base.GetProvider().GetInt(Defs.PN.LastPresetIndex.ToString());
            int defaultFormatIndex = base.GetProvider().GetInt(Defs.PN.DefaultFormatIndex.ToString());
            // The presets are taken from the category combo box's current selection, not from
            // categoryIndex.
            IList<Preset> categoryPresets = this.GetPresetsForCategory(this.categoryComboBox.SelectedIndex);
            // OnPresetChanged is detached while the items are replaced, so repopulating does not
            // raise it. It is reattached before the selection below, so that selection can raise
            // it.
            this.presetComboBox.SelectedIndexChanged -= new EventHandler(this.OnPresetChanged);
            this.SetPresetComboItems(GuiLib.CreateCustomItemsList(categoryPresets));
            this.presetComboBox.SelectedIndexChanged += new EventHandler(this.OnPresetChanged);
            // For the FreeYouTubeDownload program's first category, the default format setting
            // chooses the preset. In every other case, the last used preset index does.
            if ((Programs.GetProgramID(this.Id) == Programs.ID.FreeYouTubeDownload) && (categoryIndex == 0))
            {
                this.SelectPresetIndex(defaultFormatIndex);
            }
            else
            {
                this.SelectPresetIndex(lastPresetIndex);
            }
        }

        /// <summary>
        /// Selects index when it lies in 0..Count-1, otherwise the first item when any exist. With
        /// an empty combo box nothing changes. E.g. index -1 with 4 items selects 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelectPresetIndex(int index)
        {
            if (Log.IsTraceEnabled)
            {
                Log.Trace(LocalizedText.StringTable.GetString(1684));
            }
            if ((index > -1) && (index < this.presetComboBox.Items.Count))
            {
                this.presetComboBox.SelectedIndex = index;
            }
            else if (this.presetComboBox.Items.Count > 0)
            {
                this.presetComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Out-of-range indices, including -1 from an unselected combo box, map to category 0. The
        /// range check uses the category combo box's item count, but the name is read from
        /// presetCollection.Categories, so both must hold the same categories in the same order.
        /// Presets keep their collection order and are matched by exact string equality on
        /// Category.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IList<Preset> GetPresetsForCategory(int curInd)
        {
            if (Log.IsTraceEnabled)
            {
                Log.Trace(LocalizedText.StringTable.GetString(1732));
            }
            if ((curInd < 0) || (curInd >= this.categoryComboBox.Items.Count))
            {
                curInd = 0;
            }
            IList<Preset> list = new List<Preset>();
            string str = this.presetCollection.Categories[curInd];
            foreach (Preset preset in this.presetCollection.Presets)
            {
                if (preset.Category == str)
                {
                    list.Add(preset);
                }
            }
            return list;
        }

        /// <summary>
        /// Scans the items once for three flags and stops early once all three are true, then
        /// derives every button state from them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyDownloadState()
        {
            if (Log.IsTraceEnabled)
            {
                Log.Trace(LocalizedText.StringTable.GetString(1784));
            }
            lock (this.syncLock)
            {
                bool actionWasVisible = this.stopButton.Visible;
                bool canDownload = false;
                bool hasReadyItem = false;
                bool hasOpeningItem = false;
                foreach (DliItem item in this.itemView.Items)
                {
                    // An item counts as downloadable if CanDownloadItem allows it, or if it is
                    // still opening but already has a title.
                    if (this.CanDownloadItem(item, false) || ((item.State == DliItem.ItemState.Opening) && !string.IsNullOrEmpty(item.Title)))
                    {
                        canDownload = true;
                    }
                    if (App.Presets.DownloadItemHelper.IsItemActive(item))
                    {
                        hasReadyItem = true;
                    }
                    if (item.State == DliItem.ItemState.Opening)
                    {
                        hasOpeningItem = true;
                    }
                    if (canDownload && hasReadyItem && hasOpeningItem)
                    {
                        break;
                    }
                }
                // Stop shows while any item is active, or while an item is opening during
                // background mode. Download is shown exactly when stop is hidden.
                this.stopButton.Visible = hasReadyItem || (hasOpeningItem && this.isBackgroundMode);
                this.downloadButton.Visible = !this.stopButton.Visible;
                this.downloadButton.Enabled = canDownload;
                // A visible but disabled download button means nothing can be downloaded, so any
                // content download running in the engine is stopped.
                if (this.downloadButton.Visible && !this.downloadButton.Enabled && (this.downloadEngine != null))
                {
                    this.downloadEngine.StopDownloadContent();
                }
                // Background mode follows the stop button's visibility, so the next call's
                // opening-item test uses the state set here.
                this.isBackgroundMode = !this.downloadButton.Visible;
                if (this.downloadButton.Visible)
                {
                    // Queued items are discarded whenever the download button is shown.
                    this.queuedItems.Clear();
                }
                this.RefreshSelectionState();
                this.appExtender.DoAction(Defs.ACT.UpdateSize, this, this.EstimateFileSizeMb(), null);
                // UpdateProgress receives the stop button visibility captured before this update.
                this.UpdateProgress(actionWasVisible);
            }
            if (Log.IsTraceEnabled)
            {
                Log.Trace(LocalizedText.StringTable.GetString(1838));
            }
        }

        /// <summary>
        /// Only changes the download button's enabled flag, using the same per-item test as
        /// ApplyDownloadState, and does nothing while that button is hidden. It enables the button
        /// at the first downloadable item; an empty item view disables it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateStopButton()
        {
            if (Log.IsTraceEnabled)
            {
                Log.Trace(LocalizedText.StringTable.GetString(1892));
            }
            if (!this.downloadButton.Visible)
            {
                return;
            }
            foreach (DliItem item in this.itemView.Items)
            {
                if (this.CanDownloadItem(item, false) || ((item.State == DliItem.ItemState.Opening) && !string.IsNullOrEmpty(item.Title)))
                {
                    this.downloadButton.Enabled = true;
                    return;
                }
            }
            this.downloadButton.Enabled = false;
        }

        /// <summary>
        /// Resume all shows only when some item is paused and none is downloading. Otherwise pause
        /// all shows, and it is enabled only if an item is downloading. E.g. one paused item alone
        /// shows resume; one paused plus one downloading shows pause all enabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateMenuItems()
        {
            if (Log.IsTraceEnabled)
            {
                Log.Trace(LocalizedText.StringTable.GetString(1948));
            }
            bool hasDownloading = false;
            bool hasPaused = false;
            foreach (DliItem item in this.itemView.Items)
            {
                if (item.State == DliItem.ItemState.Downloading)
                {
                    hasDownloading = true;
                }
                else if (item.State == DliItem.ItemState.Paused)
                {
                    hasPaused = true;
                }
                if (hasDownloading && hasPaused)
                {
                    break;
                }
            }
            this.menuResumeAll.Visible = hasDownloading ? false : hasPaused;
            this.menuPauseAll.Visible = !this.menuResumeAll.Visible;
            this.menuPauseAll.Enabled = hasDownloading;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateAutoDownloadCheckState()
        {
            if (Log.IsTraceEnabled)
            {
                Log.Trace(LocalizedText.StringTable.GetString(2030));
            }
            // The checkbox mirrors two settings: Indeterminate when they differ, Checked when both
            // are true, Unchecked when both are false.
            if (base.GetProvider().GetBool(Defs.PN.AutoPasteUrl.ToString()) ^ base.GetProvider().GetBool(Main.PN.AutoDownload.ToString()))
            {
                this.autoDownloadCheckBox.CheckState = CheckState.Indeterminate;
            }
            else if (base.GetProvider().GetBool(Defs.PN.AutoPasteUrl.ToString()))
            {
                this.autoDownloadCheckBox.CheckState = CheckState.Checked;
            }
            else
            {
                this.autoDownloadCheckBox.CheckState = CheckState.Unchecked;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateHintAndUrlState()
        {
            if (Log.IsTraceEnabled)
            {
                Log.Trace(LocalizedText.StringTable.GetString(2092));
            }
            // The hint panel appears only for an empty item view on a visible form.
            this.hintPanel.Visible = (this.itemView.Items.Count == 0) && this.Visible;
            // Search needs scroll mode and a non-null, non-empty history list.
            this.searchTextBox.Enabled = this.itemView.InScrollMode && ((this.history.Items != null) && (this.history.Items.Count > 0));
        }

        /// <summary>
        /// Creates and initializes the writer once. If construction throws, the field stays null
        /// and the next call tries again. Callers get null unless the writer reports Initialized,
        /// and an instance with Initialized false is kept but not initialized again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IMediaTagsWriter GetMediaTagsWriter()
        {
            if (this.mediaTagsWriter == null)
            {
                try
                {
                    this.mediaTagsWriter = new MediaTagsWriter();
                }
                catch
                {
                }
                if (this.mediaTagsWriter != null)
                {
                    this.mediaTagsWriter.Init(rCwenenhYZ);
                }
            }
            if ((this.mediaTagsWriter != null) && this.mediaTagsWriter.Initialized)
            {
                return this.mediaTagsWriter;
            }
            return null;
        }

        /// <summary>
        /// Unlike the tags writer, a failed construction throws ModuleMissingException instead of
        /// returning null. Init receives rCwenenhYZ only when base.m_bIsActivated is set, and null
        /// otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IAVConverter GetAVConverter()
        {
            if (this.avConverter == null)
            {
                try
                {
                    this.avConverter = new AVConverter(Log);
                }
                catch
                {
                }
                if (this.avConverter == null)
                {
                    throw new ModuleMissingException(DvsMain.AVConverter_PN);
                }
                this.avConverter.Init(base.m_bIsActivated ? rCwenenhYZ : null, false);
            }
            // Property 1 is set on every call, not only on creation, so a change to the UseCuda
            // setting applies on the next call. The value is 1 only when activated and UseCuda is
            // true; UseCuda defaults to false when unset.
            IAVConverter converter = this.avConverter;
            int num = 1;
            int num2 = (base.m_bIsActivated && base.GetProvider().Get<bool>(Defs.PN.UseCuda.ToString(), false)) ? 1 : 0;
            converter.SetProperty(num, num2);
            return this.avConverter;
        }

        /// <summary>
        /// Fetches the editor from propman on every call and overwrites the field. Each call that
        /// finds an editor subscribes it to theme changes, registers it with locMgr and initializes
        /// it again. The returned value is null when propman yields no PresetEditor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PresetEditor GetPresetEditor()
        {
            this.presetEditor = base.propman.GetCodeObject(DvsMain.PresetEditor_PN) as PresetEditor;
            if (this.presetEditor != null)
            {
                this.SystemThemeChangedEvent += new LocalizableForm.SystemThemeChangedHandler(((ILocalizable) this.presetEditor).OnSystemThemeChanged);
                this.locMgr.Add((ILocalizable) this.presetEditor);
                this.presetEditor.Init(this.GetPropsProvider());
            }
            if (this.presetEditorProvider == null)
            {
                this.presetEditorProvider = new PropsProvider(new RegistryPropsReader(DvsMain.appRegKey));
            }
            return this.presetEditor;
        }
    }
}
