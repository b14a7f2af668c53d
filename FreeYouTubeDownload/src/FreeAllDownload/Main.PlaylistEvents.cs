/*
 * Handles three kinds of download-engine callbacks for playlists: detection of a whole playlist's
 * info, detection of one or all of its items, and the content download of a single item. Each
 * handler first runs itself again on the UI thread through Invoke, builds a progress message, then
 * finds the list rows for the task and item and updates their state, progress and error text
 * according to the status. When a playlist's info is complete, the task gets its output folders
 * and confirmation flag, the row is filled and downloads may auto-start. Failures are logged and
 * recorded on the row's item info.
 */
using App.Presets;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using static AlnoZa.AppFxApi.Defs;
using AlnoZa.Controls;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.RockIdHelper;
using AlnoZa.SubscriptionMgr;
using AlnoZa.Utils;
using System;
using System.IO;
using System.Windows.Forms;


namespace FreeAllDownload
{
    public partial class Main : DvsMain
    {
        /// <summary>
        /// Reacts to the status of detecting playlist-level info for task taskId. Because it
        /// re-invokes itself on the form's thread and returns, the rest of the body always runs on
        /// the UI thread.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnPlaylistInfoChanged(ulong taskId, OperationStatusType status, DownloadPlaylistInfoStatus moreInfo)
		{
			if (this.InvokeRequired)
			{
				// Invoke blocks until the UI thread has run this handler with the same arguments,
				// and the return stops the body from running a second time on the caller's thread.
				this.Invoke(new DownloadEngine.DownloadPlaylistInfoEventHandler(OnPlaylistInfoChanged), new object[] { taskId, status, moreInfo });
				return;
			}
			BuildProgressMessage(LocalizedText.StringTable.GetString(3070), status.ToString(), "", moreInfo.Progress);

			DliItem dliItemPlaylist;
			// An event for a task with no matching row is dropped after its progress message has
			// been built.
			if (!FindItemById(taskId, out dliItemPlaylist))
			{
				return;
			}

			switch (status)
			{
				case OperationStatusType.Aborted:
				case OperationStatusType.Failed:
					LogDownloadError(moreInfo.OccurredException);
					DliItemInfo itemInfo;
					if (DownloadItemHelper.TryGetItemInfo(dliItemPlaylist, out itemInfo))
					{
						itemInfo.InfoDetectedSuccessfully = false;
						if (moreInfo.OccurredException != null)
						{
							itemInfo.LastError = moreInfo.OccurredException.CustomError;
							string text = DownloadItemHelper.GetErrorMessage(itemInfo.LastError);
							// The message comes from the error code when it has one, then from the
							// exception's extended message, and otherwise falls back to the
							// generic detection error text.
							if (string.IsNullOrEmpty(text))
							{
								text = string.IsNullOrEmpty(moreInfo.OccurredException.ExtendedErrorMessage) ? StringResources.DetectionError : moreInfo.OccurredException.ExtendedErrorMessage;
							}
							itemInfo.LastErrorMessage = text;
						}
						// Only custom error 5027 shows the Yes/No prompt; on Yes a localized URL
						// is opened and OnErrorActionTaken is called.
						if (moreInfo.OccurredException != null && moreInfo.OccurredException.CustomError == 5027 && MessageBox.Show(this, GetErrorPromptText(), GetErrorPromptCaption(), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
						{
							DownloadItemHelper.OpenUrl(LocalizedText.StringTable.GetString(3124));
							OnErrorActionTaken();
						}
					}
					// The row's error status is set only when an item info object was obtained
					// above.
					if (itemInfo != null)
					{
						DownloadItemHelper.SetErrorStatus(dliItemPlaylist, itemInfo.LastError, StringResources.DetectionError);
					}
					// The playlist row is marked Failed whether or not item info was found.
					dliItemPlaylist.State = DliItem.ItemState.Failed;
					break;

				case OperationStatusType.Execution:
					ChangedProgress(dliItemPlaylist, moreInfo.Progress, false);
					break;

				// Paused and stopped playlists need no change to the row.
				case OperationStatusType.Paused:
				case OperationStatusType.Stoped:
					break;

				case OperationStatusType.Completed:
					// If the task is no longer known to the engine, nothing more happens.
					ITask taskById = downloadEngine.Tasks.GetTaskById(taskId);
					if (taskById == null)
					{
						return;
					}
					string str = GetProvider().GetString(AlnoZa.AppFxApi.Defs.PN.OutputFolder.ToString());
					// A single media source uses the configured output folder as is. A playlist
					// gets a subfolder named after its safe title, for example OutputFolder
					// combined with the cleaned title. The converted folder follows the same rule
					// on ResolveConvertedFolder's result.
					string outputFolderAfterDownload = (taskById.FullVideoPlaylist.ItIsSingleMediaSource ? (str) : Path.Combine(str, FileUtils.MakeSafeName(taskById.FullVideoPlaylist.Title)));
					string outputFolderAfterConvert = (taskById.FullVideoPlaylist.ItIsSingleMediaSource ? (ResolveConvertedFolder(str)) : Path.Combine(ResolveConvertedFolder(str), FileUtils.MakeSafeName(taskById.FullVideoPlaylist.Title)));
					// These task settings are written before the row is populated and before any
					// auto-start below.
					taskById.SettingsSetter.SetProperty(PropertyType.OutputDirectoryForDownloadedFiles, outputFolderAfterDownload);
					taskById.SettingsSetter.SetProperty(PropertyType.OutputDirectoryForConvertedFiles, outputFolderAfterConvert);
					taskById.SettingsSetter.SetProperty(PropertyType.WaitForConfirmationToDownloadContent, true);
					DliItemInfo dliItemInfo;
					if (DownloadItemHelper.TryGetItemInfo(dliItemPlaylist, out dliItemInfo))
					{
						dliItemInfo.OutputFolder = outputFolderAfterConvert;
						// For a playlist row, both the folder and the full file name hold the
						// converted-output folder path.
						dliItemInfo.OutputFullFileName = outputFolderAfterConvert;
						dliItemInfo.DefaultFormatForPlaylist = GetProvider().GetInt(AlnoZa.AppFxApi.Defs.PN.DefaultFormatIndex.ToString());
					}
					UpdateItemFromPlaylist(dliItemPlaylist, taskById.FullVideoPlaylist);
					ApplyPreset(dliItemPlaylist);
					// Downloads start here only for multi-item playlists, and only when
					// AutoDownload is on or the app runs in background mode. Otherwise only the
					// stop button is refreshed.
					if (!taskById.FullVideoPlaylist.ItIsSingleMediaSource && (GetProvider().GetBool(PN.AutoDownload.ToString()) || isBackgroundMode))
					{
						AssignEnumeratedIndex(dliItemPlaylist);
						StartItemOrAllDownloads(dliItemPlaylist);
					}
					else
					{
						UpdateStopButton();
					}
					break;
			}
		}

		/// <summary>
		/// Reacts to info detection for one item, playlistItemId, of task taskId. TryFindItemsById
		/// supplies both the playlist row and that video's row.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnPlaylistItemInfoChanged(ulong taskId, ulong playlistItemId, OperationEventType eventType, OperationStatusType status, DownloadPlaylistItemInfoStatus moreInfo)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new DownloadEngine.DownloadPlaylistItemInfoEventHandler(OnPlaylistItemInfoChanged), new object[] { taskId, playlistItemId, eventType, status, moreInfo });
				return;
			}
			BuildProgressMessage(LocalizedText.StringTable.GetString(3210), status.ToString(), eventType.ToString(), moreInfo.Progress);

			DliItem dliItem;
			DliItem videoItem;
			if (!TryFindItemsById(taskId, playlistItemId, out dliItem, out videoItem))
			{
				return;
			}

			switch (status)
			{
				case OperationStatusType.Aborted:
				case OperationStatusType.Failed:
					LogDownloadError(moreInfo.OccurredException);
					DliItemInfo itemInfo;
					if (DownloadItemHelper.TryGetItemInfo(videoItem, out itemInfo))
					{
						itemInfo.InfoDetectedSuccessfully = false;
						itemInfo.LastError = moreInfo.OccurredException.CustomError;
						string errorMessage = DownloadItemHelper.GetErrorMessage(itemInfo.LastError);
						if (string.IsNullOrEmpty(errorMessage))
						{
							errorMessage = string.IsNullOrEmpty(moreInfo.OccurredException.ExtendedErrorMessage) ? StringResources.DetectionError : moreInfo.OccurredException.ExtendedErrorMessage;
						}
						itemInfo.LastErrorMessage = errorMessage;
						// A failed video is unchecked and, when the playlist window exists, shown
						// as failed there.
						videoItem.Checked = false;
						if (playlistForm != null)
						{
							playlistForm.ChangeItemStateToFailed(videoItem);
						}
					}
					DownloadItemHelper.SetErrorStatus(videoItem, itemInfo.LastError, StringResources.DetectionError);
					videoItem.State = DliItem.ItemState.Failed;
					// Each failure is counted as a processed item.
					processedItemCount++;
					break;

				case OperationStatusType.Completed:
					// Completion is reported either for one item's info or once for all items of
					// the playlist.
					if (eventType == OperationEventType.DownloadInfoForSinglePlaylistItem)
					{
						DownloadVideoPlaylistItem playlistItem = null;
						// Linear search by Id; if nothing matches, playlistItem stays null and is
						// passed on as null.
						foreach (DownloadVideoPlaylistItem item in downloadEngine.Tasks.GetTaskById(taskId).FullVideoPlaylist.Items)
						{
							if (item.Id == playlistItemId)
							{
								playlistItem = item;
								break;
							}
						}
						UpdateItemFromPlaylistItem(videoItem, dliItem, playlistItem);
						RefreshSelectionState();
						ConfigureFileDownload(dliItem, playlistItemId);
						// The size estimate is sent only to an extender other than DummyExtender.
						if (!(appExtender is DummyExtender))
						{
							appExtender.DoAction(ACT.UpdateSize, this, EstimateFileSizeMb(), null);
						}
						UpdateStopButton();
					}
					else if (eventType == OperationEventType.DownloadInfoForAllPlaylistItems)
					{
						ITask taskById = downloadEngine.Tasks.GetTaskById(taskId);
						if (taskById == null)
						{
							return;
						}
						DliItemInfo dliItemInfo;
						if (DownloadItemHelper.TryGetItemInfo(dliItem, out dliItemInfo))
						{
							dliItemInfo.ItemsReadyToDownload = true;
						}
						if (playlistForm != null)
						{
							playlistForm.OnPlaylistMediaInfoDownloaded();
						}
						// Auto-start here applies only to rows that are not multi-item, the
						// reverse of the check in OnPlaylistInfoChanged.
						if (!dliItem.IsMultiItem && (GetProvider().GetBool(PN.AutoDownload.ToString()) || isBackgroundMode))
						{
							AssignEnumeratedIndex(dliItem);
							StartItemOrAllDownloads(dliItem);
						}
					}
					// Runs for every Completed event, including ones that match neither event
					// type, with the negated GetDetailedInfo setting.
					DownloadItemHelper.UpdateEstimatedSize(dliItem, !GetProvider().GetBool(PN.GetDetailedInfo.ToString()));
					if (playlistForm != null)
					{
						playlistForm.UpdateVideosInfo();
					}
					break;
			}
		}

