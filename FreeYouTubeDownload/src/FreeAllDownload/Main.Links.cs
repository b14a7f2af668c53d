/*
 * Turns pasted or clipboard text into download list entries. The text is split and parsed into
 * URLs, with playlists expanded into their video URLs. Each URL is then validated and checked
 * against existing items, given a list item, and handed to the download engine as a task. Answers
 * to the "already in list" and "part of playlist" prompts are stored in the settings provider, so
 * that later pastes can reuse them without asking. Batch additions hold addUrlsLock.
 */
namespace FreeAllDownload
{
	using AlnoZa.AppFx;
	using AlnoZa.AppFxApi;
	using AlnoZa.Controls;
	using AlnoZa.MediaDownloaderEngine;
	using AlnoZa.Utils;
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using DliItemStorage;
	using AlnoZa.GarreVik;
	using AlnoZa.DialogForms;
	using AlnoZa.Resources;

	public partial class Main : DvsMain
	{
		/// <summary>
		/// Returns true for the three converter program IDs. FreeYouTubeDownload is supported only
		/// when the category combo box value is positive, and any other program is not.
		/// </summary>
		private bool IsSupportedProgram()
		{
			int comboBoxValue = GetComboBoxValue(this.categoryComboBox);
			switch (Programs.GetProgramID(this.Id))
			{
				case Programs.ID.FreeYouTubeToiPhoneConverter:
				case Programs.ID.FreeYouTubeToiPodConverter:
				case Programs.ID.FreeYouTubeToMP3Converter:
					return true;
				case Programs.ID.FreeYouTubeDownload:
					return comboBoxValue > 0;
				default:
					return false;
			}
		}

