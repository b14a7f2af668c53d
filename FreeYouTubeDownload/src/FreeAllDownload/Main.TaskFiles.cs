/*
 * Connects the main window's download list to the download engine: it resumes, pauses and removes
 * items, and builds each engine task's file list and download rules from item metadata. Most
 * methods first resolve an item to its DliItemInfo, and often its ITask, through TryGetTaskForItem
 * or DownloadItemHelper, and return quietly when that lookup fails. Removal has to keep several
 * collections in step: itemView, history, queuedItems, completedItems and the engine's task table.
 */
using System;
using System.Collections.Generic;

using App.Presets;
using AlnoZa.AppFx;
using AlnoZa.Controls;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.Utils;

namespace FreeAllDownload {
	public partial class Main: DvsMain {

		/// <summary>
		/// A null item means resume all: the engine resumes everything, then each list item still
		/// in the Paused state is started. A non-null item resumes only that one. Menu state is
		/// refreshed in both cases.
		/// </summary>
		private void ResumeItemOrAll(DliItem item) {
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(5434));
			}
			LogItemInfo(LocalizedText.StringTable.GetString(5468), item);
			if (item != null) {
				ResumePausedItem(item);
			} else {
				downloadEngine.ResumeAll();
				foreach (DliItem e in itemView.Items) {
					if (e.State == DliItem.ItemState.Paused) {
						StartItem(e);
					}
				}
			}
			UpdateMenuItems();
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(5484));
			}
		}

		/// <summary>
		/// A null item pauses every list item that is Downloading, Processing or Enqueued; items in
		/// other states are left as they are. ApplyDownloadState runs after the menus so the window
		/// reflects the new states.
		/// </summary>
		private void PauseItemOrAll(DliItem item) {
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(5518));
			}
			LogItemInfo(LocalizedText.StringTable.GetString(5550), item);
			if (item != null) {
				PauseItem(item);
			} else {
				foreach (DliItem e in itemView.Items) {
					if (e.State == DliItem.ItemState.Downloading || e.State == DliItem.ItemState.Processing || e.State == DliItem.ItemState.Enqueued) {
						PauseItem(e);
					}
				}
			}
			UpdateMenuItems();
			ApplyDownloadState();
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(5564));
			}
		}

		private void RemoveItems(IList<DliItem> itemsToRemove) {
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(5596));
			}
			// A null list means remove every list item that is not also in history.
			if (itemsToRemove == null) {
				LogItemInfo(LocalizedText.StringTable.GetString(5630), null);
				itemsToRemove = new List<DliItem>();
				foreach (DliItem dliItem in itemView.Items) {
					if (!history.Items.Contains(dliItem)) {
						itemsToRemove.Add(dliItem);
					}
				}
			}
			// The index is the list position of the last item to remove, so selection can land on
			// whatever takes its place. It is set only when removing several items or the selected
			// one. Example: removing positions 3 and 4 of a five-item list gives index 4; three
			// items remain, so it is clamped to 2.
			int index = -1;
			if (itemsToRemove.Count > 1 || (itemsToRemove.Count == 1 && itemView.SelectedItems.Contains(itemsToRemove[0]))) {
				index = itemView.Items.IndexOf(itemsToRemove[itemsToRemove.Count - 1]);
			}
			itemView.ShowItems(false);
			foreach (DliItem dliItem in itemsToRemove) {
				LogItemInfo(LocalizedText.StringTable.GetString(5646), dliItem);
				itemView.Items.Remove(dliItem, true);
				history.Items.Remove(dliItem);
				queuedItems.Remove(dliItem);
				completedItems.Remove(dliItem);
				// An engine task is removed only when the item carries metadata, since the task id
				// comes from it.
				if (DownloadItemHelper.TryGetItemInfo(dliItem, out DliItemInfo meta)) {
					downloadEngine.Tasks.Remove(meta.Id);
				}
			}
			itemView.ShowItems(true);
			itemView.Refresh(true);
			// A focused row takes priority over the remembered index.
			if (itemView.Focused && itemView.FocusedIndex >= 0) {
				itemView.SelectItem(itemView.Items[itemView.FocusedIndex]);
			} else if (itemView.Items.Count != 0 && index >= 0) {
				if (index >= itemView.Items.Count) {
					index = itemView.Items.Count - 1;
				}
				itemView.SelectItem(itemView.Items[index]);
			}
			RefreshSelectionState();
			// History's current item becomes its last remaining entry, or null when history is
			// empty.
			history.SetCurrentItem((history.Items.Count == 0) ? null : history.Items[history.Items.Count - 1]);
			ApplyDownloadState();
			// This is read after ApplyDownloadState, so it takes the stop button's visibility as
			// that call left it.
			isDownloadRunning = stopButton.Visible;
			UpdateHintAndUrlState();
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(5662));
			}
		}

		/// <summary>
		/// Keeps the metadata's output name and, when there is one, the conversion item's name the
		/// same. It does nothing for an item without metadata.
		/// </summary>
		private void SetOutputFileName(DliItem item, string newName) {
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(5696));
			}
			if (!DownloadItemHelper.TryGetItemInfo(item, out DliItemInfo meta)) {
				return;
			}
			meta.OutputFullFileName = newName;
			if (meta.ConvItem != null) {
				meta.ConvItem.OutFileName = newName;
			}
		}

		/// <summary>
		/// For a multi item, the key picks the sub-item whose files are set. An unchecked sub-item
		/// has its files cleared and its content deselected, then the method returns. Otherwise the
		/// key's file list is cleared, marked selected for multi items, and gets one file if a
		/// format is selected.
		/// </summary>
		private void ConfigureFileDownload(DliItem item, ulong key) {
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(5758));
			}
			ITask task;
			DliItemInfo meta;
			if (!TryGetTaskForItem(item, out task, out meta)) {
				return;
			}
			DliItem srcItem = item;
			DliItemInfo srcInfo = meta;
			if (item.IsMultiItem) {
				if (!DownloadItemHelper.TryFindItem(key, meta.SubItems, out srcItem)) {
					return;
				}
				if (!DownloadItemHelper.TryGetItemInfo(srcItem, out srcInfo)) {
					return;
				}
				if (!srcItem.Checked) {
					task.ClearFilesToDownload(key);
					task.SelectToDownloadContent(key, false);
					return;
				}
			}
			task.ClearFilesToDownload(key);
			if (item.IsMultiItem) {
				task.SelectToDownloadContent(key, true);
			}
			YoutubeRelatedTypes.VideoFileInfo videoFileInfo = srcInfo.GetSelectedFormat();
			if (videoFileInfo != null) {
				string str = FormatFilesForContentDownloading(srcItem);
				MediaFileOptions file = new MediaFileOptions(key, srcInfo.SelectedItemFileId, str);
				task.AddFileToDownload(file);
				if (Log.IsDebugEnabled) {
					Log.Debug(string.Format(LocalizedText.StringTable.GetString(5820), key, file.FileId, file.FileName));
				}
				task.SettingsGetter.GetProperty(PropertyType.FilesForContentDownloading);
			}
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(5960));
			}
		}

		private void ClearDownloadFiles(DliItem item, ulong key) {
			ITask m;
			if (!TryGetTaskForItem(item, out m, out DliItemInfo _)) {
				return;
			}
			// Key is unsigned, so this matches only zero, which clears every file on the task
			// instead of one key's files.
			if (key <= 0) {
				m.ClearFilesToDownload();
				return;
			}
			m.ClearFilesToDownload(key);
		}

		/// <summary>
		/// The preset is looked up by the item's DefaultFormatForPlaylist. All existing rules are
		/// replaced by one video rule built from the preset's extension, width and height.
		/// </summary>
		private void ApplyPreset(DliItem item) {
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(6022));
			}
			ITask task;
			DliItemInfo meta;
			if (!TryGetTaskForItem(item, out task, out meta)) {
				return;
			}
			Preset preset = presetCollection.Presets[(item.UserData as DliItemInfo).DefaultFormatForPlaylist];
			task.ClearDownloadRules();
			if (Log.IsDebugEnabled) {
				Log.Debug(string.Format(LocalizedText.StringTable.GetString(6076), task.Id, preset.AsString()));
			}
			task.AddDownloadRule(new DownloadVideoFileRule(YoutubeRelatedTypes.GetFormatByExt(preset.Extension), preset.VideoWidth, preset.VideoHeight));
		}

		/// <summary>
		/// Rebuilds the whole task file list from the sub-items. Only Ready, Enqueued or Opening
		/// sub-items are looked at. Checked ones are selected and get a file if a format is chosen;
		/// unchecked ones are deselected.
		/// </summary>
		private void QueueSelectedFiles(DliItem item) {
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(6160));
			}
			ITask meta;
			if (!TryGetTaskForItem(item, out meta, out DliItemInfo info)) {
				return;
			}
			// Returning here leaves the task's existing file list untouched.
			if (info.SubItems == null || info.CheckedSubItems == null) {
				return;
			}
			meta.ClearFilesToDownload();
			foreach (DliItem dliItem in info.SubItems) {
				if (dliItem.State != DliItem.ItemState.Ready && dliItem.State != DliItem.ItemState.Enqueued && dliItem.State != DliItem.ItemState.Opening) {
					continue;
				}
				if (!DownloadItemHelper.TryGetItemInfo(dliItem, out DliItemInfo metaForSubItem)) {
					continue;
				}
				if (!dliItem.Checked) {
					meta.SelectToDownloadContent(metaForSubItem.Id, false);
					continue;
				}
				meta.SelectToDownloadContent(metaForSubItem.Id, true);
				if (metaForSubItem.GetSelectedFormat() == null) {
					continue;
				}
				string str = FormatFilesForContentDownloading(dliItem);
				MediaFileOptions file = new MediaFileOptions(metaForSubItem.Id, metaForSubItem.SelectedItemFileId, str);
				meta.AddFileToDownload(file);
			}
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(6214));
			}
		}

		/// <summary>
		/// Nothing happens if no list item has this id. The row is removed with false here, where
		/// RemoveItems passes true, and the engine is then told through DeleteTaskEvent.
		/// </summary>
		private void DeleteTaskById(ulong taskId) {
			if (Log.IsDebugEnabled) {
				Log.Debug(LocalizedText.StringTable.GetString(6268));
			}
			if (!TryFindItemById(taskId, out DliItem dliItem)) {
				return;
			}
			itemView.Items.Remove(dliItem, false);
			downloadEngine.DeleteTaskEvent.Invoke(taskId);
		}
	}
}