		/// <summary>
		/// Reacts to the content download status of one playlist item and mirrors it on the video
		/// row and, while downloading, on the playlist row.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnPlaylistItemContentChanged(ulong taskId, ulong playlistItemId, OperationStatusType status, DownloadPlaylistItemContentStatus moreInfo)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new DownloadEngine.DownloadPlaylistItemContentEventHandler(OnPlaylistItemContentChanged), new object[] { taskId, playlistItemId, status, moreInfo });
				return;
			}
			BuildProgressMessage(LocalizedText.StringTable.GetString(3272), status.ToString(), "", moreInfo.Progress);

			DliItem dliItem;
			DliItem videoItem;
			if (!TryFindItemsById(taskId, playlistItemId, out dliItem, out videoItem))
			{
				return;
			}

			switch (status)
			{
				case OperationStatusType.Paused:
					videoItem.State = DliItem.ItemState.Paused;
					break;

				case OperationStatusType.Execution:
					// A multi-item playlist row shows Processing while one of its videos
					// downloads.
					if (dliItem.IsMultiItem)
					{
						dliItem.State = DliItem.ItemState.Processing;
					}
					videoItem.State = DliItem.ItemState.Downloading;
					ChangedProgress(videoItem, 1f, true);
					RefreshTaskItem(dliItem);
					UpdateProgress(false);
					break;

				case OperationStatusType.Aborted:
				case OperationStatusType.Failed:
					LogDownloadError(moreInfo.OccurredException);
					// Progress is reset and the generic download error shown; SetErrorStatus below
					// then applies the code stored on the item info.
					videoItem.Progress = 0f;
					videoItem.Status = StringResources.DownloadingError;
					videoItem.State = DliItem.ItemState.Failed;
					DliItemInfo dliItemInfo;
					if (DownloadItemHelper.TryGetItemInfo(videoItem, out dliItemInfo))
					{
						dliItemInfo.LastError = moreInfo.OccurredException.CustomError;
						string errorMessage = DownloadItemHelper.GetErrorMessage(dliItemInfo.LastError);
						if (string.IsNullOrEmpty(errorMessage))
						{
							// The fallback text here is the downloading error, not the detection
							// error used by the info handlers.
							errorMessage = string.IsNullOrEmpty(moreInfo.OccurredException.ExtendedErrorMessage) ? StringResources.DownloadingError : moreInfo.OccurredException.ExtendedErrorMessage;
						}
						dliItemInfo.LastErrorMessage = errorMessage;
					}
					if (playlistForm != null)
					{
						// In the playlist window, the failed item's formats and row are disabled
						// and its state is set to failed.
						playlistForm.DisableFormats(taskId, playlistItemId);
						playlistForm.DisableVideoItem(videoItem);
						playlistForm.ChangeItemStateToFailed(videoItem);
					}
					DownloadItemHelper.SetErrorStatus(videoItem, dliItemInfo.LastError, StringResources.DownloadingError);
					break;

				// Stopped and completed content events leave the rows as they are.
				case OperationStatusType.Stoped:
				case OperationStatusType.Completed:
					break;
			}
		}
    }
}
