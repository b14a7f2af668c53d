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
                Invoke(new DownloadEngine.DownloadFileContentEventHandler(HandleDownloadFileContent), aTaskIndex, aTaskObjIndex, aSessionIndex, anStatus, aStatus);
                return;
            }

            ulong key = (aTaskIndex << 32) + aTaskObjIndex;
            int progress = (int)aStatus.Progress;
            if (!loggedProgress.ContainsKey(key))
            {
                loggedProgress.Add(key, 0);
            }
            if (loggedProgress[key] > progress)
            {
                loggedProgress[key] = 0;
            }
            if (progress - loggedProgress[key] > 10)
            {
                BuildProgressMessage(LocalizedText.StringTable.GetString(3340) + aTaskObjIndex + LocalizedText.StringTable.GetString(3420) + aTaskIndex.ToString() + LocalizedText.StringTable.GetString(3426), anStatus.ToString(), "", aStatus.Progress);
                loggedProgress[key] = progress;
            }
            if (anStatus == OperationStatusType.Aborted || anStatus == OperationStatusType.Failed || anStatus == OperationStatusType.Completed)
            {
                loggedProgress[key] = 0;
            }

            DliItem Item;
            DliItem FormatItem;
            if (!TryFindItemsById(aTaskIndex, aTaskObjIndex, out Item, out FormatItem))
            {
                return;
            }
            switch (anStatus)
            {
                case OperationStatusType.Execution:
                    if (FormatItem.State == DliItem.ItemState.Paused
                        || FormatItem.State == DliItem.ItemState.Ready
                        || FormatItem.State == DliItem.ItemState.Cancelled)
                    {
                        return;
                    }
                    FormatItem.State = DliItem.ItemState.Downloading;
                    ChangedProgress(FormatItem, aStatus.Progress, true);
                    RefreshTaskItem(Item);
                    UpdateProgress(false);
                    return;
                case OperationStatusType.Completed:
                    {
                        int formatIndex = (FormatItem.UserData as DliItemInfo).EnumeratedIndex;
                        int enumIndex = Item.IsMultiItem ? (Item.UserData as DliItemInfo).EnumeratedIndex : -1;
                        string outputFileName = IsSupportedProgram()
                            ? aStatus.OutputFileName
                            : GetOutputFileName(formatIndex, enumIndex, aStatus.OutputFileName);
                        SetOutputFileName(FormatItem, outputFileName);
                        downloadedCount++;
                    }
                    return;
                case OperationStatusType.Aborted:
                case OperationStatusType.Failed:
                    {
                        LogDownloadError(aStatus.OccurredException);
                        FormatItem.Progress = 0f;
                        FormatItem.Status = StringResources.DownloadingError;
                        FormatItem.State = DliItem.ItemState.Failed;
                        DliItemInfo dliItemInfo;
                        if (DownloadItemHelper.TryGetItemInfo(FormatItem, out dliItemInfo))
                        {
                            dliItemInfo.LastError = aStatus.OccurredException.CustomError;
                            string errorMessage = DownloadItemHelper.GetErrorMessage(dliItemInfo.LastError);
                            if (string.IsNullOrEmpty(errorMessage))
                            {
                                errorMessage = StringResources.DownloadingError;
                            }
                            dliItemInfo.LastErrorMessage = errorMessage;
                        }
                        DownloadItemHelper.SetErrorStatus(FormatItem, dliItemInfo.LastError, StringResources.DownloadingError);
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

            DliItem Item;
            DliItem FormatItem;
            ITask task;
            if (!TryFindItemsById(aTaskIndex, aTaskObjIndex, out Item, out FormatItem))
            {
                return;
            }
            switch (anStatus)
            {
                case OperationStatusType.Execution:
                    {
                        if (!IsSupportedProgram())
                        {
                            return;
                        }
                        FormatItem.State = DliItem.ItemState.Converting;
                        ChangedProgress(FormatItem, 1f, true);
                        RefreshTaskItem(Item);
                        UpdateProgress(false);
                        task = downloadEngine.Tasks.GetTaskById(aTaskIndex);
                        ConversionItem convItem = (FormatItem.UserData as DliItemInfo).ConvItem;
                        if (task != null && !task.SettingsGetter.ContainsKey(PropertyType.SaveArtwork) && convItem != null)
                        {
                            task.SettingsSetter.SetProperty(PropertyType.SaveArtwork, (convItem.Info as ConversionInfo).AttachPicture);
                        }
                    }
                    return;
                case OperationStatusType.Completed:
                    (FormatItem.UserData as DliItemInfo).ItemFiles = null;
                    FormatItem.State = DliItem.ItemState.Completed;
                    SetStatusToNow(FormatItem);
                    if (playlistForm != null)
                    {
                        playlistForm.DisableFormats(aTaskIndex, aTaskObjIndex);
                        playlistForm.DisableVideoItem(FormatItem);
                        playlistForm.UpdateFreeSpaceInfo();
                    }
                    convertedCount++;
                    return;
                case OperationStatusType.Aborted:
                case OperationStatusType.Failed:
                    {
                        LogDownloadError(aStatus.OccurredException);
                        FormatItem.Progress = 0f;
                        FormatItem.Status = StringResources.ConversionError;
                        FormatItem.State = DliItem.ItemState.Failed;
                        DliItemInfo dliItemInfo;
                        if (DownloadItemHelper.TryGetItemInfo(FormatItem, out dliItemInfo))
                        {
                            dliItemInfo.LastError = aStatus.OccurredException.CustomError;
                            dliItemInfo.LastErrorMessage = string.IsNullOrEmpty(aStatus.OccurredException.ExtendedErrorMessage)
                                ? StringResources.ConversionError
                                : aStatus.OccurredException.ExtendedErrorMessage;
                        }
                        if (playlistForm != null)
                        {
                            playlistForm.DisableFormats(aTaskIndex, aTaskObjIndex);
                            playlistForm.DisableVideoItem(FormatItem);
                            playlistForm.ChangeItemStateToFailed(FormatItem);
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

            DliItem TaskItem;
            DliItem FormatItem;
            if (!TryFindItemsById(aTaskIndex, aTaskObjIndex, out TaskItem, out FormatItem))
            {
                return;
            }

            switch (anStatus)
            {
                case OperationStatusType.Execution:
                    ChangedProgress(FormatItem, aStatus.Progress, true);
                    RefreshTaskItem(TaskItem);
                    UpdateProgress(false);
                    return;
                case OperationStatusType.Completed:
                    {
                        var formatIndex = (FormatItem.UserData as DliItemInfo).EnumeratedIndex;

                        var enumIndex = -1;
                        if (TaskItem.IsMultiItem)
                            enumIndex = (TaskItem.UserData as DliItemInfo).EnumeratedIndex;

                        var tmpOutputFileName = GetOutputFileName(formatIndex, enumIndex, aStatus.OutputFileName);
                        SetOutputFileName(FormatItem, tmpOutputFileName);
                        ApplyArtworkAndSave(FormatItem, aStatus.InputFileName, aStatus.ArtWorkFileName);
                    }
                    return;
                case OperationStatusType.Aborted:
                case OperationStatusType.Failed:
                    {
                        queuedItems.Remove(FormatItem);
                        queuedItems.Remove(TaskItem);
                        LogDownloadError(aStatus.OccurredException);
                        FormatItem.Progress = 0f;
                        FormatItem.Status = StringResources.ConversionError;
                        FormatItem.State = DliItem.ItemState.Failed;

                        DliItemInfo dliItemInfo;
                        if (DownloadItemHelper.TryGetItemInfo(FormatItem, out dliItemInfo))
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

            if (!GetProvider().GetBool(PN.EnumerateOutputFileNames.ToString()))
            {
                return outputFileName;
            }

            var FileNameIndex = FileNameOffsetIndex;
            if (WithFileNameIndex >= 0)
                FileNameIndex += WithFileNameIndex;
            String sFileNameIndex = FileNameIndex.ToString();

            if (FileNameIndex < 10)
                sFileNameIndex = "00" + FileNameIndex;
            else if (FileNameIndex < 100)
                sFileNameIndex = "0" + FileNameIndex;

            outputFileName = Path.Combine(Path.GetDirectoryName(filename),
                sFileNameIndex + LocalizedText.StringTable.GetString(3544) + Path.GetFileName(filename));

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
            if (DvsMain.Log.IsDebugEnabled)
            {
                DvsMain.Log.Debug("Fetching artwork");
            }
            text = FileUtils.CreateTempFile();
            try
            {
                anItem.Image.Save(text);
            }
            catch
            {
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
