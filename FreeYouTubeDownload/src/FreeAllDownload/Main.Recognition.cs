/*
 * Runs recognition on a finished output file and copies the metadata it returns into the tag
 * record of the matching list item; it also checks disk space before a download starts, restarts
 * items and applies a culture. StartRecognition builds the dictionary and a callback handle from
 * two delegates, then hands the file to AnalyzeWithRockId. Both the finish and the error callbacks
 * wrap the returned pointer in a DictHelper and find the TagsInfo by output file name. When one is
 * found, ApplyTags overwrites fields, saves any artwork as a JPEG, refreshes an open tags form and
 * signals completionEvent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Imaging;

using AlnoZa.AppFx;

using AlnoZa.Utils;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.AppFxApi;
using AlnoZa.Controls;
using AlnoZa.GarreVik;
using DialogFormsApi = AlnoZa.DialogForms.DialogFormsApi;
using AlnoZa.RockIdHelper;
using PN = AlnoZa.AppFxApi.Defs.PN;
using App.Presets;

namespace FreeAllDownload
{

    public partial class Main : DvsMain
    {
        /// <summary>
        /// Logs the sub-item id at debug level and hands the item to RestartItem unchanged.
        /// </summary>
        void ReloadItem(DliItem dliItem, ulong subItemId)
        {
            if (Log.IsDebugEnabled)
                Log.Debug(string.Format("NextDownloaded4Download: {0}", subItemId));

            RestartItem(dliItem, subItemId);
        }

        void OnIgnoredEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refreshing here consists only of removing history items.
        /// </summary>
        private void RefreshDownloads()
        {
            RemoveHistoryItems();
        }

        private void OpenSelectedOutput()
        {
            // Needs at least one selected row whose UserData is a DliItemInfo; only the first
            // selection is used.
            string outputFileName = (itemView.SelectedItems[0].UserData as DliItemInfo).OutputFullFileName;
            StartRecognition(outputFileName);
        }

        void StartRecognition(string outputFileName)
        {
            DictHelper dictInfo;

            // A missing file returns at once, so no callbacks are created and completionEvent is
            // not signalled.
            if (!File.Exists(outputFileName))
                return;

            dictInfo = new DictHelper();

            RockIdHelper rockIdHelper = new RockIdHelper();
            // The delegates are kept in fields rather than locals, so references to them outlive
            // this method.
            errorCallback = new RockIdCallbackHelper.ErrorDelegate(HandleRecognitionError);
            finishCallback = new RockIdCallbackHelper.FinishDelegate(HandleRecognitionFinished);
            callbackHandle = CreateRockIdCallback(errorCallback, finishCallback);

            // The dictionary is cleared before analysis fills it.
            ClearDictHelper(dictInfo);
            AnalyzeWithRockId(rockIdHelper, outputFileName, callbackHandle, dictInfo);
        }

        /// <summary>
        /// The error path still applies whatever the returned dictionary holds and then logs the
        /// file name and error code.
        /// </summary>
        void HandleRecognitionError(string e, int m, IntPtr o)
        {
            DictHelper dictInfo = new DictHelper(o);

            TagsInfo fileInfo = FindTagsForFile(e);

            if (dictInfo != null && fileInfo != null)
            {
                ApplyTags(e, dictInfo, fileInfo);
            }

            Log.Error("######################################## RockIdHelper Error:" + e + "  Error:" + m);
        }

        void HandleRecognitionFinished(string e, IntPtr m)
        {
            DictHelper dictInfo = new DictHelper(m);

            TagsInfo fileInfo = FindTagsForFile(e);

            if (dictInfo != null && fileInfo != null)
            {
                ApplyTags(e, dictInfo, fileInfo);
            }
        }

        /// <summary>
        /// Returns the TagsInfo of the first conversion item whose OutFileName equals the given
        /// name under a case-sensitive string.Compare. A multi-item is searched only through its
        /// sub-items. The result is null when nothing matches or Info is not a TagsInfo.
        /// </summary>
        private TagsInfo FindTagsForFile(string outputFileName)
        {
            foreach (DliItem item in itemView.Items)
            {
                DliItemInfo itemInfo = item.UserData as DliItemInfo;

                if (item.IsMultiItem == true)
                {
                    foreach (DliItem subItem in itemInfo.SubItems)
                    {
                        itemInfo = subItem.UserData as DliItemInfo;

                        if (itemInfo.ConvItem != null && string.Compare(itemInfo.ConvItem.OutFileName, outputFileName) == 0)
                        {
                            return itemInfo.ConvItem.Info as TagsInfo;
                        }
                    }
                }
                else
                {
                    if (itemInfo.ConvItem != null && string.Compare(itemInfo.ConvItem.OutFileName, outputFileName) == 0)
                    {
                        return itemInfo.ConvItem.Info as TagsInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each field is overwritten only when the recognition value is non-empty, so missing
        /// entries keep the tags already set.
        /// </summary>
        void ApplyTags(string outputFileName, DictHelper dictInfo, TagsInfo fileInfo)
        {
            if (dictInfo == null)
                return;

            // Artist
            string strArtist = (string)GetEntryValue(FindDictEntry(dictInfo, "artist"));

            if (!string.IsNullOrEmpty(strArtist))
                fileInfo.Artist = strArtist;

            // Title
            string strTitle = (string)GetEntryValue(FindDictEntry(dictInfo, "title"));

            if (!string.IsNullOrEmpty(strTitle))
                fileInfo.Title = strTitle;

            // Album
            string strTmp = (string)GetEntryValue(FindDictEntry(dictInfo, "album"));

            if (!string.IsNullOrEmpty(strTmp))
                fileInfo.Album = strTmp;

            // Genre
            string strGenre = (string)GetEntryValue(FindDictEntry(dictInfo, "genre"));

            if (!string.IsNullOrEmpty(strGenre))
                fileInfo.Genre = strGenre;

            // Track
            string strTrackNo = (string)GetEntryValue(FindDictEntry(dictInfo, "track_number"));
            int nTrackNum = 0;

            // Examples: "7" sets Track to 7. "0", "-3" or a missing entry leave Track unchanged,
            // because TryParse fails or the value is not positive.
            if (int.TryParse(strTrackNo, out nTrackNum))
            {
                if (nTrackNum > 0)
                    fileInfo.Track = nTrackNum;
            }

            // Get album art
            string strArtworkUrl = (string)GetEntryValue(FindDictEntry(dictInfo, "artwork"));

            if (!string.IsNullOrEmpty(strArtworkUrl))
            {
                // The PictureBox is a throwaway holder used to load the image from the URL before
                // it is saved.
                System.Windows.Forms.PictureBox pictureBoxArtwork = new System.Windows.Forms.PictureBox();
                LoadPicture(pictureBoxArtwork, strArtworkUrl);
                // If saving fails, SaveArtwork returns null and ArtworkFileName is set to null.
                fileInfo.ArtworkFileName = SaveArtwork((Image)GetPictureImage(pictureBoxArtwork));
            }

            // The open tags form is refreshed so it shows the new values.
            if (IsFormOpen(GetTagsForm()))
                UpdateControl(GetTagsForm());

            // The signal is reached only after a matching item was found, on both the finish and
            // the error paths.
            SignalEventHandle(completionEvent);
        }

        /// <summary>
        /// Returns the saved path, or null when there is no image, no usable folder, or the save
        /// throws.
        /// </summary>
        string SaveArtwork(Image image)
        {
            if (image == null)
                return null;

            string strOutLocation = GetProvider().GetString(PN.OutputFolder.ToString());

            try
            {
                if (!Directory.Exists(strOutLocation))
                    Directory.CreateDirectory(strOutLocation);
            }
            catch
            {
                // If the output folder cannot be created, the user's video folder is used instead.
                strOutLocation = FileUtils.GetMyVideoFolderPath();
            }

            if (string.IsNullOrEmpty(strOutLocation) || !Directory.Exists(strOutLocation))
                return null;

            string outLocation = string.Format("{0}\\artwork.jpg", strOutLocation);
            // The artwork.jpg path is passed through AppendIndexToFileName to get the final file
            // name.
            outLocation = FileUtils.AppendIndexToFileName(outLocation);

            try
            {
                image.Save(outLocation, ImageFormat.Jpeg);
                return outLocation;
            }
            catch
            {
                return null;
            }
        }

        void ShowSubscriptionOffer()
        {
            LaunchSubscriptionOffer();
        }

        void ApplyCulture(string locale)
        {
            if (Log.IsTraceEnabled)
                Log.Trace(string.Format("rebindApp ----> locale name: {0}", locale));

            // Applies the locale to every localized target and then persists it as the current
            // culture.
            locMgr.ApplyCultureForAll(locale);
            locMgr.WriteCurrentCulture();
        }

        /// <summary>
        /// With an item, only that item's TotalSize counts, and true is returned when its info is
        /// unavailable. With null, the sizes of all queued items with available info are summed.
        /// </summary>
        bool HasEnoughDiskSpace(DliItem firstItem)
        {
            ulong totalSize = 0UL;
            DliItemInfo tagsInfo;

            if (firstItem != null)
            {
                if (!DownloadItemHelper.TryGetItemInfo(firstItem, out tagsInfo))
                    return true;

                totalSize = tagsInfo.TotalSize;
            }
            else
            {
                foreach (var item in queuedItems)
                {
                    if (DownloadItemHelper.TryGetItemInfo(item, out tagsInfo))
                    {
                        totalSize += tagsInfo.TotalSize;
                    }
                }
            }

            ulong free = FileUtils.GetFreeSpaceOnDriveEx(GetOutputFolder());

            // A zero free-space reading resets the output folder setting to the default folder and
            // measures again.
            if (free == 0UL)
            {
                GetProvider().Set(PN.OutputFolder.ToString(), m_strDefaultOutputFolder);
                free = FileUtils.GetFreeSpaceOnDriveEx(GetOutputFolder());
            }

            // The comparison is strict. For example, 500 bytes needed with 500 free returns false,
            // while 501 free returns true.
            return free > totalSize;
        }

        /// <summary>
        /// When disk space is enough for the file, then open the file starting download
        /// </summary>
        /// <param name="e"></param>
        private void StartItemDownload(DliItem e)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("added item to pendingItem List");

            // Too little space shows the disk-full message and stops downloads before any task is
            // looked up.
            if (!HasEnoughDiskSpace(e))
            {
                ShowMessage("error_diskfull");
                StopDownloads(null);
                return;
            }

            ITask d;

            if (TryGetTask(e, out d))
            {
                // PreReady and Ready items are queued and started, and Paused items are resumed.
                // An item in any other state is neither started nor resumed, but it is still added
                // to queuedItems and its UI updated.
                if (e.State == DliItem.ItemState.PreReady ||
                    e.State == DliItem.ItemState.Ready)
                {
                    EnqueueItem(e);
                    d.StartDownload();
                }
                else if (e.State == DliItem.ItemState.Paused)
                {
                    ResumeItemOrAll(e);
                }

                queuedItems.Add(e);
                UpdateUI(e);
            }
        }
    }
}
