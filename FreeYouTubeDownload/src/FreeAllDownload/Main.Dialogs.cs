/*
 * Part of the main window that handles its dialogs: refreshing localized texts, enabling the tags
 * button, asking before closing while downloads run, showing item errors, and opening the playlist
 * and formats dialogs. ShowPlaylistDialog calls InitializePlaylistForm to build a new playlist
 * form whose action events are wired to the OnXxxClick handlers at the end. Those handlers forward
 * to item operations such as cancel, stop, pause, resume and re-adding URLs. After the user
 * confirms with OK, the parent item's duration and video counts are copied from its DliItemInfo.
 * The playlistForm and formatsForm fields hold the open dialogs, and itemView supplies the items.
 */
using System;
using System.Collections;
using System.Resources;
using System.Windows.Forms;
using App.Presets;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Controls;
using AlnoZa.DialogForms;
using AlnoZa.Resources;
using AlnoZa.Utils;

namespace FreeAllDownload
{
	/// <summary>
	/// Main class for FreeYouTubeDownload.
	/// </summary>
	public partial class Main : DvsMain
	{
		/// <summary>
		/// Calls InitializeTexts first, then sets the hint panel and support label from a resource
		/// set in the assembly that defines CommonData, using the keys stored in hintTextKey and
		/// supportTextKey.
		/// </summary>
		private void ApplyLocalizedTexts()
		{
			if (Log.IsDebugEnabled)
				Log.Debug(LocalizedText.StringTable.GetString(8876));

			this.InitializeTexts();

			ResourceManager resources = new ResourceManager(LocalizedText.StringTable.GetString(8908), typeof(CommonData).Assembly);
			this.hintPanel.Text = resources.GetString(this.hintTextKey);
			this.supportLabel.Text = resources.GetString(this.supportTextKey);
		}

		private void PauseProgress()
		{
			this.ChangeProgressState(UIProgressState.Paused);
		}

		/// <summary>
		/// The tags button is enabled only when the category does not contain the string-table
		/// text, compared in lower case, and at least one selected item that is neither completed
		/// nor failed has a ConvItem.
		/// </summary>
		private void RefreshSelectionState()
		{
            if (Log.IsDebugEnabled)
                Log.Debug(LocalizedText.StringTable.GetString(8978));

			// A hidden button keeps whatever Enabled value it already had.
			if (!this.tagsButton.Visible)
				return;

            if (ContainsText(ToLowerText(this.categoryComboBox.SelectedItem as string), LocalizedText.StringTable.GetString(9026)))
            {
                this.tagsButton.Enabled = false;
                return;
            }

            // The first qualifying item enables the button and ends the method; an empty selection
            // or no match falls through to disable it.
            foreach (DliItem item in this.itemView.SelectedItems)
            {
                if (item.State == DliItem.ItemState.Completed || item.State == DliItem.ItemState.Failed)
                    continue;

                DliItemInfo itemInfo = item.UserData as DliItemInfo;
                if (itemInfo.ConvItem != null)
                {
                    this.tagsButton.Enabled = true;
                    return;
                }
            }

            this.tagsButton.Enabled = false;
		}

