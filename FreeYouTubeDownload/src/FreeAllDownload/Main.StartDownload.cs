/*
 * Starts and stops downloads for the items shown in itemView, either for one item or for every
 * item that passes CanDownloadItem. Before starting, when skip-downloading is set, items whose
 * output file already exists are marked completed without downloading. Output-file numbering
 * shares the enumerationIndex counter under syncLock2: EnumerateItemIndexes reseeds it for pending
 * items, and AssignEnumeratedIndex continues it for each newly queued item. Stopping either halts
 * the whole engine or stops one item, then refreshes the menus and takes isDownloadRunning from
 * the stop button.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Controls;
using AlnoZa.Utils;
using AlnoZa.MediaDownloaderEngine;

namespace FreeAllDownload
{
  public partial class Main
  {
    private void StartItemOrAllDownloads(DliItem dliItem)
    {
      Log.Info(LocalizedText.StringTable.GetString(5150));
      LogItemInfo(LocalizedText.StringTable.GetString(5196), dliItem);
      LogPreset();
      // Runs before the per-item checks and queuing, so items already found on disk are completed
      // first.
      ResolveOutputPath(dliItem);

      if (dliItem != null)
      {
        if (!CanDownloadItem(dliItem, true))
          return;

        StartItemDownload(dliItem);
      }
      else
      {
        bool bQueued = false;
        foreach (DliItem i in itemView.Items)
        {
          if (!CanDownloadItem(i, false))
            continue;

          EnqueueItem(i);
          // Each item's engine task is started while the loop runs, but the engine's content
          // download begins only once, after the loop.
          if (TryGetTask(i, out ITask task))
            task.StartDownload();
          bQueued = true;
          queuedItems.Add(i);
          AssignEnumeratedIndex(i);
        }

        if (bQueued)
        {
          // The disk check runs only if something was queued; on failure every download is stopped
          // and the method returns before isDownloadRunning is set.
          if (!HasEnoughDiskSpace(null))
          {
            ShowMessage(LocalizedText.StringTable.GetString(5216));
            StopDownloads(null);
            return;
          }

          downloadEngine.StartDownloadContent();
        }
      }

      // Numbering is reseeded only when starting from idle; while downloads run, newly queued
      // items keep the numbers AssignEnumeratedIndex gave them.
      if (!isDownloadRunning)
        EnumerateItemIndexes();

      isDownloadRunning = true;
      UpdateMenuItems();
      ApplyDownloadState();

      if (Log.IsDebugEnabled)
        Log.Debug(LocalizedText.StringTable.GetString(5256));
    }

    private void ResolveOutputPath(DliItem dliItem)
    {
      if (GetProvider().GetBool(Main.PN.SkipDownloading.ToString()))
      {
        string strOutputFileName = GetProvider().GetString(Defs.PN.OutputFolder.ToString());
        if (dliItem != null)
        {
          string fileName = Path.Combine(strOutputFileName, GetItemFileName(dliItem));
          if (File.Exists(fileName))
            FinishItem(dliItem, fileName);
        }
        else
        {
          foreach (DliItem i in itemView.Items)
          {
            if (i.State == DliItem.ItemState.Completed || i.State == DliItem.ItemState.Failed || i.State == DliItem.ItemState.Cancelled)
              continue;

            string fileName = Path.Combine(strOutputFileName, GetItemFileName(i));
            if (File.Exists(fileName))
              FinishItem(i, fileName);
          }
        }
      }
    }

    private void FinishItem(DliItem dliItem, string fileName)
    {
      // Removes the engine task keyed by the item's Id before marking it Completed, and relies on
      // UserData being a DliItemInfo.
      downloadEngine.Tasks.Remove((dliItem.UserData as DliItemInfo).Id);
      dliItem.State = DliItem.ItemState.Completed;
      (dliItem.UserData as DliItemInfo).OutputFullFileName = fileName;
      SetStatusToTime(dliItem, GetFileCreationTime(fileName));
      ApplyChangedItemState(dliItem);
    }

    private void EnumerateItemIndexes()
    {
      if (GetProvider().GetBool(Main.PN.EnumerateOutputFileNames.ToString()))
      {
        enumerationIndex = 1;
        int index = 1;
        lock (syncLock2)
        {
          // Walks from the last item to the first, so the bottom item gets the lowest number. With
          // pending A, then single B, then multi C with 3 checked videos: C gets 1, B gets 4, A
          // gets 5, and enumerationIndex ends at 6.
          for (int m = itemView.Items.Count - 1; m >= 0; m--)
          {
            // Only Completed and Failed items are skipped here; Cancelled items are renumbered.
            if (itemView.Items[m].State == DliItem.ItemState.Completed || itemView.Items[m].State == DliItem.ItemState.Failed)
              continue;

            DliItem o = itemView.Items[m];
            if (o.IsMultiItem)
            {
              // With SeparateEnumeration, each multi item restarts at 1 and does not advance the
              // shared index.
              if (GetProvider().GetBool(Main.PN.SeparateEnumeration.ToString()))
              {
                (o.UserData as DliItemInfo).EnumeratedIndex = 1;
              }
              else
              {
                (o.UserData as DliItemInfo).EnumeratedIndex = index;
                index += o.CheckedVideoCount;
              }
            }
            else
            {
              (o.UserData as DliItemInfo).EnumeratedIndex = index++;
            }
          }

          enumerationIndex = index;
        }
      }
    }

    /// <summary>
    /// Sums the videos in items above currentIndex, counting every video of a multi item
    /// (VideoCount, not the checked count) and one per single item; currentIndex must not exceed
    /// Items.Count.
    /// </summary>
    private int CountVideosBefore(int currentIndex)
    {
      int num = 0;
      for (int i = 0; i < currentIndex; i++)
      {
        DliItem item = itemView.Items[i];
        if (item.IsMultiItem)
        {
          num += item.VideoCount;
        }
        else
        {
          num++;
        }
      }
      return num;
    }

    private void AssignEnumeratedIndex(DliItem item)
    {
      lock (syncLock2)
      {
        if (item.IsMultiItem)
        {
          if (GetProvider().GetBool(Main.PN.SeparateEnumeration.ToString()))
          {
            (item.UserData as DliItemInfo).EnumeratedIndex = 1;
          }
          else
          {
            (item.UserData as DliItemInfo).EnumeratedIndex = enumerationIndex;
            // A multi item reserves one number per checked video, so the next item starts after
            // its range.
            enumerationIndex += item.CheckedVideoCount;
          }
        }
        else
        {
          (item.UserData as DliItemInfo).EnumeratedIndex = enumerationIndex++;
        }
      }
    }

    private void StopDownloads(DliItem dliNext)
    {
      if (Log.IsDebugEnabled)
        Log.Debug(LocalizedText.StringTable.GetString(5294));

      LogItemInfo(LocalizedText.StringTable.GetString(5324), dliNext);

      if (dliNext == null)
      {
        downloadEngine.StopDownloadContent();
        // After the engine stops, each item still active is updated with a value of 0.
        foreach (DliItem i in itemView.Items)
        {
          if (App.Presets.DownloadItemHelper.IsItemActive(i))
            UpdateItemState(i, 0UL);
        }
      }
      else
      {
        StopItem(dliNext, true);
      }

      UpdateMenuItems();
      ApplyDownloadState();
      // Read after ApplyDownloadState, so stopping one item leaves the flag true while the stop
      // button is still shown.
      isDownloadRunning = stopButton.Visible;

      if (Log.IsDebugEnabled)
        Log.Debug(LocalizedText.StringTable.GetString(5336));
    }

    private void CollectActiveItems()
    {
      if (Log.IsDebugEnabled)
        Log.Debug(LocalizedText.StringTable.GetString(5366));

      // Cancelling runs in a second pass over this list, so itemView.Items is not being enumerated
      // while items are cancelled.
      IList<DliItem> activeDownloads = new List<DliItem>();
      foreach (DliItem i in itemView.Items)
      {
        if (i.State == DliItem.ItemState.Converting
          || i.State == DliItem.ItemState.Paused
          || i.State == DliItem.ItemState.Downloading
          || i.State == DliItem.ItemState.Processing)
        {
          activeDownloads.Add(i);
        }
      }

      foreach (DliItem i in activeDownloads)
      {
        CancelItem(i, true);
      }

      // The engine-wide stop comes only after each active item has been cancelled.
      downloadEngine.StopAll();

      if (Log.IsDebugEnabled)
        Log.Debug(LocalizedText.StringTable.GetString(5400));
    }
  }
}
