/*
 * Handles the download engine's completion and URL-info callbacks on the UI thread, re-invoking
 * each handler through Invoke when the engine raises it from another thread. A per-item completion
 * refreshes that item's state and controls. When the iTunes playlist option is on and no item is
 * busy, it gathers finished .mp3/.mp4 outputs and passes them to the converter. The all-complete
 * handler plays a sound, notifies the extender, may shut the machine down, and clears
 * isDownloadRunning. URL info gives an item its title and moves it to PreReady for conversion.
 */
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Controls;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.PresetEditor;
using AlnoZa.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace FreeAllDownload
{
    public partial class Main : DvsMain
    {
        #region Download Complete Events and UI Utils

        private void OnTaskComplete(ulong itemId)
        {
            // check working thread to avoid cross-thread error
            if (InvokeRequired)
            {
                // Invoke blocks until the UI-thread call finishes, and the return stops the body
                // from also running on the worker thread.
                Invoke(new DownloadEngine.CompleteTaskEventHandler(OnTaskComplete), itemId);
                return;
            }

            // This flag is set on every completion callback, even when the id matches no item.
            m_bShowOfferScreen = true;

            if (Log.IsDebugEnabled)
                Log.Debug(string.Format("The item {0} was not successfully completed.", itemId));

            DliItem item;
            // Ids that match no item are ignored past this point.
            if (!FindItemById(itemId, out item))
                return;

            ApplyChangedItemState(item);
            ApplyDownloadState();

            if (playlistForm != null)
                playlistForm.DisableControls(itemId);

            UpdateItemControls(item);

            if (Programs.GetProgramID(Id) == Programs.ID.FreeYouTubeToDVDConverter)
            {
                // Only Completed items are recorded, so failed or cancelled ones never reach
                // completedItems.
                if (item.State == DliItem.ItemState.Completed)
                    completedItems.Add(item);
            }

            itemView.Refresh(true);
            UpdateHintAndUrlState();

            // This check runs on each completion, but the export happens only once every item is
            // idle. For example, with three items where one is still Paused, nothing is exported
            // yet.
            if (GetProvider().GetBool(Defs.PN.CreateITunesPlaylist.ToString()) && AllItemsIdle())
                ExportCompletedToITunes();
        }

        private void ExportCompletedToITunes()
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Collecting and Adding to iTunes Playlist");

            IList<string> fileNames = new List<string>();
            foreach (DliItem item in itemView.Items)
            {
                // Items in failedItems contribute no files.
                if (failedItems.Contains(item))
                    continue;

                DliItemInfo info = item.UserData as DliItemInfo;

                // For a multi-item, only its checked sub-items are collected, never the parent
                // item itself.
                if (!item.IsMultiItem)
                {
                    CollectCompletedFiles(item, fileNames);
                }
                else
                {
                    foreach (DliItem subitem in info.CheckedSubItems)
                    {
                        CollectCompletedFiles(subitem, fileNames);
                    }
                }
            }

            if (fileNames.Count > 0)
                GetAVConverter().CreateITunesPlaylist(fileNames);
        }

        private void CollectCompletedFiles(DliItem item, IList<string> fileNames)
        {
            DliItemInfo info = item.UserData as DliItemInfo;

            // Only Download-kind items in the Completed state qualify. The extension check ignores
            // case, so "Song.MP3" matches.
            if (item.Kind == DliItem.ItemKind.Download && item.State == DliItem.ItemState.Completed)
                if (String.Compare(Path.GetExtension(info.OutputFullFileName), ".mp3", true) == 0 ||
                        String.Compare(Path.GetExtension(info.OutputFullFileName), ".mp4", true) == 0)
                    fileNames.Add(info.OutputFullFileName);

        }

        private bool AllItemsIdle()
        {
            // Starts true, so an empty list counts as idle. The &= does not short-circuit, so
            // every item is still visited.
            bool ret = true;
            foreach (DliItem item in itemView.Items)
                ret &= (item.State != DliItem.ItemState.Downloading &&
                        item.State != DliItem.ItemState.Processing &&
                        item.State != DliItem.ItemState.Paused
                        );
            return ret;
        }

        private void OnAllDownloadsComplete()
        {
            // check working thread to avoid cross-thread error
            if (InvokeRequired)
            {
                Invoke(new DownloadEngine.FullCompleteEventHandler(OnAllDownloadsComplete));
                return;
            }

            if (Log.IsDebugEnabled)
                Log.Debug("All downloads complete");

            // Without a running download this only resets the flag, so a repeated callback plays
            // no sound and takes no action.
            if (isDownloadRunning)
            {
                Functions.PlayFinishSound(Functions.FinishSound.Success);

                if (GetProvider().GetBool(PN.NonVisualAccessSupport.ToString()))
                    ShowDownloadCompleteForm();

                appExtender.DoAction(Defs.ACT.OnAllItemsComplete, this, GetDLIs(), SelectedPreset());

                // Shutdown needs the option on, background mode, and either no extender or one
                // that returns true for ShutDown.
                if (GetProvider().GetBool(Defs.PN.ShutDown.ToString()) && isBackgroundMode
                    && (appExtender == null || (bool)appExtender.Get(Defs.PN.ShutDown)))
                {
                    ReleaseResources();
                    Functions.Shutdown(false, true);
                    Application.Exit();
                }

                ApplyDownloadState();
            }

            // Cleared in both branches, so the next all-complete event is ignored until a download
            // sets it again.
            isDownloadRunning = false;
        }

        private void ShowDownloadCompleteForm()
        {
            DownloadCompleteForm completeForm = new DownloadCompleteForm(this);
            completeForm.ShowModal(GetOutputFolder());
        }

        #endregion


        private void HandleItemUpdate(ulong Id)
        {

        }

        private void OnDownloadUrlInfoReceived(ulong Id, OperationStatusType status, DownloadUrlInfoStatus Info)
        {
            if (InvokeRequired)
            {
                Invoke(new DownloadEngine.DownloadUrlInfoEventHandler(OnDownloadUrlInfoReceived), Id, status, Info);
                return;
            }

            // The progress message is shown before the lookup and status checks, so unknown ids
            // and failed statuses still update it.
            BuildProgressMessage("Download URL info", status.ToString(), "", Info.Progress);

            DliItem item;
            if (!FindItemById(Id, out item))
                return;

            if (status != OperationStatusType.Completed)
                return;

            // An item advances only on Completed status with a non-empty title; otherwise it keeps
            // its state.
            if (StringFunctions.IsEmpty(Info.Title))
                return;

            item.Title = Info.Title;
            item.State = DliItem.ItemState.PreReady;
            PrepareConversion(item);

            // The selection is refreshed only when the tag-editing property reads as true.
            if (FormattingFunctions.IsTrueValue(propman[DvsMain.App_TagsEditingEnabled_EN]))
                RefreshSelectionState();

            ApplyDownloadState();
        }
    }
}