		/// <summary>
		/// Formats the string-table template with the rejected URL and the clipboard notice. It
		/// returns whether the user closed the box with OK.
		/// </summary>
		private bool ShowInvalidUrlMessage(string sUrl)
		{
			string text = (string)FormatText(LocalizedText.StringTable.GetString(4546), sUrl, StringResources.NotValidUrlsInClipboard);
			DialogResult dialogResult = MessageBoxEx.Show(this, text, this.GetConfirmText(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
			return dialogResult == DialogResult.OK;
		}

		/// <summary>
		/// Runs the whole paste pipeline under addUrlsLock. While the batch runs, item-count
		/// refreshes are turned off; afterwards the view is scrolled to the top, refreshed and the
		/// last created item is selected. When bSelectNewItem is true (as in auto-paste), invalid
		/// URLs are skipped silently instead of prompting.
		/// </summary>
		private void AddUrls(string sUrlText, bool bSelectNewItem, bool bOpenProperties = false, bool bAllowDuplicates = true)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(4568));
			}
			if (this.IsEmptyText(sUrlText))
			{
				return;
			}
			IList<string> list = this.ParseUrlsFromText(sUrlText);
			lock (this.addUrlsLock)
			{
				// Suspended so each inserted item does not trigger its own refresh; it is turned
				// back on after the loop.
				this.itemView.RefreshUpdateOnItemCountChanged = false;
				DliItem lastItem = null;
				foreach (string sUrl in list)
				{
					Log.Info(this.GetFileName(sUrl));
					if (!this.IsValidUrl(sUrl))
					{
						if (!bSelectNewItem)
						{
							this.ShowInvalidUrlMessage(sUrl);
						}
						continue;
					}
					// ContainsUrlItem returns false only when a matching non-history item exists
					// and PasteAddedUrls is false, so such a URL is skipped.
					if (bAllowDuplicates && !this.ContainsUrlItem(sUrl))
					{
						continue;
					}
					DliItem dliItem = null;
					try
					{
						dliItem = this.CreateListItem(sUrl);
						lastItem = dliItem;
					}
					catch (Exception ex)
					{
						this.itemView.Refresh();
						this.ShowMessage(this.GetExceptionMessage(ex));
						continue;
					}
					// The DliItemInfo set as UserData by CreateListItem receives the engine task
					// Id.
					this.AddDownloadTask(sUrl, dliItem.UserData as DliItemInfo, bOpenProperties);
				}
				this.itemView.RefreshUpdateOnItemCountChanged = true;
				this.itemView.Position = 0f;
				this.itemView.Refresh(true);
				if (lastItem != null)
				{
					this.itemView.SelectItem(lastItem);
				}
			}
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(4598));
			}
		}

		/// <summary>
		/// Keeps the text after the last '/' and prefixes it with a string-table label, for
		/// logging.
		/// </summary>
		private string GetFileName(string sBuffer)
		{
			return (string)this.ConcatText(LocalizedText.StringTable.GetString(4628), this.SubstringFrom(sBuffer, this.LastIndexOfChar(sBuffer, '/') + 1));
		}

		/// <summary>
		/// Measures what follows the first of two string-table markers, trying the second only if
		/// the first is absent. For example, a 10-character URL with an 8-character marker at index
		/// 0 leaves 2 characters and passes on to CheckHttpUrl, while 1 remaining character is
		/// rejected.
		/// </summary>
		private bool IsValidUrl(string sUrl)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(4676));
			}
			string[] array = new string[2];
			array[0] = LocalizedText.StringTable.GetString(4708);
			array[1] = LocalizedText.StringTable.GetString(4734);
			int num = this.IndexOfText(sUrl, array[0]);
			if (num > -1)
			{
				num += this.GetStringLength(array[0]);
			}
			else
			{
				num = this.IndexOfText(sUrl, array[1]);
				if (num > -1)
				{
					num += this.GetStringLength(array[1]);
				}
				else
				{
					num = 0;
				}
			}
			if (this.GetStringLength(sUrl) - num < 2)
			{
				return false;
			}
			CVideoDownloaderClass cVideoDownloaderClass = this.CreateVideoDownloader();
			return this.CheckHttpUrl(cVideoDownloaderClass, sUrl);
		}

		/// <summary>
		/// Only items whose URL matches and which are not in history count. The first such item
		/// triggers ConfirmAddedUrls and the stored PasteAddedUrls answer is returned; with no
		/// match the result is true.
		/// </summary>
		private bool ContainsUrlItem(string sUrl)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(4754));
			}
			foreach (DliItem dliItem in this.itemView.Items)
			{
				if (!this.TextEquals(sUrl, dliItem.Url))
				{
					continue;
				}
				if (this.history.Items.IndexOf(dliItem) >= 0)
				{
					continue;
				}
				this.ConfirmAddedUrls(sUrl, dliItem.Title);
				return this.GetProvider().GetBool(PN.PasteAddedUrls.ToString());
			}
			return true;
		}

		/// <summary>
		/// Each call builds a fresh downloader and passes it to DownloadVideo before returning it.
		/// </summary>
		private CVideoDownloaderClass CreateVideoDownloader()
		{
			CVideoDownloaderClass obj = new CVideoDownloaderClass();
			this.DownloadVideo(obj);
			return obj;
		}

		/// <summary>
		/// Returns null for null or empty text. If the playlist or downloader objects cannot be
		/// created, it returns an empty list. One playlist object is reused, opened and closed per
		/// playlist URL.
		/// </summary>
		private IList<string> ParseUrlsFromText(string sText)
		{
			if (string.IsNullOrEmpty(sText))
			{
				return null;
			}
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(4802));
			}
			List<string> list = new List<string>();
			List<string> separators = new List<string>();
			separators.Add(LocalizedText.StringTable.GetString(4834));
			List<string> array = new List<string>(sText.Split(separators.ToArray(), StringSplitOptions.RemoveEmptyEntries));
			VideoPlaylistClass videoPlaylistClass = null;
			CVideoDownloaderClass cVideoDownloaderClass = null;
			try
			{
				videoPlaylistClass = new VideoPlaylistClass();
				this.DownloadVideo(videoPlaylistClass);
				cVideoDownloaderClass = this.CreateVideoDownloader();
			}
			catch
			{
				return list;
			}
			foreach (string text in array)
			{
				string text2 = cVideoDownloaderClass.ParseUrlFromText(text);
				if (string.IsNullOrEmpty(text2))
				{
					continue;
				}
				if (cVideoDownloaderClass.ParseUrlType(text2) == AlnoZa.GarreVik.URLType.Playlist)
				{
					try
					{
						videoPlaylistClass.Open(text2);
						videoPlaylistClass.WaitForOpenComplete();
					}
					catch (Exception)
					{
						if (Log.IsErrorEnabled)
						{
							Log.Error(string.Concat(LocalizedText.StringTable.GetString(4842), text2));
						}
						continue;
					}
					for (uint num = 0u; num < videoPlaylistClass.VideoCount; num++)
					{
						list.Add(((IVideoPlaylistItem)videoPlaylistClass.get_Videos(num)).URL);
					}
					videoPlaylistClass.Close();
				}
				else
				{
					list.Add(text2);
				}
			}
			// When nothing parsed, a single formatted entry built from the first piece is returned
			// instead. For example, a 50-character piece is cut to 40 characters and a suffix is
			// added, as it also is when there are several pieces.
			if (list.Count == 0 && array.Count > 0)
			{
				string text3 = array[0].Substring(0, Math.Min(array[0].Length, 40));
				if (text3.Length != array[0].Length || array.Count > 1)
				{
					text3 += LocalizedText.StringTable.GetString(4894);
				}
				text3 = string.Format(LocalizedText.StringTable.GetString(4904), text3);
				list.Add(text3);
			}
			return list;
		}

		/// <summary>
		/// Creates the item in the Opening state with an empty DliItemInfo, inserts it into the
		/// view and updates the hint state.
		/// </summary>
		private DliItem CreateListItem(string sUrl)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(4918));
			}
			DliItem dliItem = new DliItem(sUrl);
			DliItemInfo dliItemInfo = new DliItemInfo();
			dliItem.UserData = dliItemInfo;
			dliItem.State = DliItem.ItemState.Opening;
			this.itemView.Items.Insert(dliItem);
			this.UpdateHintAndUrlState();
			return dliItem;
		}

		/// <summary>
		/// The URL is expanded before its type is read. Plain URLs go to AddTask. A video inside a
		/// playlist is added as a single task when properties are to be opened, and otherwise as a
		/// playlist or single task according to PasteVideoAsPlaylist.
		/// </summary>
		private void AddDownloadTask(string sUrl, DliItemInfo diiUserData, bool bOpenProperties = false)
		{
			if (diiUserData == null)
			{
				return;
			}
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(4958));
			}
			CVideoDownloaderClass cVideoDownloaderClass = this.CreateVideoDownloader();
			sUrl = (string)this.ExpandYouTubeUrl(cVideoDownloaderClass, sUrl);
			AlnoZa.GarreVik.URLType uRLType = this.GetUrlType(cVideoDownloaderClass, sUrl);
			if (uRLType != AlnoZa.GarreVik.URLType.VideoInPlaylist)
			{
				diiUserData.Id = this.downloadEngine.AddTask(sUrl);
				return;
			}
			if (bOpenProperties)
			{
				diiUserData.Id = this.downloadEngine.AddTaskAsSingle(sUrl);
				return;
			}
			this.ConfirmPlaylistPaste(sUrl);
			if (this.GetProvider().GetBool(PN.PasteVideoAsPlaylist.ToString()))
			{
				diiUserData.Id = this.downloadEngine.AddTaskAsPlaylist(sUrl);
			}
			else
			{
				diiUserData.Id = this.downloadEngine.AddTaskAsSingle(sUrl);
			}
		}

		/// <summary>
		/// Asks only while AskToPastePlaylist is set. Yes is stored as PasteVideoAsPlaylist, and
		/// checking "don't ask again" clears AskToPastePlaylist, so the stored answer is reused
		/// silently.
		/// </summary>
		private void ConfirmPlaylistPaste(string sPlaylistUrl)
		{
			if (!this.GetProvider().GetBool(PN.AskToPastePlaylist.ToString()))
			{
				return;
			}
			CheckedMessageBox checkedMessageBox = new CheckedMessageBox(this);
			bool flag = false;
			DialogResult dialogResult = checkedMessageBox.Show(this.GetConfirmText(), StringResources.VideoIsPartOfPlaylist, this.GetDontAskAgainText(), out flag);
			this.GetProvider().Set(PN.PasteVideoAsPlaylist.ToString(), dialogResult == DialogResult.Yes);
			this.GetProvider().Set(PN.AskToPastePlaylist.ToString(), !flag);
		}

		/// <summary>
		/// Follows the same pattern as ConfirmPlaylistPaste. The message omits the title when it is
		/// empty; the answer goes to PasteAddedUrls and the check box to AskToPasteAddedUrls.
		/// </summary>
		private void ConfirmAddedUrls(string sUrl, string sTitle)
		{
			if (!this.GetProvider().GetBool(PN.AskToPasteAddedUrls.ToString()))
			{
				return;
			}
			CheckedMessageBox checkedMessageBox = new CheckedMessageBox(this);
			bool flag = false;
			string text;
			if (this.IsEmptyText(sTitle))
			{
				text = (string)this.FormatArray(LocalizedText.StringTable.GetString(4994), new object[4]
				{
					this.GetVideoText(),
					sUrl,
					this.GetVideoAlreadyInListText(),
					LocalizedText.StringTable.GetString(5032)
				});
			}
			else
			{
				text = (string)this.FormatArray(LocalizedText.StringTable.GetString(5068), new object[5]
				{
					this.GetVideoText(),
					sTitle,
					sUrl,
					this.GetVideoAlreadyInListText(),
					LocalizedText.StringTable.GetString(5114)
				});
			}
			DialogResult dialogResult = checkedMessageBox.Show(this.GetConfirmText(), text, this.GetDontAskAgainText(), out flag);
			this.GetProvider().Set(PN.PasteAddedUrls.ToString(), dialogResult == DialogResult.Yes);
			this.GetProvider().Set(PN.AskToPasteAddedUrls.ToString(), !flag);
		}

		/// <summary>
		/// Pastes only while this form is active, AutoPasteUrl is enabled and the clipboard holds
		/// text.
		/// </summary>
		private void AutoPasteClipboardUrls()
		{
			if (!this.IsFormActive(this))
			{
				return;
			}
			if (this.GetProvider().GetBool(AlnoZa.AppFxApi.Defs.PN.AutoPasteUrl.ToString()) && this.ClipboardHasText())
			{
				this.AddUrls((string)this.GetClipboardText(), true, false, true);
			}
		}
	}
}
