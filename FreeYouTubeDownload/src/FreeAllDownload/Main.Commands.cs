/*
 * Handles the main download window's commands: removing, pausing and resuming items, exporting and
 * importing URL lists, restoring window layout, opening help, and the per-row buttons raised by
 * the item view. Most handlers forward to shared Main members such as RemoveItems, PauseItemOrAll
 * and StartItemOrAllDownloads. The "all" commands pass null, while row buttons pass the single
 * row's item. Removing an item touches the view, the queue, the history and the download engine's
 * tasks together. Showing the form enables the refresh timer and then warns about browsers whose
 * cookies are disabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

using App.Presets;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using static AlnoZa.AppFxApi.Defs;
using AlnoZa.Controls;
using AlnoZa.DialogForms;
using AlnoZa.GarreVik;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.Utils;
using static AlnoZa.Utils.YoutubeRelatedTypes;

namespace FreeAllDownload
{
	public partial class Main : DvsMain
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RemoveSelectedItems(object sender, EventArgs e)
		{
			// A selection takes precedence; the focused row is removed only when nothing is
			// selected.
			if (itemView.SelectedItems.Count != 0)
			{
				RemoveItems(itemView.SelectedItems);
				// This early return skips the hint update at the end, which only the focused-row
				// path reaches.
				return;
			}

			int i = itemView.FocusedIndex;
			if (i != -1)
			{
				// The focused item is dropped from every place that may hold it, and the engine
				// task is found by the item's Id. UserData must hold a DliItemInfo, because the
				// result of the as-cast is dereferenced directly.
				DliItem item = itemView.Items[i];
				itemView.Items.Remove(item, false);
				if (queuedItems.IndexOf(item) >= 0)
					queuedItems.Remove(item);
				history.Items.Remove(item);
				downloadEngine.Tasks.Remove((item.UserData as DliItemInfo).Id);
			}
			UpdateHintAndUrlState();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RemoveAllItems(object sender, EventArgs e)
		{
			RemoveItems(null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PauseAllItems(object sender, EventArgs e)
		{
			PauseItemOrAll(null);
			PauseProgressWhenIdle();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ResumeAllItems(object sender, EventArgs e)
		{
			ResumeItemOrAll(null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveLinks(object sender, EventArgs e)
		{
			if (saveDialog.ShowDialog(this) != DialogResult.OK)
				return;

			// URLs are written last row first, one per CRLF-terminated line. For example, rows A,
			// B, C produce C, B, A, and an empty view gives an empty file.
			int k = itemView.Items.Count;
			StringBuilder sb = new StringBuilder();
			for (int i = k - 1; i >= 0; i--)
				sb.AppendFormat("{0}\r\n", itemView.Items[i].Url);

			// The writer replaces any existing file at the chosen path rather than appending to
			// it.
			using (StreamWriter sw = new StreamWriter(saveDialog.FileName))
				sw.Write(sb.ToString());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ImportFile(object sender, EventArgs e)
		{
			if (openDialog.ShowDialog(this) == DialogResult.OK)
				LoadUrlsFromFile(this.openDialog.FileName);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnRefreshClick(object sender, EventArgs e)
		{
			this.ReloadHistory();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCheckClipboardClick(object sender, EventArgs e)
		{
			this.CheckClipboard();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RestoreWindowLayout(object sender, EventArgs e)
		{
			// Only the stored height is applied; the parsed width is ignored. Height starts at the
			// current value, so a string that leaves it unchanged moves nothing.
			int normalWidth = 0;
			int normalHeight = Height;
			try
			{
				FormattingFunctions.ParseSizeString(GetProvider().GetString(PN.FormSize.ToString()), ref normalWidth, ref normalHeight);
				if (normalHeight != Height)
				{
					Height = normalHeight;
					// The window keeps its Left and is centred vertically on its screen. For
					// example, bounds 1080 high and a height of 600 give Top 240.
					Rectangle wa = GetScreenBounds(Location);
					Location = new Point(Left, (wa.Height - normalHeight) / 2);
				}
			}
			catch
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowHelp(object sender, HelpEventArgs e)
		{
			// Spaces in the app title become underscores, so a title "Free Tool" ends the URL with
			// "Free_Tool_Index".
			string sUrl = LocaleUtils.FormatCultureDependentUrl(Programs.GuideUrlTemplate, 0) + GetProvider().GetString(PN.AppTitle.ToString()).Replace(" ", "_") + "_Index";

			FormattingFunctions.OpenUrlResource(sUrl);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFormShown(object sender, EventArgs e)
		{
			if (Log.IsTraceEnabled)
				Log.Trace("Window started, check for missing resources");
			appExtender.DoAction(ACT.OnShown, this, null, null);
			refreshTimer.Enabled = true;
			CheckBrowserCookies();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CheckBrowserCookies()
		{
			StringBuilder sb = new StringBuilder();
			if (!IEBrowser.CookiesEnabled)
				sb.AppendFormat("Internet Explorer\r\n");
			if (!ChromeBrowser.CookiesEnabled)
				sb.AppendFormat("Google Chrome\r\n");
			if (!FirefoxBrowser.CookiesEnabled)
				sb.AppendFormat("Mozilla Firefox\r\n");

			if (sb.Length > 0)
			{
				// Escaped \n sequences in the stored text become CRLF, and Remove drops the
				// trailing CRLF left by the last browser name.
				string msg = GetDisabledCookiesText().Replace("\\n", "\r\n") + sb.ToString().Remove(sb.Length - 2);
				Log.Debug(msg.Replace("\r\n", " "));
				MessageForms.Show(this, msg, GetWarningText(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnResizeLayout(object sender, EventArgs e)
		{
			if (WindowState != FormWindowState.Minimized)
			{
				// The list stretches down to the header label, and the hint panel is centred on
				// it. For example, Top 50, Height 400 and a panel 100 high give a panel Top of
				// 200.
				itemView.Height = headerLabel.Top - itemView.Top;
				hintPanel.Top = itemView.Top + itemView.Height / 2 - hintPanel.Height / 2;
			}
			UpdateHintAndUrlState();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Main_Activated(object sender, EventArgs e)
		{
			itemView.NotifyParentEvent(DliView.ParentEvent.Activated); 
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveMaximizedLeft(object sender, EventArgs e)
		{
			// The position is not recorded while minimized, so a minimized window's coordinates
			// never overwrite it.
			if (WindowState != FormWindowState.Minimized)
				MaximizedModeLeft = Left;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnRowAction(object sender, DliView.RowActionEventArgs e)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("view_ClickItemAction. " + e.ActionType.ToString());

			switch (e.ActionType)
			{
				case ListItemActionType.StartButtonClicked:
					// For one program, clicking Start on a row while the stop button is disabled
					// starts every item instead of just that row.
					if (Programs.GetProgramID(Id) != Programs.ID.FreeYouTubeToDVDConverter || stopButton.Enabled)
						StartItemOrAllDownloads(e.Item);
					else
						DownloadAll(sender, null);
					break;
				case ListItemActionType.LearnMoreButtonClicked:
					ShowItemError(e.Item);
					break;
				case ListItemActionType.RemoveButtonClicked:
				{
					List<DliItem> items = new List<DliItem>();
					items.Add(e.Item);
					RemoveItems(items);
					break;
				}
				case ListItemActionType.DoubleClick:
					// A multi-item row opens its playlist. A completed single item opens its
					// folder, and other states do nothing.
					if (e.Item.IsMultiItem)
						ShowPlaylistDialog(e.Item);
					else if (e.Item.State == DliItem.ItemState.Completed)
						OnOpenFolderClick(sender, null);
					break;
				case ListItemActionType.PauseButtonClicked:
					PauseItemOrAll(e.Item);
					PauseProgressWhenIdle();
					break;
				case ListItemActionType.StopButtonClicked:
					StopDownloads(e.Item);
					break;
				case ListItemActionType.FormatButtonClicked:
				{
					if (e.Item.IsMultiItem)
					{
						ShowPlaylistDialog(e.Item);
						break;
					}

					DliItemInfo info;
					// The formats dialog opens only when there are at least two files and one has
					// a known video format. Two files that are both unknown fall through to the
					// Activated notification.
					if (DownloadItemHelper.TryGetItemInfo(e.Item, out info) && info.ItemFiles != null && info.ItemFiles.Count > 1)
					{
						bool allFilesIncompatible = info.ItemFiles[0].VideoFormat == WebMediaFormatType.MEDIA_FORMAT_TYPE_UNKNOWN;
						foreach (VideoFileInfo f in info.ItemFiles)
							allFilesIncompatible &= f.VideoFormat == WebMediaFormatType.MEDIA_FORMAT_TYPE_UNKNOWN;

						if (!allFilesIncompatible)
						{
							ShowFormatsDialog(e.Item);
							break;
						}
					}
					itemView.NotifyParentEvent(DliView.ParentEvent.Activated);
					break;
				}
				case ListItemActionType.OutputFolderButtonClicked:
					OpenOutputFolder();
					break;
				// These actions need no handling here.
				case ListItemActionType.Click:
				case ListItemActionType.MouseRightButtonClicked:
				case ListItemActionType.ComboIndexChanged:
				case ListItemActionType.SelectedStateChanged:
				case ListItemActionType.SelectionChanged:
				default:
					break;
			}
		}
	}
}
