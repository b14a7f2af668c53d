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
    private void OnFormatChanged(object e, EventArgs m)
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


    private void OnBottomPanelClick(object e, EventArgs m)
    {
    }

    private void OnCheckAllButtonClick(object e, EventArgs m)
    {
      SetItemsChecked(true, false);
    }

    private void OnUncheckAllButtonClick(object e, EventArgs m)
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
    private void OnSortByOrder(object e, EventArgs m)
    {
      SortItems(0);
    }

    private void OnSortByTitle(object e, EventArgs m)
    {
      SortItems(1);
    }

    private void OnSortByDuration(object e, EventArgs m)
    {
      SortItems(2);
    }

    private void OnSortBySize(object e, EventArgs m)
    {
      SortItems(3);
    }
    private void OnSortByUploadDate(object e, EventArgs m)
    {
      SortItems(4);
    }

    private void OnCheckSelectedClick(object e, EventArgs m)
    {
      SetItemsChecked(true, true);
    }

    private void OnUncheckSelectedClick(object e, EventArgs m)
    {
      SetItemsChecked(false, true);
    }

    private void OnContextMenuOpening(object e, CancelEventArgs m)
    {
      itemView.SelectItemAtPoint(WinApi.GetCursorPos());
      int selectedCount = itemView.SelectedItems.Count;

      removeAllMenuItem.Enabled = false;
      removeMenuItem.Enabled = false;
      addToMainListMenuItem.Enabled = selectedCount > 0;
      copyTitlesMenuItem.Enabled = selectedCount > 0;
      copyLinksMenuItem.Enabled = selectedCount > 0;
      openLinksMenuItem.Enabled = selectedCount > 0;
      showInFolderMenuItem.Enabled = IsSingleCompletedSelected();
      invertChecksMenuItem.Enabled = checkAllMenuItem.Enabled = uncheckAllMenuItem.Enabled = checkAllButton.Enabled;

      sortMenuItem.Enabled = true;
      if (currentItem.IsMultiItem && null != propsProvider && propsProvider.GetBool(Main.PN.EnumerateOutputFileNames.ToString()))
        sortMenuItem.Enabled = false;

      checkSelectedMenuItem.Enabled = uncheckSelectedMenuItem.Enabled = CanStopSelected() && sortMenuItem.Enabled;
    }

    private void SetDownloadButtonsEnabled(bool enabled)
    {
      checkAllButton.Enabled = uncheckAllButton.Enabled = enabled;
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

    private void OnAddToMainListClick(object e, EventArgs m)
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

    private void OnShowInFolderClick(object e, EventArgs m)
    {
      if (itemView.SelectedItems.Count != 0)
        OpenItemFolder(itemView.SelectedItems[0]);
    }
  }
}
