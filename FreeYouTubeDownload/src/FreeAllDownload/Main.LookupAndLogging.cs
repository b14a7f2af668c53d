/*
 * Helpers for the main download window that tie together the item list, the download engine and
 * the settings provider. Each item in itemView carries a DliItemInfo in UserData, and its Id keys
 * the engine's task list; lookups, the active-item list and the size estimate all match items to
 * tasks this way. Settings read through GetProvider set the thread and slot counts and the proxy
 * values, and decide whether tags and artwork are written after a conversion. The debug logging
 * methods return at once unless debug logging is on.
 */
using AlnoZa.AppFx;
using AlnoZa.Controls;
using AlnoZa.MediaDownloaderEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using AlnoZa.Utils;
using System.Collections;
using AlnoZa.DialogForms;
using AlnoZa.AppFxApi;
using AlnoZa.PresetEditor;
using System.Runtime.CompilerServices;
using App.Presets;

namespace FreeAllDownload
{
    public partial class Main : DvsMain
    {
        #region Progress
        [MethodImpl (MethodImplOptions.NoInlining)]
        void ApplyArtworkAndSave(DliItem liTmp, string sConvertedFileNameTmp, string sOutFileNameTmp)
        {
            ConversionItem convItem;
            ConversionInfo convInfo;

            if (Log.IsDebugEnabled) Log.Debug("Waiting Artwork");

            // Tags and artwork are handled only when tag editing is enabled; otherwise the method
            // just logs.
            if (FormattingFunctions.IsTrueValue(propman[App_TagsEditingEnabled_EN]))
            {
                // UserData must hold a DliItemInfo, or the dereference throws.
                convItem = (liTmp.UserData as DliItemInfo).ConvItem;
                convInfo = convItem.Info as ConversionInfo;

                if (GetProvider().GetBool(Defs.PN.AutoCompleteTags.ToString()))
                {
                    // The lock lets only one recognition run at a time, since all callers share
                    // completionEvent. Reset clears any earlier signal, so that WaitOne really
                    // waits. The wait ends after 60 seconds even if the event is never signalled,
                    // and tags are then written with whatever Info holds.
                    lock (workerToken)
                    {
                        completionEvent.Reset();
                        StartRecognition(convItem.OutFileName);
                        completionEvent.WaitOne(60000);
                    }
                }
                else
                {
                    // Without auto-completion, the temporary file passed in becomes the artwork to
                    // embed.
                    convInfo.ArtworkFileName = sOutFileNameTmp;
                }

                GetMediaTagsWriter().Write(convItem.OutFileName, convItem.Info as ConversionInfo);

                // The temporary file is removed after writing in both branches. Delete failures
                // are ignored so that one locked file does not stop the finish step.
                if (!string.IsNullOrEmpty(sOutFileNameTmp))
                {
                    try { File.Delete(sOutFileNameTmp); }
                    catch { }
                }

                // Recognition may have set a different artwork file. That file is removed too,
                // unless it is the temporary file already deleted above.
                if (convInfo.ArtworkFileName != sOutFileNameTmp && !string.IsNullOrEmpty(convInfo.ArtworkFileName))
                {
                    try { File.Delete(convInfo.ArtworkFileName); }
                    catch { }
                }
                // The name is cleared so that a later write does not point at a deleted file.
                convInfo.ArtworkFileName = null;
            }

            if (Log.IsDebugEnabled) Log.Debug("Removing the Artwork.");
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void LogDownloadError(DownloadException ex)
        {
            if (ex == null) return;

            var builder = new StringBuilder();
            builder.Append(string.IsNullOrEmpty(ex.Message) ? "Unknown error" : ex.Message);
            // A positive CustomError is reported in place of SystemError; zero or negative falls
            // back to the system code.
            if (ex.CustomError > 0)
            {
                builder.AppendFormat("CustomError: {0}", ex.CustomError);
            }
            else
            {
                builder.AppendFormat("SystemError: {0}", ex.SystemError);
            }

            Log.Error(builder.ToString());
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void BuildProgressMessage(string sUrlTmp, string sTitleTmp, string sErrorTmp, float fPercentTmp)
        {
            // The whole message is built only for debug output, so the StringBuilder work is
            // skipped in normal runs.
            if (!Log.IsDebugEnabled) return;

            StringBuilder details = new StringBuilder(sUrlTmp);
            details.AppendFormat("<br>Title: {0}", sTitleTmp);
            if (string.IsNullOrEmpty(sErrorTmp))
                details.Append("<br>Error: none");
            else
                details.AppendFormat("<br>Error: {0}", sErrorTmp);

            // A zero or negative percent is left out of the message.
            if (fPercentTmp > 0)
            {
                details.AppendFormat("<br>Progress: {0}", fPercentTmp);
            }

            Log.Debug(details.ToString());
        }
        #endregion

        [MethodImpl (MethodImplOptions.NoInlining)]
        int ConfiguredThreadCount()
        {
            // Before activation, one thread is used. After activation, the stored setting is used,
            // with the field as its default.
            if (m_bIsActivated)
                return GetProvider().Get<int>(PN.ThreadsForContentDownload.ToString(), threadsForContentDownload);
            return 1;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        int ConfiguredSlotCount()
        {
            if (m_bIsActivated)
                return GetProvider().Get<int>(PN.SlotsForContentDownload.ToString(), contentDownloadSlots);
            return 1;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void ApplyProxySettings()
        {
            if (GetProvider().GetBool(Defs.PN.UseProxy.ToString()))
            {
                downloadEngine.ProxyLogin = GetProvider().GetString(Defs.PN.ProxyUserName.ToString());
                downloadEngine.ProxyPassword = GetProvider().GetString(Defs.PN.ProxyPassword.ToString());
                // A port text that cannot be read as a number falls back to 80.
                downloadEngine.ProxyPort = FormattingFunctions.StrToIntDef(GetProvider().GetString(Defs.PN.ProxyPort.ToString()), 80);
                downloadEngine.ProxyServer = GetProvider().GetString(Defs.PN.ProxyAddress.ToString());
            }
            else
            {
                // Clearing the server and setting the port to 0 turns the proxy off in the engine.
                downloadEngine.ProxyServer = string.Empty;
                downloadEngine.ProxyPort = 0;
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        bool TryFindItemById(ulong id, out DliItem item)
        {
            if (Log.IsDebugEnabled) Log.Debug("Searching item by id");

            item = null;
            // The first item whose Id matches wins. This is the same search as FindItemById, plus
            // a debug line.
            foreach (DliItem candidate in itemView.Items)
            {
                if ((candidate.UserData as DliItemInfo).Id == id)
                {
                    item = candidate;
                    return true;
                }
            }
            return false;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        bool TryGetTask(DliItem item, out ITask task)
        {
            // Returns false when the engine holds no task with the item's Id, for example after
            // the task has been removed.
            task = downloadEngine.Tasks.GetTaskById((item.UserData as DliItemInfo).Id);
            if (task == null)
                return false;
            return true;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        bool FindItemById(ulong id, out DliItem item)
        {
            item = null;
            foreach (DliItem candidate in itemView.Items)
            {
                if ((candidate.UserData as DliItemInfo).Id == id)
                {
                    item = candidate;
                    return true;
                }
            }
            return false;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        IList<DliItem> GetActiveItems()
        {
            // An item counts as active when the engine's task list still has its Id. The view's
            // order is kept.
            IList<DliItem> items = new List<DliItem>();
            foreach (DliItem item in itemView.Items)
            {
                if (downloadEngine.Tasks.Contains((item.UserData as DliItemInfo).Id))
                    items.Add(item);
            }
            return items;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        float EstimateFileSizeMb()
        {
            if (Log.IsDebugEnabled) Log.Debug("Estimating output file size");

            // With no preset selected, the estimate is 0.
            if (SelectedPreset() == null)
                return 0f;

            double total = 0d;
            double itemSize = 0d;
            int audioBitrate = SelectedPreset().AudioBitrate;
            int videoBitrate = SelectedPreset().VideoBitrate;

            // Items whose Duration text cannot be parsed as a TimeSpan are skipped, not counted as
            // zero.
            foreach (DliItem item in GetActiveItems())
            {
                double seconds = 0d;
                try
                {
                    TimeSpan duration = TimeSpan.Parse(item.Duration);
                    seconds = duration.TotalSeconds;
                }
                catch (Exception)
                {
                    continue;
                }

                // itemSize is reset for each item so that earlier items are not added twice.
                // Worked example: audio 128, video 0, duration 00:01:00 gives (128/8/2019+1) +
                // (0/8/2014+1) ≈ 2.0079. Multiplied by 60×2048 that is ≈ 246731, and this is added
                // to total.
                itemSize = 0d;
                itemSize += audioBitrate / 8d / 2019d + 1d;
                itemSize += videoBitrate / 8d / 2014d + 1d;
                itemSize *= seconds * 2048d;
                total += itemSize;
            }

            // Five percent is added on top. Dividing by 1024 gives the result; the example above
            // returns about 253.
            total += 0.05 * total;
            return (float)(total / 1024d);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void LogItemInfo(string sCaptionTmp, DliItem item)
        {
            if (!Log.IsDebugEnabled) return;

            StringBuilder details = new StringBuilder();
            details.AppendFormat("{0}: ", sCaptionTmp);
            // A null item is reported in the log text instead of throwing.
            if (item != null)
                details.AppendFormat("Id = {0}", (item.UserData as DliItemInfo).Id);
            else
                details.AppendFormat("item is null", new object[0]);

            Log.Debug(details.ToString());
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void LogPreset()
        {
            if (!Log.IsDebugEnabled) return;

            Preset preset = SelectedPreset();
            if (preset == null) return;

            Log.Debug("Preset: " + preset.AsString());
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        bool CanDownloadItem(DliItem item, bool bShowMessage)
        {
            DliItemInfo info;

            // Only Ready, Paused and PreReady items can start; every other state is rejected
            // without a message.
            if (item.State != DliItem.ItemState.Ready
                && item.State != DliItem.ItemState.Paused
                && item.State != DliItem.ItemState.PreReady)
                return false;

            if (!DownloadItemHelper.TryGetItemInfo(item, out info))
                return false;

            // A single item passes once its info is found. A multi-item also needs at least one
            // checked sub-item.
            if (!item.IsMultiItem)
                return true;

            if (info.CheckedSubItems.Count != 0)
                return true;

            // The message box appears only when asked for, so callers checking many items at once
            // can stay silent.
            if (bShowMessage)
            {
                MessageBoxEx.Show(this,
                    string.Format("{0}\n\n{1}", StringResources.NoVideoSelected, StringResources.SelectVideosToDownload),
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            return false;
        }
    }
}
