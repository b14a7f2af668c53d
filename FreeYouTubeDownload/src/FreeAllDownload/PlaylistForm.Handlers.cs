/*
 * Event handlers for the playlist form, covering format choice, checking, search, sorting,
 * context-menu state, copying and opening links, sending items to the main list, and removing
 * entries. They share itemView, formatBox, SelectedInfo and currentItem. The isUpdating flag
 * switches how a format change is applied. Most handlers finish by refreshing the summary through
 * UpdateVideosInfo or by toggling the check buttons, which the context menu later mirrors.
 */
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
    private void OnFormatChanged(object sender, EventArgs e)
    {
      // The stored default depends on readiness. When items are ready it is the preset's position
      // in presetList; otherwise it is the combo index. For example, combo index 2 holding the
      // preset at presetList[5] stores 5 when ready and 2 otherwise.
      Preset sel = PlaylistFormatsArr[formatBox.SelectedIndex];
      if (SelectedInfo.ItemsReadyToDownload)
        SelectedInfo.DefaultFormatForPlaylist = presetList.IndexOf(sel);
      else
        SelectedInfo.DefaultFormatForPlaylist = formatBox.SelectedIndex;

      // The event is raised only while updating and only if something subscribes, passing
      // currentItem and 0.
      if (isUpdating && null != DownloadRulesChanged)
        DownloadRulesChanged(currentItem, 0);

      foreach (DliItem dli in itemView.Items)
      {
        // Only entries still Enqueued or Ready get a new format; finished, failed or cancelled
        // ones keep theirs.
        if (dli.State != DliItem.ItemState.Enqueued && dli.State != DliItem.ItemState.Ready)
          continue;

        if (isUpdating) 
        {
          // This branch reads presetList at the combo index. It builds a VideoFileInfo from the
          // preset's width, height and extension-derived format, with zero for the other two
          // arguments, and uses its string form as the item's format.
          Preset p = presetList[formatBox.SelectedIndex];

          YoutubeRelatedTypes.VideoFileInfo vfi = new YoutubeRelatedTypes.VideoFileInfo((uint)p.VideoWidth, (uint)p.VideoHeight, 0, 0, YoutubeRelatedTypes.GetFormatByExt(p.Extension));
          dli.SelectedFormat = vfi.ToString();
        }
        else
        {
          // The helper chooses a format per item. The follow-up notification expects UserData to
          // be a DliItemInfo, since its Id is read directly.
          DownloadItemHelper.SelectBestFormat(PlaylistFormatsArr, formatBox.SelectedIndex, dli);
          if (null != ChangeFilesToDownloadSettings)
            ChangeFilesToDownloadSettings(currentItem, (dli.UserData as DliItemInfo).Id);
        }
      }

      UpdateVideosInfo();
    }


    private void OnBottomPanelClick(object sender, EventArgs e)
    {
    }

    private void OnCheckAllButtonClick(object sender, EventArgs e)
    {
      SetItemsChecked(true, false);
    }

    private void OnUncheckAllButtonClick(object sender, EventArgs e)
    {
      SetItemsChecked(false, false);
    }

    private void OnSearchTextChanged(object sender, EventArgs e)
    {
      UpdateSearchResults();
      UpdateSearchHint(searchTextBox);
    }

    private void OnSearchKeyPress(object sender, KeyPressEventArgs e)
    {
      // Backspace also refreshes the hint.
      if (e.KeyChar == (char)Keys.Back)
        UpdateSearchHint(searchTextBox);
    }
    private void OnSortByOrder(object sender, EventArgs e)
    {
      // The sort handlers map to keys 0 through 4, from playlist order through upload date.
      SortItems(0);
    }

    private void OnSortByTitle(object sender, EventArgs e)
    {
      SortItems(1);
    }

    private void OnSortByDuration(object sender, EventArgs e)
    {
      SortItems(2);
    }

    private void OnSortBySize(object sender, EventArgs e)
    {
      SortItems(3);
    }
    private void OnSortByUploadDate(object sender, EventArgs e)
    {
      SortItems(4);
    }

    private void OnCheckSelectedClick(object sender, EventArgs e)
    {
      SetItemsChecked(true, true);
    }

    private void OnUncheckSelectedClick(object sender, EventArgs e)
    {
      SetItemsChecked(false, true);
    }

    private void OnContextMenuOpening(object sender, CancelEventArgs e)
    {
      // The row under the cursor is selected first, so the counts below reflect the row that was
      // right-clicked.
      itemView.SelectItemAtPoint(WinApi.GetCursorPos());
      int selectedCount = itemView.SelectedItems.Count;

      // Both remove entries are always disabled when this menu opens.
      removeAllMenuItem.Enabled = false;
      removeMenuItem.Enabled = false;
      addToMainListMenuItem.Enabled = selectedCount > 0;
      copyTitlesMenuItem.Enabled = selectedCount > 0;
      copyLinksMenuItem.Enabled = selectedCount > 0;
      openLinksMenuItem.Enabled = selectedCount > 0;
      showInFolderMenuItem.Enabled = IsSingleCompletedSelected();
      // The check entries follow checkAllButton, which SetDownloadButtonsEnabled toggles.
      invertChecksMenuItem.Enabled = checkAllMenuItem.Enabled = uncheckAllMenuItem.Enabled = checkAllButton.Enabled;

      sortMenuItem.Enabled = true;
      // Sorting is blocked for multi-items when the EnumerateOutputFileNames property is true.
      if (currentItem.IsMultiItem && null != propsProvider && propsProvider.GetBool(Main.PN.EnumerateOutputFileNames.ToString()))
        sortMenuItem.Enabled = false;

      // Checking or unchecking the selection needs sorting allowed and no selected item in a
      // finished state.
      checkSelectedMenuItem.Enabled = uncheckSelectedMenuItem.Enabled = CanStopSelected() && sortMenuItem.Enabled;
    }

    private void SetDownloadButtonsEnabled(bool enabled)
    {
      checkAllButton.Enabled = uncheckAllButton.Enabled = enabled;
    }

    private bool CanStopSelected()
    {
      // With an empty selection the loop never runs and the method returns true.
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

    private void OnCopyUrlsClick(object sender, EventArgs e)
    {
      if (itemView.SelectedItems.Count == 0)
        return;

      try
      {
        // Entries are joined with CRLF. Because the separator test looks at the accumulated text,
        // leading empty values add no separator: "", "a", "b" gives "a\r\nb". Any clipboard
        // exception is swallowed.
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

    private void OnCopyTitlesClick(object sender, EventArgs e)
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

    private void OnOpenUrlsClick(object sender, EventArgs e)
    {
      if (itemView.SelectedItems.Count != 0)
      {
        foreach (DliItem item in itemView.SelectedItems)
        {
          string url = item.Url;
          if (string.IsNullOrEmpty(url))
            continue;

          // Each non-empty URL is launched through the shell, requesting a maximized window.
          ProcessStartInfo i = new ProcessStartInfo(url);
          i.WindowStyle = ProcessWindowStyle.Maximized;
          Process.Start(i);
        }
      }
    }

    private void OnAddToMainListClick(object sender, EventArgs e)
    {
      foreach (DliItem item in itemView.SelectedItems)
      {
        // The event is raised once per selected item, each time with that item's URL.
        if (null != RedownloadActionClick)
          RedownloadActionClick(item.Url);
      }
    }

    private void OnRemoveSelectedClick(object sender, EventArgs e)
    {
      // The selection is removed if present; otherwise only the focused row is removed, and
      // nothing happens when no row has focus (-1).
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

      // Ready items are recomputed only in ready mode. The buttons are disabled once the list
      // becomes empty.
      if (SelectedInfo.ItemsReadyToDownload)
        UpdateReadyItems();
      UpdateVideosInfo();

      SetDownloadButtonsEnabled(itemView.Items.Count > 0);
    }

    private void OnClearListClick(object sender, EventArgs e)
    {
      if (itemView.Items.Count > 0) 
      {
        // Clearing also empties the format choices.
        itemView.Items.Clear();
        formatBox.Items.Clear();
        SetDownloadButtonsEnabled(false);
        UpdateVideosInfo();
      }
    }

    private void OnShowInFolderClick(object sender, EventArgs e)
    {
      // Only the first selected item's folder is opened.
      if (itemView.SelectedItems.Count != 0)
        OpenItemFolder(itemView.SelectedItems[0]);
    }
  }
}
