/*
 * Keeps a playlist's checked entries in step with its running download. Invert, check all and
 * uncheck all scan the sub-items for active and completed ones, pause the current item and ask
 * before stopping; if the user declines, it is resumed and nothing changes. A single check change,
 * from a row's check box or a selected row, goes through UpdateItemState. That method asks
 * TryPrepareItem for confirmation when the item is downloading, converting or paused, then calls
 * RefreshSelectedDuration. Each path ends by calling UpdateVideosInfo; the ones that changed
 * checks also invoke ChangeFilesToDownloadSettings.
 */
namespace FreeAllDownload {
  public partial class PlaylistForm : AlnoZa.AppFx.LocalizableForm {
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnInvertChecksClick(object sender, System.EventArgs e) {
      bool hasActive = false;
      bool hasCompleted = false;
      // The scan stops as soon as both an active and a completed item are found, since only their
      // presence is used below.
      foreach (AlnoZa.Utils.DliItem item in itemView.Items) {
        if (IsItemActive(item)) {
          hasActive = true;
        }
        else if (item.State == AlnoZa.Utils.DliItem.ItemState.Completed) {
          hasCompleted = true;
        }
        if (hasActive && hasCompleted) {
          break;
        }
      }
      if (hasActive) {
        // Processing is paused while the question is shown; if the user declines, it is resumed
        // and no check is flipped.
        PauseActionClick.Invoke(currentItem, 0ul);
        string question = string.Format(LocalizedText.StringTable.GetString(18116), StringResources.UrlsAreProcessing, StringResources.StopProcessQuestion);
        if (!ConfirmQuestion(this, question)) {
          ResumeActionClick.Invoke(currentItem, 0ul);
          return;
        }
        // When completed items exist the current item is cancelled and the controls are disabled;
        // otherwise it is only stopped.
        if (hasCompleted) {
          CancelActionClick.Invoke(currentItem, 0ul);
          SetControlsEnabled(false);
        }
        else {
          StopActionClick.Invoke(currentItem, 0ul);
        }
      }
      else if (currentItem.State == AlnoZa.Utils.DliItem.ItemState.Enqueued) {
        StopActionClick.Invoke(currentItem, 0ul);
      }
      // Every item flips, active or not; for example, 3 checked and 2 unchecked become 2 checked
      // and 3 unchecked.
      foreach (AlnoZa.Utils.DliItem item in itemView.Items) {
        item.Checked = !item.Checked;
      }
      itemView.Refresh();
      ChangeFilesToDownloadSettings.Invoke(currentItem, 0ul);
      UpdateVideosInfo();
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SetItemsChecked(bool isChecked, bool selectedOnly = false) {
      // With selectedOnly the view's selected rows are used, otherwise all sub-items of
      // SelectedInfo.
      System.Collections.Generic.IList<AlnoZa.Utils.DliItem> items = selectedOnly ? itemView.SelectedItems : SelectedInfo.SubItems;
      // Selected rows go one by one through UpdateItemState, which asks for confirmation per item.
      if (selectedOnly) {
        foreach (AlnoZa.Utils.DliItem item in items) {
          UpdateItemState(item, isChecked);
        }
      }
      else if (!isChecked) {
        bool hasActive = false;
        bool hasCompleted = false;
        foreach (AlnoZa.Utils.DliItem item in items) {
          if (IsItemActive(item)) {
            hasActive = true;
          }
          else if (item.State == AlnoZa.Utils.DliItem.ItemState.Completed) {
            hasCompleted = true;
          }
          if (hasActive && hasCompleted) {
            break;
          }
        }
        if (hasActive) {
          PauseActionClick.Invoke(currentItem, 0ul);
          string question = string.Format(LocalizedText.StringTable.GetString(18134), StringResources.UrlsAreProcessing, StringResources.StopProcessQuestion);
          if (!ConfirmQuestion(this, question)) {
            ResumeActionClick.Invoke(currentItem, 0ul);
            return;
          }
          if (hasCompleted) {
            CancelActionClick.Invoke(currentItem, 0ul);
            SetControlsEnabled(false);
          }
          else {
            StopActionClick.Invoke(currentItem, 0ul);
          }
        }
        else if (currentItem.State == AlnoZa.Utils.DliItem.ItemState.Enqueued) {
          StopActionClick.Invoke(currentItem, 0ul);
        }
      }
      // In selectedOnly mode UpdateItemState has already set each item's Checked value.
      if (!selectedOnly) {
        foreach (AlnoZa.Utils.DliItem item in items) {
          item.Checked = isChecked;
        }
      }
      itemView.Refresh();
      // Per-item calls have already sent the settings change with each item's Id, so the bulk call
      // is made only here.
      if (!selectedOnly) {
        ChangeFilesToDownloadSettings.Invoke(currentItem, 0ul);
      }
      UpdateVideosInfo();
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnListItemAction(object sender, AlnoZa.Controls.DliView.RowActionEventArgs e) {
      AlnoZa.Utils.DliItemInfo info;
      switch (e.ActionType) {
        case AlnoZa.Controls.ListItemActionType.FormatButtonClicked: {
          ShowFormatsDialog(e.Item);
          break;
        }
        case AlnoZa.Controls.ListItemActionType.OutputFolderButtonClicked: {
          OpenItemFolder(e.Item);
          break;
        }
        case AlnoZa.Controls.ListItemActionType.CheckClicked: {
          // For a check click, e.Param holds the new checked state as a boxed bool.
          UpdateItemState(e.Item, (bool)e.Param);
          break;
        }
        case AlnoZa.Controls.ListItemActionType.LearnMoreButtonClicked: {
          LearnMoreActionClick.Invoke(e.Item, 0ul);
          break;
        }
        case AlnoZa.Controls.ListItemActionType.StartButtonClicked: {
          // Start and pause act on this row's Id rather than the 0 the bulk paths pass; rows
          // without item info are ignored.
          if (App.Presets.DownloadItemHelper.TryGetItemInfo(e.Item, out info)) {
            ResumeActionClick.Invoke(currentItem, info.Id);
          }
          break;
        }
        case AlnoZa.Controls.ListItemActionType.PauseButtonClicked: {
          if (App.Presets.DownloadItemHelper.TryGetItemInfo(e.Item, out info)) {
            PauseActionClick.Invoke(currentItem, info.Id);
          }
          break;
        }
      }
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private bool TryPrepareItem(AlnoZa.Utils.DliItem item, out AlnoZa.Utils.DliItemInfo info) {
      if (!App.Presets.DownloadItemHelper.TryGetItemInfo(item, out info)) {
        return false;
      }
      // Returning true lets the caller apply the new check; items in any other state need no
      // confirmation.
      if (item.State != AlnoZa.Utils.DliItem.ItemState.Downloading
          && item.State != AlnoZa.Utils.DliItem.ItemState.Converting
          && item.State != AlnoZa.Utils.DliItem.ItemState.Paused) {
        return true;
      }
      bool paused = item.State == AlnoZa.Utils.DliItem.ItemState.Paused;
      // An item already paused is not paused again, and is not resumed if the user declines.
      if (!paused) {
        PauseActionClick.Invoke(currentItem, info.Id);
      }
      string question = string.Format(LocalizedText.StringTable.GetString(18152), StringResources.UrlIsProcessing, StringResources.StopProcessQuestion);
      // On confirm the item is unchecked, the settings change is sent and the item is stopped; on
      // decline it stays checked.
      if (ConfirmQuestion(this, question)) {
        item.Checked = false;
        ChangeFilesToDownloadSettings.Invoke(currentItem, info.Id);
        StopActionClick.Invoke(currentItem, info.Id);
      }
      else {
        if (!paused) {
          ResumeActionClick.Invoke(currentItem, info.Id);
        }
        item.Checked = true;
      }
      // False tells UpdateItemState that this method has already settled the check, so it skips
      // its own update.
      return false;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void UpdateItemState(AlnoZa.Utils.DliItem item, bool isChecked) {
      AlnoZa.Utils.DliItemInfo info;
      if (TryPrepareItem(item, out info)) {
        item.Checked = isChecked;
        // An enqueued item whose check changes is stopped.
        if (item.State == AlnoZa.Utils.DliItem.ItemState.Enqueued) {
          StopActionClick.Invoke(currentItem, info.Id);
        }
        // A newly checked Ready item joins a running current item: it becomes Paused if that item
        // is paused, and Enqueued otherwise.
        if (item.State == AlnoZa.Utils.DliItem.ItemState.Ready && item.Checked && IsItemActive(currentItem)) {
          item.State = currentItem.State == AlnoZa.Utils.DliItem.ItemState.Paused
            ? AlnoZa.Utils.DliItem.ItemState.Paused
            : AlnoZa.Utils.DliItem.ItemState.Enqueued;
        }
        ChangeFilesToDownloadSettings.Invoke(currentItem, info.Id);
      }
      // Runs even when TryPrepareItem returned false, so the duration and parent state stay
      // current after a dialog.
      RefreshSelectedDuration(isChecked);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void RefreshSelectedDuration(bool isChecked) {
      // The total is rebuilt from the selected videos and stored as TimeSpan text, for example 5
      // minutes 30 seconds as "00:05:30".
      System.TimeSpan duration = ToTimeSpan(SelectedInfo.SelectedVideosDuration);
      currentItem.Duration = duration.ToString();
      bool hasActive = false;
      bool hasCompleted = false;
      foreach (AlnoZa.Utils.DliItem item in SelectedInfo.SubItems) {
        if (IsItemActive(item)) {
          hasActive = true;
        }
        else if (item.State == AlnoZa.Utils.DliItem.ItemState.Completed) {
          hasCompleted = true;
        }
        if (hasActive && hasCompleted) {
          break;
        }
      }
      // After an uncheck that leaves no item active, the current item is stopped; if any item is
      // completed it is cancelled and the controls are disabled.
      if (!hasActive && !isChecked) {
        if (hasCompleted) {
          CancelActionClick.Invoke(currentItem, 0ul);
          SetControlsEnabled(false);
        }
        else {
          StopActionClick.Invoke(currentItem, 0ul);
        }
      }
      UpdateVideosInfo();
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnCheckAllClick(object sender, System.EventArgs e) {
      // Checks every sub-item of SelectedInfo, not only the selected rows.
      SetItemsChecked(true, false);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnUncheckAllClick(object sender, System.EventArgs e) {
      // May first pause and ask before stopping active items, as SetItemsChecked does for a bulk
      // uncheck.
      SetItemsChecked(false, false);
    }
  }
}
