/*
 * Handles status callbacks from the download engine for three operations: downloading a file's
 * content, converting a playlist item's files, and converting a single file. Each handler first
 * re-invokes itself on the UI thread. It then looks up the task row and the item row by their
 * indices and moves the item's state, progress, status and error details according to the
 * operation status. On completion, GetOutputFileName may rename the finished file with a
 * zero-padded number prefix. The handlers share the loggedProgress map, the downloaded and
 * converted counters, queuedItems and the optional playlistForm. SaveItemImage writes an item's
 * image to a temporary file.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using App.Presets;
using AlnoZa.AppFx;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.Utils;

namespace FreeAllDownload
{
    public partial class Main : DvsMain
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDownloadFileContent(ulong aTaskIndex, ulong aTaskObjIndex, ulong aSessionIndex, OperationStatusType anStatus, DownloadFileContentStatus aStatus)
        {
            if (InvokeRequired)
            {
                // Engine callbacks arrive off the UI thread, so the call is marshalled through
                // Invoke, which blocks the caller until the UI thread has run it. In the
                // re-entered call InvokeRequired is false, so the body runs once, on the UI
                // thread.
                Invoke(new DownloadEngine.DownloadFileContentEventHandler(HandleDownloadFileContent), aTaskIndex, aTaskObjIndex, aSessionIndex, anStatus, aStatus);
                return;
            }

            // Packs the two indices into one dictionary key, shifting the task index into the
            // upper 32 bits. For example, task 3 and object 5 give 3 * 2^32 + 5 = 12884901893.
            // Pairs map to distinct keys while both indices stay below 2^32.
            ulong key = (aTaskIndex << 32) + aTaskObjIndex;
            // The cast truncates, so a progress of 47.9 counts as 47.
            int progress = (int)aStatus.Progress;
            if (!loggedProgress.ContainsKey(key))
            {
                loggedProgress.Add(key, 0);
            }
            // A value lower than the last logged one means the item started over, so the baseline
            // drops to zero and logging resumes from there.
            if (loggedProgress[key] > progress)
            {
                loggedProgress[key] = 0;
            }
            // Progress is logged only when it is more than 10 points past the last logged value.
            // From a baseline of 20, a progress of 30 is skipped, while 31 is logged and becomes
            // the new baseline.
            if (progress - loggedProgress[key] > 10)
            {
                BuildProgressMessage(LocalizedText.StringTable.GetString(3340) + aTaskObjIndex + LocalizedText.StringTable.GetString(3420) + aTaskIndex.ToString() + LocalizedText.StringTable.GetString(3426), anStatus.ToString(), "", aStatus.Progress);
                loggedProgress[key] = progress;
            }
            // Terminal statuses reset the baseline, so a later rerun of the same item logs from
            // zero again.
            if (anStatus == OperationStatusType.Aborted || anStatus == OperationStatusType.Failed || anStatus == OperationStatusType.Completed)
            {
                loggedProgress[key] = 0;
            }

            DliItem taskItem;
            DliItem videoItem;
            // Events for items that are no longer listed still reach the progress log above but
            // change nothing in the list.
            if (!TryFindItemsById(aTaskIndex, aTaskObjIndex, out taskItem, out videoItem))
            {
                return;
            }
            switch (anStatus)
            {
                case OperationStatusType.Execution:
                    // A late progress event must not overwrite a state the user set by pausing,
                    // resetting or cancelling. Without this check, the item would jump back to
                    // Downloading.
                    if (videoItem.State == DliItem.ItemState.Paused
                        || videoItem.State == DliItem.ItemState.Ready
                        || videoItem.State == DliItem.ItemState.Cancelled)
                    {
                        return;
                    }
                    videoItem.State = DliItem.ItemState.Downloading;
                    ChangedProgress(videoItem, aStatus.Progress, true);
                    RefreshTaskItem(taskItem);
                    UpdateProgress(false);
                    return;
                case OperationStatusType.Completed:
                    {
                        // Both casts expect UserData to hold a DliItemInfo. The task's enumerated
                        // index is used only for multi-item tasks; -1 tells GetOutputFileName to
                        // use the format index alone.
                        int formatIndex = (videoItem.UserData as DliItemInfo).EnumeratedIndex;
                        int enumIndex = taskItem.IsMultiItem ? (taskItem.UserData as DliItemInfo).EnumeratedIndex : -1;
                        // When IsSupportedProgram is true, the engine's file name is kept as is.
                        // Otherwise the file may be renamed and moved by GetOutputFileName before
                        // being recorded.
                        string outputFileName = IsSupportedProgram()
                            ? aStatus.OutputFileName
                            : GetOutputFileName(formatIndex, enumIndex, aStatus.OutputFileName);
                        SetOutputFileName(videoItem, outputFileName);
                        downloadedCount++;
                    }
                    return;
                case OperationStatusType.Aborted:
                case OperationStatusType.Failed:
                    {
                        LogDownloadError(aStatus.OccurredException);
                        videoItem.Progress = 0f;
                        videoItem.Status = StringResources.DownloadingError;
                        videoItem.State = DliItem.ItemState.Failed;
                        DliItemInfo dliItemInfo;
                        if (DownloadItemHelper.TryGetItemInfo(videoItem, out dliItemInfo))
                        {
                            dliItemInfo.LastError = aStatus.OccurredException.CustomError;
                            string errorMessage = DownloadItemHelper.GetErrorMessage(dliItemInfo.LastError);
                            // An empty message for the error code falls back to the generic
                            // downloading error text.
                            if (string.IsNullOrEmpty(errorMessage))
                            {
                                errorMessage = StringResources.DownloadingError;
                            }
                            dliItemInfo.LastErrorMessage = errorMessage;
                        }
                        DownloadItemHelper.SetErrorStatus(videoItem, dliItemInfo.LastError, StringResources.DownloadingError);
                    }
                    return;
                default:
                    return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleConvertPlaylistItemFiles(ulong aTaskIndex, ulong aTaskObjIndex, OperationStatusType anStatus, ConvertPlaylistItemFilesStatus aStatus)
        {
            if (InvokeRequired)
            {
                Invoke(new DownloadEngine.ConvertPlaylistItemFilesEventHandler(HandleConvertPlaylistItemFiles), aTaskIndex, aTaskObjIndex, anStatus, aStatus);
                return;
            }

            BuildProgressMessage(LocalizedText.StringTable.GetString(3434), anStatus.ToString(), "", aStatus.Progress);

            DliItem taskItem;
            DliItem videoItem;
            ITask task;
            if (!TryFindItemsById(aTaskIndex, aTaskObjIndex, out taskItem, out videoItem))
            {
                return;
            }
            switch (anStatus)
            {
                case OperationStatusType.Execution:
                    {
                        // Outside IsSupportedProgram, conversion progress events leave the item
                        // untouched.
                        if (!IsSupportedProgram())
                        {
                            return;
                        }
                        videoItem.State = DliItem.ItemState.Converting;
                        // During playlist conversion the item's progress is set to the fixed value
                        // 1f rather than to the status's progress.
                        ChangedProgress(videoItem, 1f, true);
                        RefreshTaskItem(taskItem);
                        UpdateProgress(false);
                        task = downloadEngine.Tasks.GetTaskById(aTaskIndex);
                        ConversionItem convItem = (videoItem.UserData as DliItemInfo).ConvItem;
                        // SaveArtwork is written only when the task has no value for it yet, so an
                        // existing setting wins. The value is taken from the item's conversion
                        // settings, which must exist for this to run.
                        if (task != null && !task.SettingsGetter.ContainsKey(PropertyType.SaveArtwork) && convItem != null)
                        {
                            task.SettingsSetter.SetProperty(PropertyType.SaveArtwork, (convItem.Info as ConversionInfo).AttachPicture);
                        }
                    }
                    return;
                case OperationStatusType.Completed:
                    (videoItem.UserData as DliItemInfo).ItemFiles = null;
                    videoItem.State = DliItem.ItemState.Completed;
                    SetStatusToNow(videoItem);
                    // The playlist form is optional. When it is open, the finished item's formats
                    // and row are disabled and the free-space display is refreshed.
                    if (playlistForm != null)
                    {
                        playlistForm.DisableFormats(aTaskIndex, aTaskObjIndex);
                        playlistForm.DisableVideoItem(videoItem);
                        playlistForm.UpdateFreeSpaceInfo();
                    }
                    convertedCount++;
                    return;
                case OperationStatusType.Aborted:
                case OperationStatusType.Failed:
                    {
                        LogDownloadError(aStatus.OccurredException);
                        videoItem.Progress = 0f;
                        videoItem.Status = StringResources.ConversionError;
                        videoItem.State = DliItem.ItemState.Failed;
                        DliItemInfo dliItemInfo;
                        if (DownloadItemHelper.TryGetItemInfo(videoItem, out dliItemInfo))
                        {
                            dliItemInfo.LastError = aStatus.OccurredException.CustomError;
                            // The engine's extended message is preferred; the generic conversion
                            // error text is used only when that message is empty.
                            dliItemInfo.LastErrorMessage = string.IsNullOrEmpty(aStatus.OccurredException.ExtendedErrorMessage)
                                ? StringResources.ConversionError
                                : aStatus.OccurredException.ExtendedErrorMessage;
                        }
                        if (playlistForm != null)
                        {
                            playlistForm.DisableFormats(aTaskIndex, aTaskObjIndex);
                            playlistForm.DisableVideoItem(videoItem);
                            playlistForm.ChangeItemStateToFailed(videoItem);
                        }
                    }
                    return;
                default:
                    return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleConvertFile(ulong aTaskIndex, ulong aTaskObjIndex, ulong aSessionIndex, OperationStatusType anStatus, ConvertFileStatus aStatus)
        {
            if (InvokeRequired)
            {
                Invoke(new DownloadEngine.ConvertFileEventHandler(HandleConvertFile), aTaskIndex, aTaskObjIndex, aSessionIndex, anStatus, aStatus);
                return;
            }

            BuildProgressMessage(LocalizedText.StringTable.GetString(3496), anStatus.ToString(), "", aStatus.Progress);

            DliItem taskItem;
            DliItem videoItem;
            if (!TryFindItemsById(aTaskIndex, aTaskObjIndex, out taskItem, out videoItem))
            {
                return;
            }

            switch (anStatus)
            {
                case OperationStatusType.Execution:
                    // Single-file conversion reports real progress, unlike the playlist case,
                    // which uses a fixed value.
                    ChangedProgress(videoItem, aStatus.Progress, true);
                    RefreshTaskItem(taskItem);
                    UpdateProgress(false);
                    return;
                case OperationStatusType.Completed:
                    {
                        var formatIndex = (videoItem.UserData as DliItemInfo).EnumeratedIndex;

                        var enumIndex = -1;
                        if (taskItem.IsMultiItem)
                            enumIndex = (taskItem.UserData as DliItemInfo).EnumeratedIndex;

                        var tmpOutputFileName = GetOutputFileName(formatIndex, enumIndex, aStatus.OutputFileName);
                        SetOutputFileName(videoItem, tmpOutputFileName);
                        // After the output name is settled, the artwork and the input file name
                        // from the status are handed on for the item to be finished.
                        ApplyArtworkAndSave(videoItem, aStatus.InputFileName, aStatus.ArtWorkFileName);
                    }
                    return;
                case OperationStatusType.Aborted:
                case OperationStatusType.Failed:
                    {
                        // A failed conversion takes both the item and its task out of the queue
                        // before the item is marked failed. UpdateProgress then recomputes the
                        // totals without them.
                        queuedItems.Remove(videoItem);
                        queuedItems.Remove(taskItem);
                        LogDownloadError(aStatus.OccurredException);
                        videoItem.Progress = 0f;
                        videoItem.Status = StringResources.ConversionError;
                        videoItem.State = DliItem.ItemState.Failed;

                        DliItemInfo dliItemInfo;
                        if (DownloadItemHelper.TryGetItemInfo(videoItem, out dliItemInfo))
                        {
                            dliItemInfo.LastError = aStatus.OccurredException.CustomError;
                            dliItemInfo.LastErrorMessage = string.IsNullOrEmpty(aStatus.OccurredException.ExtendedErrorMessage)
                                ? StringResources.ConversionError
                                : aStatus.OccurredException.ExtendedErrorMessage;
                        }
                        UpdateProgress(false);
                    }
                    return;
                default:
                    return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetOutputFileName(int FileNameOffsetIndex, int WithFileNameIndex, string filename)
        {
            var outputFileName = filename;

            // When numbering is turned off, the file is neither renamed nor moved and the engine's
            // name is returned.
            if (!GetProvider().GetBool(PN.EnumerateOutputFileNames.ToString()))
            {
                return outputFileName;
            }

            // The number is the format index plus, for multi-item tasks, the task's index. Passing
            // -1 means the offset is used alone.
            var FileNameIndex = FileNameOffsetIndex;
            if (WithFileNameIndex >= 0)
                FileNameIndex += WithFileNameIndex;
            String sFileNameIndex = FileNameIndex.ToString();

            // Pads to three digits: 7 becomes "007", 42 becomes "042", and 123 stays "123".
            if (FileNameIndex < 10)
                sFileNameIndex = "00" + FileNameIndex;
            else if (FileNameIndex < 100)
                sFileNameIndex = "0" + FileNameIndex;

            // The new name stays in the same directory and is the padded number, a localized
            // separator string, and then the original file name.
            outputFileName = Path.Combine(Path.GetDirectoryName(filename),
                sFileNameIndex + LocalizedText.StringTable.GetString(3544) + Path.GetFileName(filename));

            // An existing target is either deleted, when overwriting is enabled, or avoided by
            // letting FileUtils append an index to the name.
            if (File.Exists(outputFileName))
            {
                if (GetProvider().GetBool(PN.OverrideExistingFiles.ToString()))
                {
                    try
                    {
                        File.Delete(outputFileName);
                    }
                    catch (Exception)
                    {
                        // If the old file cannot be deleted, the original name is returned and
                        // nothing is moved.
                        return filename;
                    }
                }
                else
                {
                    outputFileName = FileUtils.AppendIndexToFileName(outputFileName);
                }
            }

            try
            {
                // The renamed path is returned only after the move succeeds. On failure the caller
                // gets the original name, which is where the file still is.
                File.Move(filename, outputFileName);
            }
            catch (Exception)
            {
                return filename;
            }
            return outputFileName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string SaveItemImage(DliItem anItem)
        {
            string text = null;
            // Debug messages are built only when debug logging is enabled.
            if (DvsMain.Log.IsDebugEnabled)
            {
                DvsMain.Log.Debug("Fetching artwork");
            }
            // The image is written to a newly created temporary file, and its path is what callers
            // receive.
            text = FileUtils.CreateTempFile();
            try
            {
                anItem.Image.Save(text);
            }
            catch
            {
                // Any failure while saving returns null instead of a path, so callers must handle
                // a missing artwork file.
                return null;
            }
            if (DvsMain.Log.IsDebugEnabled)
            {
                DvsMain.Log.Debug("Artwork saved");
            }
            return text;
        }
    }
}
