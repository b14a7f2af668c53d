/*
 * Bridges the queued list items and the download engine inside the main form, and pushes stored
 * settings into the engine. It looks up the engine task behind an item, sets status and duration
 * text, and computes overall progress as a duration-weighted average over queuedItems.
 * GetTotalDuration and GetOverallProgress parse durations the same way, so each item's weight is
 * its seconds divided by the queue total. ApplyDownloadSettings runs three steps in order. The
 * first writes output folders, the download algorithm and proxy settings. The second sets default
 * task flags, and the third sets conversion presets.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App.Presets;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Controls;
using AlnoZa.DialogForms;
using AlnoZa.GarreVik;
using AlnoZa.GarreVik.Properties;
using AlnoZa.GarreVik;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.Utils;

namespace FreeAllDownload
{
    public partial class Main : DvsMain
    {
        /// <summary>
        /// Returns true only when the item yields info and the engine holds a task with that info's
        /// Id. The task is null whenever false is returned.
        /// </summary>
        private bool TryGetTaskForItem(DliItem item, out ITask task, out DliItemInfo info)
        {
            if (Log.IsDebugEnabled)
                Log.Debug(AutoLocalizationHelper.Client_GarreVikWin_Main__Cannot_find__0__task);
            task = null;
            info = null;
            if (!DownloadItemHelper.TryGetItemInfo(item, out info))
                return false;
            task = this.downloadEngine.Tasks.GetTaskById(info.Id);
            return task != null;
        }

        /// <summary>
        /// When the file reports an unknown format, the format is looked up from its extension,
        /// prefixed with a resource string.
        /// </summary>
        private WebMediaFormatType GetFormatType(DownloadVideoFile dvf)
        {
            if (dvf.FormatType != WebMediaFormatType.MEDIA_FORMAT_TYPE_UNKNOWN)
                return dvf.FormatType;
            else
                return YoutubeRelatedTypes.GetFormatByExt(string.Concat(Resources.MP4_FORMAT, dvf.Extension));
        }

        /// <summary>
        /// Multi-items add the total duration of their selected videos. Single items parse Duration
        /// as a TimeSpan, so "00:01:30" adds 90 seconds. Null or malformed durations are skipped.
        /// </summary>
        private double GetTotalDuration()
        {
            double total = 0.0;
            foreach (DliItem current in this.queuedItems)
            {
                if (current.IsMultiItem)
                {
                    total += (current.UserData as DliItemInfo).SelectedVideosDuration;
                }
                else
                {
                    try
                    {
                        TimeSpan timeSpan = TimeSpan.Parse(current.Duration);
                        total += timeSpan.TotalSeconds;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Returns -1 for a null or empty queue; otherwise a 0–100 percentage. Example: items of 60
        /// s and 180 s give shares of 0.25 and 0.75. If the first is disabled (counted as 100) and
        /// the second is at 40, the result is 25 + 30 = 55.
        /// </summary>
        private float GetOverallProgress()
        {
            float progress = 0.0f;
            double share = 0.0;
            try
            {
                if (this.queuedItems == null || this.queuedItems.Count == 0)
                    return -1f;
                float total = (float) this.GetTotalDuration();
                foreach (DliItem current in this.queuedItems)
                {
                    if (current.IsMultiItem)
                    {
                        share = (current.UserData as DliItemInfo).SelectedVideosDuration;
                    }
                    else
                    {
                        // Items whose duration fails to parse are skipped here, just as
                        // GetTotalDuration leaves them out of the total.
                        try
                        {
                            TimeSpan timeSpan = TimeSpan.Parse(current.Duration);
                            share = timeSpan.TotalSeconds;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                    share /= total;
                    float itemProgress = 0.0f;
                    // Disabled items count as finished. Multi-items and unsupported programs use
                    // Progress directly. Otherwise download progress fills 0–50 and the Converting
                    // state adds 50. For example, converting at 40 gives 50 × (1 + 0.4) = 70.
                    if (!current.Enabled)
                        itemProgress = 100f;
                    else if (current.IsMultiItem || !this.IsSupportedProgram())
                        itemProgress = current.Progress;
                    else
                        itemProgress = 50f * ((current.State == DliItem.ItemState.Converting ? 1 : 0) + current.Progress / 100f);
                    progress += (float) (itemProgress * share);
                }
            }
            catch (Exception ex)
            {
                // On any exception the error is logged and the sum built so far is returned.
                Log.Error(string.Concat(AutoLocalizationHelper.Client_GarreVikWin_Main_ErrorCalcPercentProgress, ex.Message));
            }
            return progress;
        }

        /// <summary>
        /// Six URL types are accepted: YouTube plus the five listed cases.
        /// </summary>
        private bool IsSupportedUrlType(URLType type)
        {
            if (type == URLType.Youtube)
                return true;
            switch (type)
            {
                case URLType.Vimeo:
                case URLType.Dailymotion:
                case URLType.Facebook:
                case URLType.Instagram:
                case URLType.SoundCloud:
                    return true;
                default:
                    return false;
            }
        }

        private void SetStatusToTime(DliItem item, DateTime datetime)
        {
            // Status shows the given time in the resource-defined format.
            item.Status = datetime.ToString(Resources.GarreVik_ItemDisabled_Time_Format);
        }

        private void SetStatusToNow(DliItem item)
        {
            // Same as SetStatusToTime, but using the current local time.
            item.Status = DateTime.Now.ToString(Resources.GarreVik_ItemDisabled_Time_Format);
        }

        private void SetDurationFromSeconds(DliItem item, int duration)
        {
            // Stores seconds as TimeSpan text, e.g. 90 becomes "00:01:30" and 90000 becomes
            // "1.01:00:00". TimeSpan.Parse in the progress code reads both forms back.
            TimeSpan timeSpan = new TimeSpan(0, 0, duration);
            item.Duration = timeSpan.ToString();
        }

        private Image LoadThumbnail(string path)
        {
            // Load errors are swallowed, so whatever image the box holds after a failed load is
            // returned.
            using (PictureBox pictureBox = new PictureBox())
            {
                try
                {
                    pictureBox.Load(path);
                }
                catch (Exception)
                {
                }
                return pictureBox.Image;
            }
        }

        private void ApplyDefaultPreset(DliItem item)
        {
            if (Log.IsDebugEnabled)
                Log.Debug(AutoLocalizationHelper.Client_GarreVikWin_Main_PartialDownload_Item_starts_removing_downloaded_files);
            // Reads the stored default format index and lets the helper choose the best matching
            // format from the preset list.
            int index = this.GetProvider().GetInt(Defs.PN.DefaultFormatIndex.ToString());
            DownloadItemHelper.SelectBestFormat(this.presetCollection.Presets, index, item);
        }

        private void OpenOutputFolder()
        {
            if (Log.IsDebugEnabled)
                Log.Debug(AutoLocalizationHelper.Client_GarreVikWin_Main_Main_Open_folder_is_LinkItemClick);
            // With exactly one selected item, the per-item folder handler is used instead of the
            // shared output folder.
            if (this.itemView.SelectedItems.Count == 1)
            {
                this.OnOpenFolderClick(null, null);
                return;
            }
            try
            {
                // The folder is created first so the shell has something to open. Starting a
                // process on a folder path opens it in the shell, and any failure is ignored.
                Directory.CreateDirectory(this.GetProvider().GetString(Defs.PN.OutputFolder.ToString()));
                if (FileUtils.DirectoryExists(this.GetProvider().GetString(Defs.PN.OutputFolder.ToString())))
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(this.GetProvider().GetString(Defs.PN.OutputFolder.ToString()));
                    Process.Start(processStartInfo);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Progress is paused only when every enabled item is paused. Disabled items are ignored,
        /// and an empty queue also pauses.
        /// </summary>
        private void PauseProgressWhenIdle()
        {
            foreach (DliItem current in this.queuedItems)
            {
                if (current.Enabled && current.State != DliItem.ItemState.Paused)
                    return;
            }
            this.PauseProgress();
        }

        private void ApplyDownloadSettings()
        {
            this.ApplyOutputSettings();
            this.ApplyTaskFlags();
            this.ApplyConversionPresets();
        }

        private void EnsureOutputFolder()
        {
            if (Log.IsDebugEnabled)
                Log.Debug("");
            // If the configured folder is missing and cannot be created, My Videos is tried
            // instead.
            string path = this.GetProvider().GetString(Defs.PN.OutputFolder.ToString());
            if (FileUtils.DirectoryExists(path))
                return;
            try
            {
                Directory.CreateDirectory(path);
            }
            catch
            {
                path = FileUtils.GetMyVideoFolderPath();
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }
            }
            // The chosen path is written back even when the fallback could not be created, so
            // later reads in ApplyOutputSettings get this path.
            this.GetProvider().Set(Defs.PN.OutputFolder.ToString(), path);
        }

        private void ApplyOutputSettings()
        {
            if (Log.IsDebugEnabled)
                Log.Debug(AutoLocalizationHelper.Client_GarreVikWin_Main_Main_Set_properties_of_engine_at_Start);
            // The folder is ensured before the engine directories are read from the provider, so
            // they see any fallback path.
            this.EnsureOutputFolder();
            this.downloadEngine.OutputDirectoryForDownloadedFiles = this.GetProvider().GetString(Defs.PN.OutputFolder.ToString());
            this.downloadEngine.OutputDirectoryForConvertedFiles = this.ResolveConvertedFolder(this.GetProvider().GetString(Defs.PN.OutputFolder.ToString()));
            // The GetDetailedInfo flag selects size-based division; otherwise files are divided
            // equally.
            this.downloadEngine.DownloadAlgorithm = this.GetProvider().GetBool(PN.GetDetailedInfo.ToString()) ? DownloadAlgorithmType.SetBySize : DownloadAlgorithmType.EqualFileDivision;
            this.ApplyProxySettings();
        }

        private string ResolveConvertedFolder(string folder)
        {
            if (!folder.EndsWith(""))
                folder = string.Concat(folder, Resources.AUDIO_FOLDER_NAME);
            // Only audio-only presets are redirected. Their converted files go to My Music when
            // the folder is exactly My Videos; every other folder is returned as is.
            if (this.SelectedPreset() == null || !this.SelectedPreset().IsAudioOnly())
                return folder;
            if (!string.Equals(FileUtils.GetMyVideoFolderPath(), folder))
                return folder;
            return FileUtils.GetMyMusicFolderPath();
        }

        private void ApplyTaskFlags()
        {
            // Downloaded source files are deleted unless the user chose to keep originals.
            this.downloadEngine.SetDefaultTaskProperty(PropertyType.DeleteDownloadedFiles, !this.GetProvider().GetBool(Defs.PN.SaveOriginalFiles.ToString()));
            this.downloadEngine.SetDefaultTaskProperty(PropertyType.SlotsForContentDownload, this.ConfiguredSlotCount());
            this.downloadEngine.SetDefaultTaskProperty(PropertyType.SingleDownloadThreadCount, this.ConfiguredThreadCount());
            this.downloadEngine.SetDefaultTaskProperty(PropertyType.OverrideExistingFiles, this.GetProvider().GetBool(PN.OverrideExistingFiles.ToString()));
        }

        private void ApplyConversionPresets()
        {
            if (Log.IsDebugEnabled)
                Log.Debug("");
            // Media conversion is disabled whenever the program is not supported, and conversion
            // never waits for confirmation.
            this.downloadEngine.SetDefaultTaskProperty(PropertyType.NoMediaConvert, !this.IsSupportedProgram());
            this.downloadEngine.SetDefaultTaskProperty(PropertyType.WaitForConfirmationToConvert, false);
            // Without a selected preset, the engine keeps whatever audio, video, extension and
            // CUDA defaults it already had.
            if (this.SelectedPreset() == null)
                return;
            this.downloadEngine.SetDefaultTaskProperty(PropertyType.ConversionAudioPreset, new AudioPreset(this.SelectedPreset().AudioFormat, this.SelectedPreset().AudioBitrate, this.SelectedPreset().AudioSampleRate, this.SelectedPreset().AudioChannels));
            this.downloadEngine.SetDefaultTaskProperty(PropertyType.ConversionVideoPreset, new VideoPreset(this.SelectedPreset().VideoFormat, this.SelectedPreset().VideoFrameRate, this.SelectedPreset().VideoBitrate, this.SelectedPreset().VideoWidth, this.SelectedPreset().VideoHeight, true));
            this.downloadEngine.SetDefaultTaskProperty(PropertyType.ExtensionForConvertedFile, this.SelectedPreset().Extension);
            // CUDA is passed as 1 or 0. It is on only when the product is activated and the
            // UseCuda setting is true.
            int useCuda = this.m_bIsActivated && this.GetProvider().Get<bool>(Defs.PN.UseCuda.ToString()) ? 1 : 0;
            this.downloadEngine.SetDefaultTaskProperty(PropertyType.UseCuda, useCuda);
        }
    }
}