		//
		// global search in all items
		//
		private bool ConfirmCloseWhileDownloading()
		{
			// Returns true when closing may go ahead. That happens when no item is active, or when
			// the user answers Yes, in which case CollectActiveItems runs first. It returns false
			// only when an active item exists and the user answers No.
			String msg = String.Empty;
			bool foundDownloadInProgress = false;

            // A hand-written enumerator loop with a finally-dispose, equivalent to foreach, that
            // stops at the first active item.
            IEnumerator e = this.itemView.Items.GetEnumerator();

            try
            {
                while (e.MoveNext())
                {
                    DliItem item = (DliItem)e.Current;

                    if (DownloadItemHelper.IsItemActive(item))
                    {
                        foundDownloadInProgress = true;
                        break;
                    }
                }
            }
            finally
            {
                IDisposable disposable = e as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }

			if (foundDownloadInProgress)
			{
				msg = (string)FormatText(LocalizedText.StringTable.GetString(9036), StringResources.DownloadInProgress, StringResources.StopDownloadQuestion);
			}

			if (foundDownloadInProgress)
			{
                if (MessageBoxEx.Show(this, msg, GetConfirmText(), MessageBoxButtons.YesNo,
									  MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					this.CollectActiveItems();
				}
				else
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Shows the item's last error message, or item.Status when that message is empty. Codes
		/// 5021, 5024 and 5028 get a plain box without the support link. Code 5025 gets a separate
		/// OK box and returns early. If no item info is found, the support link stays on.
		/// </summary>
		private void ShowItemError(DliItem item)
		{
			string lastErrorMessage = string.Empty;
			bool needContactToSupport = true;
			DliItemInfo itemInfo;

			if (DownloadItemHelper.TryGetItemInfo(item, out itemInfo))
			{
				lastErrorMessage = itemInfo.LastErrorMessage;

				if (itemInfo.LastError == 5021 ||
					itemInfo.LastError == 5024 ||
					itemInfo.LastError == 5028)
				{
					needContactToSupport = false;
				}
				else
				{
					needContactToSupport = true;
				}
			}

			LinkedMessageBox infoMsg = new LinkedMessageBox(this);

			if (itemInfo.LastError == 5025)
			{
				MessageBox.Show(this, StringResources.PleaseLoginToYouTube, CommonData.Information,
								MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}

			// The FAQ link is the support URL template formatted with the culture name.
			String faqLink = LocaleUtils.FormatDvsStringWithCultureName(Programs.SupportUrlTemplate, true, -1);
			string support = StringResources.ContactToSupport;
			string message = string.IsNullOrEmpty(lastErrorMessage) ? item.Status : lastErrorMessage;

			if (needContactToSupport)
			{
				infoMsg.Show(CommonData.Information, message, support, faqLink);
			}
			else
			{
				infoMsg.Show(CommonData.Information, message, true);
			}
		}

		/// <summary>
		/// Each call creates a new PlaylistForm. Blind comes from the NonVisualAccessSupport
		/// setting, and every task action event is routed to a handler in this class.
		/// </summary>
		private void InitializePlaylistForm()
		{
			this.playlistForm = new PlaylistForm(GetProvider());
			this.playlistForm.Blind = GetProvider().GetBool(Main.PN.NonVisualAccessSupport.ToString());
			WindowUtils.CenterToParent(this.playlistForm, this);
			this.playlistForm.ReloadActionClick += new PlaylistForm.TaskActionClickDelegate(this.ReloadItem);
			this.playlistForm.RedownloadActionClick += new VoidStringDelegate(this.OnRedownloadClick);
			this.playlistForm.PauseActionClick += new PlaylistForm.TaskActionClickDelegate(this.OnPauseClick);
			this.playlistForm.ResumeActionClick += new PlaylistForm.TaskActionClickDelegate(this.OnResumeClick);
			this.playlistForm.StopActionClick += new PlaylistForm.TaskActionClickDelegate(this.OnStopClick);
			this.playlistForm.CancelActionClick += new PlaylistForm.TaskActionClickDelegate(this.OnCancelClick);
			this.playlistForm.LearnMoreActionClick += new PlaylistForm.TaskActionClickDelegate(this.OnLearnMoreClick);
			this.playlistForm.ChangeFilesToDownloadSettings += new PlaylistForm.TaskActionClickDelegate(this.OnChangeFilesToDownloadClick);
			this.playlistForm.DownloadRulesChanged += new PlaylistForm.TaskActionClickDelegate(this.OnDownloadRulesChanged);
		}

		private void ShowPlaylistDialog(DliItem parentItem)
		{
			this.InitializePlaylistForm();

			// The dialog receives the output folder and the preset list. Item fields are updated
			// only when the result is OK.
			if (this.playlistForm.ShowDialog(parentItem,
											 GetProvider().GetString(Defs.PN.OutputFolder.ToString()),
											 this.presetCollection.Presets) == DialogResult.OK)
			{
				int checkedVideos = 0;
				DliItemInfo itemInfo = null;

				if (!DownloadItemHelper.TryGetItemInfo(parentItem, out itemInfo))
				{
					return;
				}

				// The duration is computed from the seconds of the selected videos only, not of
				// the whole playlist.
				parentItem.Duration = TimeSpanFromSeconds(itemInfo.SelectedVideosDuration).ToString();

				if (itemInfo.SubItems == null)
				{
					return;
				}

				// For example, 10 sub-items with 3 checked give VideoCount 10 and
				// CheckedVideoCount 3; a null CheckedSubItems list counts as 0.
				if (itemInfo.CheckedSubItems != null)
				{
					checkedVideos = itemInfo.CheckedSubItems.Count;
				}

				parentItem.VideoCount = itemInfo.SubItems.Count;
				parentItem.CheckedVideoCount = checkedVideos;

				this.ApplyDownloadState();
			}

			// The form is disposed and the field cleared so the next call builds a fresh one.
			DisposeComponent(this.playlistForm);
			this.playlistForm = null;
		}

        /// <summary>
        /// Returns silently when the item has no info, no files, or no video file entries.
        /// Otherwise it opens the formats dialog at the row's special point, and
        /// ApplySelectedFormat receives each change.
        /// </summary>
        private void ShowFormatsDialog(DliItem item)
        {
            DliItemInfo itemInfo;

            if (DownloadItemHelper.TryGetItemInfo(item, out itemInfo) == false)
            {
                return;
            }

            if (itemInfo.ItemFiles == null)
                return;

            if (GetVideoFileInfoCount(itemInfo.ItemFiles) == 0)
                return;

            this.formatsForm = new FormatsForm();
            this.formatsForm.SelectedFormatChanged += new FormatsForm.SelectedFormatChangedHandler(this.ApplySelectedFormat);

            // The last argument is true only for items that are not completed.
            this.formatsForm.ShowDialog(itemInfo,
                                        this.itemView.GetRowSpecialPoint(item),
                                        !(item.State == DliItem.ItemState.Completed));
        }

		private void OnLearnMoreClick(DliItem item, ulong subItemId)
		{
			this.ShowItemError(item);
		}

		/// <summary>
		/// Cancels the whole item; subItemId is only logged.
		/// </summary>
		private void OnCancelClick(DliItem item, ulong subItemId)
		{
            if (Log.IsDebugEnabled)
                Log.Debug(LocalizedText.StringTable.GetString(9056) + subItemId);

			this.CancelItem(item, false);
		}

		private void OnDownloadRulesChanged(DliItem item, ulong newRuleIndex)
		{
            if (Log.IsDebugEnabled)
                Log.Debug(LocalizedText.StringTable.GetString(9168) + newRuleIndex);
            this.ApplyPreset(item);
		}

		private void OnChangeFilesToDownloadClick(DliItem item, ulong subItemId)
		{
            if (Log.IsDebugEnabled)
                Log.Debug(LocalizedText.StringTable.GetString(9292) + subItemId);

			// A nonzero subItemId configures that one file; 0 queues the item's selected files
			// instead.
			if (subItemId > 0)
				this.ConfigureFileDownload(item, subItemId);
			else
				this.QueueSelectedFiles(item);
		}

		private void OnStopClick(DliItem item, ulong subItemId)
		{
            if (Log.IsDebugEnabled)
                Log.Debug(LocalizedText.StringTable.GetString(9434) + subItemId);
            // Stops the item after the given sub-item, passing true for the third option.
            this.StopItemAfter(item, subItemId, true);
		}

		private void OnResumeClick(DliItem item, ulong subItemId)
		{
            if (Log.IsDebugEnabled)
                Log.Debug(LocalizedText.StringTable.GetString(9548) + subItemId);

            // The menu is refreshed after the state change so its items match the new state;
            // pausing below does the same.
            this.ResumeItemAfter(item, subItemId);
            this.UpdateMenuItems();
		}

		private void OnPauseClick(DliItem item, ulong subItemId)
		{
            if (Log.IsDebugEnabled)
                Log.Debug(LocalizedText.StringTable.GetString(9666) + subItemId);

            this.PauseItemAfter(item, subItemId);
            this.UpdateMenuItems();
		}

		private void OnRedownloadClick(String url)
		{
            if (Log.IsDebugEnabled)
                Log.Debug(LocalizedText.StringTable.GetString(9782));
            // Re-adds the URL through the normal add path with the flags false, true, false.
            this.AddUrls(url, false, true, false);
		}
	}
}
