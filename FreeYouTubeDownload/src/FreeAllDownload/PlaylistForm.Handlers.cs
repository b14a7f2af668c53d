using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using App.Presets;
using AlnoZa.Controls;
using AlnoZa.PresetEditor;
using AlnoZa.Resources;
using AlnoZa.Utils;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
#pragma warning disable 1591

namespace FreeAllDownload
{
  public partial class PlaylistForm : LocalizableForm
  {
    private void DownloadSelected(object e, EventArgs m)
    {
      Preset sel = PlaylistFormatsArr[formatBox.SelectedIndex];
      if (SelectedInfo.ItemsReadyToDownload)
        SelectedInfo.DefaultFormatForPlaylist = presetList.IndexOf(sel);
      else
        SelectedInfo.DefaultFormatForPlaylist = formatBox.SelectedIndex;

      if (isUpdating && null != DownloadRulesChanged)
        DownloadRulesChanged(currentItem, 0);

      foreach (DliItem dli in itemView.Items)
      {
        if (dli.State != DliItem.ItemState.Enqueued && dli.State != DliItem.ItemState.Ready)
          continue;

        if (isUpdating) 
        {
          Preset p = presetList[formatBox.SelectedIndex];

          YoutubeRelatedTypes.VideoFileInfo vfi = new YoutubeRelatedTypes.VideoFileInfo((uint)p.VideoWidth, (uint)p.VideoHeight, 0, 0, YoutubeRelatedTypes.GetFormatByExt(p.Extension));
          dli.SelectedFormat = vfi.ToString();
        }
        else
        {
          DownloadItemHelper.SelectBestFormat(PlaylistFormatsArr, formatBox.SelectedIndex, dli);
          if (null != ChangeFilesToDownloadSettings)
            ChangeFilesToDownloadSettings(currentItem, (dli.UserData as DliItemInfo).Id);
        }
      }

      UpdateVideosInfo();
    }


    private void OnFormLoad(object e, EventArgs m)
    {
    }

    private void OnSelectAllClick(object e, EventArgs m)
    {
      SetItemsChecked(true, false);
    }

    private void OnDeselectAllClick(object e, EventArgs m)
    {
      SetItemsChecked(false, false);
    }

    private void OnSearchTextChanged(object e, EventArgs m)
    {
      UpdateSearchResults();
      UpdateSearchHint(searchTextBox);
    }

    private void OnSearchKeyPress(object e, KeyPressEventArgs m)
    {
      if ((int)m.KeyChar == (int)Keys.Back)
        UpdateSearchHint(searchTextBox);
    }
    private void OnSortByDate(object e, EventArgs m)
    {
      SortItems(0);
    }

    private void OnSortByName(object e, EventArgs m)
    {
      SortItems(1);
    }

    private void OnSortBySize(object e, EventArgs m)
    {
      SortItems(2);
    }

    private void OnSortByStatus(object e, EventArgs m)
    {
      SortItems(3);
    }
    private void OnSortByType(object e, EventArgs m)
    {
      SortItems(4);
    }

    private void OnSelectAllChecked(object e, EventArgs m)
    {
      SetItemsChecked(true, true);
    }

    private void OnDeselectAllChecked(object e, EventArgs m)
    {
      SetItemsChecked(false, true);
    }

    private void OnContextMenuOpening(object e, CancelEventArgs m)
    {
      itemView.SelectItemAtPoint(WinApi.GetCursorPos());
      int selectedCount = itemView.SelectedItems.Count;

      pauseMenuItem.Enabled = false;
      clearMenuItem.Enabled = false;
      saveMenuItem.Enabled = selectedCount > 0;
      openFolderMenuItem.Enabled = selectedCount > 0;
      retryMenuItem.Enabled = selectedCount > 0;
      cancelMenuItem.Enabled = selectedCount > 0;
      openFileMenuItem.Enabled = IsSingleCompletedSelected();
      selectAllMenuItem.Enabled = copyUrlMenuItem.Enabled = autoSelectMenuItem.Enabled = addButton.Enabled;

      deleteMenuItem.Enabled = true;
      if (currentItem.IsMultiItem && null != propsProvider && propsProvider.GetBool(Main.PN.EnumerateOutputFileNames.ToString()))
        deleteMenuItem.Enabled = false;

      openMenuItem.Enabled = previewMenuItem.Enabled = CanStopSelected() && deleteMenuItem.Enabled;
    }

