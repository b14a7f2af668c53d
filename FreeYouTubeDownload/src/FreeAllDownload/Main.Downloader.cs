/*
 * Turns download-engine results into entries of the download list view and fills their DliItemInfo
 * user data. UpdateItemFromPlaylist chooses between a single media source, which stays one video
 * item, and a playlist, for which BuildSubItems creates one checked child item per playlist entry.
 * UpdateItemFromPlaylistItem fills a playlist child, or the single item acting as its own parent,
 * with formats, state and duration. PrepareConversion attaches default tag options to an item
 * once, and only when tag editing is enabled. The remaining helpers create per-playlist output
 * folders, collect the output files of completed items, and map engine task and subitem ids back
 * to list items.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Controls;
using AlnoZa.Utils;
using static AlnoZa.Utils.YoutubeRelatedTypes;

using AlnoZa.AVConverter;
using AlnoZa.MediaDownloaderEngine;
using App.Presets;

namespace FreeAllDownload
{
    public partial class Main : DvsMain
    {
        /// <summary>
        /// Fills the UserData field of the video/music item.
        /// </summary>
        /// <param name="downloadingItem">The video/file/url object to be worked with.</param>
        /// <param name="mediaSource">The structure containing vital info about video.</param>
        private void UpdateItemFromPlaylist(DliItem downloadingItem, DownloadVideoPlaylist mediaSource)
        {
            DliItemInfo itemInfo;

            if (Log.IsDebugEnabled) Log.Debug("videoInfoDetected(...)");

            // A single source keeps one list entry, whose VideoCount is the number of entries the
            // source reports.
            if (mediaSource.ItIsSingleMediaSource)
            {
                downloadingItem.Kind = DliItem.ItemKind.Video;
                downloadingItem.VideoCount = mediaSource.Items.Count;

                // FullDownloadMode follows the GetDetailedInfo setting and is set only when the
                // item carries a DliItemInfo.
                if (DownloadItemHelper.TryGetItemInfo(downloadingItem, out itemInfo))
                    itemInfo.FullDownloadMode = GetProvider().GetBool(PN.GetDetailedInfo.ToString());

                itemInfo.BelongsToPlaylist = false;
            }
            else
            {
                // A playlist entry takes the playlist's title and cover, and its children are
                // built before it is marked Ready.
                downloadingItem.Kind = DliItem.ItemKind.Playlist;
                downloadingItem.Title = mediaSource.Title;
                downloadingItem.Image = LoadThumbnail(mediaSource.CoverPath);
                (downloadingItem.UserData as DliItemInfo).InfoDetectedSuccessfully = true;
                BuildSubItems(downloadingItem, mediaSource);
                downloadingItem.State = DliItem.ItemState.Ready;
                (downloadingItem.UserData as DliItemInfo).EnumeratedIndex = itemView.Items.IndexOf(downloadingItem);
            }

            if (Log.IsDebugEnabled) Log.Debug("videoInfoDetected(...)-END");
        }

        /// <summary>
        /// Fills the UserData field of the video item.
        /// </summary>
        /// <param name="downloadingItem">The video/file/url object to be worked with.</param>
        /// <param name="parentItem">The item of the playlist the video belongs to.</param>
        /// <param name="pi">The structure containing vital info about video.</param>
        private void UpdateItemFromPlaylistItem(DliItem downloadingItem, DliItem parentItem, DownloadVideoPlaylistItem pi)
        {
            DliItemInfo itemInfo;
            bool allOk;

            if (Log.IsDebugEnabled) Log.Debug("videoInfoDetected(video)");

            // The parent's check state is captured so that a child is queued only when both the
            // parent and the child are checked.
            allOk = parentItem.Checked;

            downloadingItem.Kind = DliItem.ItemKind.Video;
            downloadingItem.Title = pi.Title;
            SetDurationFromSeconds(downloadingItem, (int)pi.Duration);
            downloadingItem.Image = LoadThumbnail(pi.CoverPath);

            if (!DownloadItemHelper.TryGetItemInfo(downloadingItem, out itemInfo))
                return;

            // A single item uses its position in the list, while a playlist child uses its Id
            // minus one, so a child with Id 3 gets index 2.
            itemInfo.EnumeratedIndex = (downloadingItem == parentItem) ? itemView.Items.IndexOf(downloadingItem) : (int)itemInfo.Id - 1;

            // The default preset index comes from the parent's info, which BuildSubItems sets from
            // the DefaultFormatIndex setting.
            int defaultFormat = (parentItem.UserData as DliItemInfo).DefaultFormatForPlaylist;

            // The full file list is registered only for a single item or when detailed info is
            // enabled, and the best format is then chosen against the default preset.
            if (downloadingItem == parentItem || GetProvider().GetBool(PN.GetDetailedInfo.ToString()))
            {
                foreach (DownloadVideoFile file in pi.Files)
                {
                    itemInfo.AddFileInfo(new VideoFileInfo(
                        file.FrameWidth,
                        file.FrameHeight,
                        file.Id,
                        file.Size,
                        GetFormatType(file)));
                }

                DownloadItemHelper.SelectBestFormat(presetCollection.Presets, defaultFormat, downloadingItem);
            }
            else
            {
                // Without detailed info no files are listed, and the shown format is built from
                // the default preset's width, height and extension, with id and size left at zero.
                Preset preset = presetCollection.Presets[defaultFormat];
                VideoFileInfo f = new VideoFileInfo((uint)preset.VideoWidth, (uint)preset.VideoHeight, 0, 0,
            YoutubeRelatedTypes.GetFormatByExt(preset.Extension));

                downloadingItem.SelectedFormat = f.ToString();
            }

            itemInfo.InfoDetectedSuccessfully = true;
            itemInfo.UploadDate = pi.UploadDate;

            // A child that is not queued is left Ready, so the user can start it later.
            downloadingItem.State = (allOk && downloadingItem.Checked) ? DliItem.ItemState.Queued : DliItem.ItemState.Ready;

            // Each playlist child refreshes the parent's shown duration from the checked videos'
            // total; for example, 3725 seconds is shown as 01:02:05.
            if (downloadingItem != parentItem)
            {
                TimeSpan playlistDuration = TimeSpan.FromSeconds((parentItem.UserData as DliItemInfo).SelectedVideosDuration);
                parentItem.Duration = playlistDuration.ToString();
                itemView.Refresh();
            }

            PrepareConversion(downloadingItem);

            if (Log.IsDebugEnabled) Log.Debug("videoInfoDetected(...)-END");
        }

        /// <summary>
        /// Builds default tag and conversion options for an item and stores them in its
        /// DliItemInfo.ConvItem.
        /// </summary>
        private void PrepareConversion(DliItem item)
        {
            ConversionInfo convItem;
            DliItemInfo itemInfo;

            if (Log.IsDebugEnabled) Log.Debug("createConversionOptionsFromItem(...)");

            // Nothing is attached unless the tag-editing property holds a true value.
            if (!FormattingFunctions.IsTrueValue(propman[App_TagsEditingEnabled_EN]))
                return;

            itemInfo = item.UserData as DliItemInfo;
            // Existing options are kept, so repeated calls for the same item, as from
            // BuildSubItems and then UpdateItemFromPlaylistItem, do not overwrite user edits.
            if (itemInfo.ConvItem != null)
                return;

            convItem = new ConversionInfo();
            convItem.Title = item.Title;
            // The year tag is either the current year or empty, and the track number is always 1.
            convItem.Year = GetProvider().GetBool(PN.WriteCurrentYearToTags.ToString()) ? System.DateTime.Now.Year.ToString() : "";
            convItem.Track = 1;
            // When artwork is disabled, both the file name and the attach flag are cleared;
            // otherwise the ConversionInfo defaults stay.
            if (!GetProvider().GetBool(PN.AddArtwork.ToString()))
            {
                convItem.ArtworkFileName = null;
                convItem.AttachPicture = false;
            }
            convItem.Comment = GetProvider().GetString(PN.DefaultComment.ToString());

            TagsFormStateData f = new TagsFormStateData();

            // The options are wrapped with empty strings for the first two arguments and a fresh
            // tags-form state.
            ConversionItem convertItem = new ConversionItem("", "", convItem, null, f);
            itemInfo.ConvItem = convertItem;

            if (Log.IsDebugEnabled) Log.Debug("createConversionOptionsFromItem --> new");
        }

        /// <summary>
        /// Fills the UserData field of the playlist item.
        /// </summary>
        /// <param name="downloadingItem">The playlist item object to be worked with.</param>
        /// <param name="videoPlaylist">The structure containing vital info about video playlist.</param>
        private void BuildSubItems(DliItem downloadingItem, DownloadVideoPlaylist videoPlaylist)
        {
            DliItemInfo itemInfo;
            int defaultFormat;

            if (Log.IsDebugEnabled) Log.Debug("videoInfoDetected(playlist)");

            // The playlist item itself also gets conversion options before its children are added.
            PrepareConversion(downloadingItem);

            if (!DownloadItemHelper.TryGetItemInfo(downloadingItem, out itemInfo))
                return;

            // The default format index is stored on the playlist so that each child can look it up
            // through its parent later.
            defaultFormat = GetProvider().GetInt(PN.DefaultFormatIndex.ToString());
            itemInfo.DefaultFormatForPlaylist = defaultFormat;

            itemInfo.FullDownloadMode = GetProvider().GetBool(PN.GetDetailedInfo.ToString());

//Add the information about the playlist videos.
            DliItem subitem;
            DliItemInfo subitemInfo;
            foreach (DownloadVideoPlaylistItem videoPlaylistItem in videoPlaylist.Items)
            {
                // Each child starts in the Opening state, checked, with the playlist entry's id
                // and the parent's output folder, and is marked as belonging to the playlist.
                subitem = new DliItem(videoPlaylistItem.Url);
                subitem.Title = videoPlaylistItem.Title;
                subitem.Duration = TimeSpan.FromSeconds(videoPlaylistItem.Duration).ToString();
                subitem.State = DliItem.ItemState.Opening;
                subitem.Kind = DliItem.ItemKind.Video;
                subitemInfo = new DliItemInfo(videoPlaylistItem.Id, null) { OutputFolder = itemInfo.OutputFolder };
                subitem.UserData = subitemInfo;
                subitem.Checked = true;
                subitemInfo.BelongsToPlaylist = true;
                itemInfo.AddSubItem(subitem);
                PrepareConversion(subitem);
            }

            // VideoCount is zero when no SubItems list exists, and because every child starts
            // checked, CheckedVideoCount equals VideoCount.
            downloadingItem.VideoCount = (itemInfo.SubItems == null) ? 0 : itemInfo.SubItems.Count;
            downloadingItem.CheckedVideoCount = downloadingItem.VideoCount;

            downloadingItem.Duration = TimeSpan.FromSeconds(itemInfo.SelectedVideosDuration).ToString();
            // The selection state is refreshed after the counts change.
            RefreshSelectionState();

            if (Log.IsDebugEnabled) Log.Debug("videoInfoDetected(...)-END");
        }

        /// <summary>
        /// Computes the destination folder for playlist video and creates all needed directories.
        /// </summary>
        /// <param name="playlistName">The name of the playlist from which the destination folder is taken.</param>
        private string CreatePlaylistFolder(string playlistName)
        {
            if (Log.IsDebugEnabled) Log.Debug("CreatePlaylistFolder(...)");
            
            // The folder is the configured output folder plus the playlist name made safe by
            // FileUtils.MakeSafeName.
            string safeName = FileUtils.MakeSafeName(playlistName);
            string destinationPath = Path.Combine(GetProvider().GetString(PN.OutputFolder.ToString()), safeName);

            // Any failure while creating the folder is logged, and the base output folder is
            // returned so the download still has a target.
            try
            {
                if (!Directory.Exists(destinationPath))
                    Directory.CreateDirectory(destinationPath);

                return destinationPath;
            }

            catch
            {
                if (Log.IsErrorEnabled) Log.Error(String.Format("Can't create directory '{0}'", destinationPath));
                return GetProvider().GetString(PN.OutputFolder.ToString());
            }
        }

        /// <summary>
        /// Collects the output file paths of completed items, skipping files that no longer exist
        /// on disk.
        /// </summary>
        private IList<string> findAllPathsForCompletedItems()
        {
            if (Log.IsDebugEnabled) Log.Debug("findAllPathsForCompletedItems(...)");
            List<string> results = new List<string>();

            DliItemInfo itemInfo, subInfo;

            // Only entries in completedItems whose state is Completed are considered; a multi item
            // adds each completed child's file instead of its own.
            foreach (DliItem downloadingItem in completedItems)
            {
                if (downloadingItem.State != DliItem.ItemState.Completed)
                    continue;

                if (!DownloadItemHelper.TryGetItemInfo(downloadingItem, out itemInfo))
                    continue;

                if (downloadingItem.IsMultiItem)
                {
                    foreach(DliItem subitem in itemInfo.SubItems)
                    {
                        if (!DownloadItemHelper.TryGetItemInfo(subitem, out subInfo))
                            continue;

                        if (subitem.State != DliItem.ItemState.Completed)
                            continue;

                        if (System.IO.File.Exists(subInfo.OutputFullFileName))
                            results.Add(subInfo.OutputFullFileName);
                    }
                }
                else
                {
                    if (System.IO.File.Exists(itemInfo.OutputFullFileName))
                        results.Add(itemInfo.OutputFullFileName);
                }
            }

            return results;
        }

        /// <summary>
        /// Finds the list item for an engine task and the item for one of its entries, and returns
        /// true only when both are found.
        /// </summary>
        private bool TryFindItemsById(ulong taskId, ulong subItemId, out DliItem item, out DliItem subItem)
        {
            DliItemInfo itemInfo;

            item = null;
            subItem = null;

            if (!FindItemById(taskId, out item))
                return false;

            // For a single media source, the item is its own subitem, so subItemId is not used.
            if (downloadEngine.Tasks.GetTaskById(taskId).FullVideoPlaylist.ItIsSingleMediaSource)
            {
                subItem = item;
            }
            else if (DownloadItemHelper.TryGetItemInfo(item, out itemInfo))
            {
                // When no child matches subItemId, subItem stays null and the method returns
                // false.
                DownloadItemHelper.TryFindItem(subItemId, itemInfo.SubItems, out subItem);
            }

            if (item == null)
                return false;

            return subItem != null;
        }
    }
}