    private void SetDownloadButtonsEnabled(bool enabled)
    {
      addButton.Enabled = downloadButton.Enabled = enabled;
    }

    private bool CanStopSelected()
    {
      foreach (DliItem item in itemView.SelectedItems)
      {
        if (item.State == DliItem.ItemState.Completed ||
            item.State == DliItem.ItemState.Failed ||
            item.State == DliItem.ItemState.Cancelled)
          return false;
      }
      return true;
    }

    private bool IsSingleCompletedSelected()
    {
      if (itemView.SelectedItems.Count != 1)
        return false;
      return itemView.SelectedItems[0].State == DliItem.ItemState.Completed;
    }

    private void OnCopyUrlsClick(object e, EventArgs m)
    {
      if (itemView.SelectedItems.Count == 0)
        return;

      try
      {
        string s = "";
        foreach (DliItem item in itemView.SelectedItems)
        {
          if (!string.IsNullOrEmpty(s))
            s += "\r\n";
          s += item.Url;
        }
        Clipboard.SetDataObject(s);
      }
      catch (Exception)
      {
      }
    }

    private void OnCopyTitlesClick(object e, EventArgs m)
    {
      if (itemView.SelectedItems.Count == 0)
        return;

      try
      {
        string s = "";
        foreach (DliItem item in itemView.SelectedItems)
        {
          if (!string.IsNullOrEmpty(s))
            s += "\r\n";
          s += item.Title;
        }
        Clipboard.SetDataObject(s);
      }
      catch (Exception)
      {
      }
    }

    private void OnOpenUrlsClick(object e, EventArgs m)
    {
      if (itemView.SelectedItems.Count != 0)
      {
        foreach (DliItem item in itemView.SelectedItems)
        {
          string url = item.Url;
          if (string.IsNullOrEmpty(url))
            continue;

          ProcessStartInfo i = new ProcessStartInfo(url);
          i.WindowStyle = ProcessWindowStyle.Maximized;
          Process.Start(i);
        }
      }
    }

    private void OnOpenSelectedUrl(object e, EventArgs m)
    {
      foreach (DliItem item in itemView.SelectedItems)
      {
        if (null != RedownloadActionClick)
          RedownloadActionClick(item.Url);
      }
    }

    private void OnRemoveSelectedClick(object e, EventArgs m)
    {
      if (itemView.SelectedItems.Count > 0)
      {
        foreach (DliItem item in itemView.SelectedItems)
        {
          itemView.Items.Remove(item, false);
        }
      }
      else
      {
        int focusedIndex = itemView.FocusedIndex;
        if (focusedIndex != -1)
          itemView.Items.Remove(itemView.Items[focusedIndex], false);
      }

      if (SelectedInfo.ItemsReadyToDownload)
        UpdateReadyItems();
      UpdateVideosInfo();

      SetDownloadButtonsEnabled(itemView.Items.Count > 0);
    }

    private void OnClearListClick(object e, EventArgs m)
    {
      if (itemView.Items.Count > 0) 
      {
        itemView.Items.Clear();
        formatBox.Items.Clear();
        SetDownloadButtonsEnabled(false);
        UpdateVideosInfo();
      }
    }

    private void OnPreviewClick(object e, EventArgs m)
    {
      if (itemView.SelectedItems.Count != 0)
        OpenItemFolder(itemView.SelectedItems[0]);
    }
  }
}
