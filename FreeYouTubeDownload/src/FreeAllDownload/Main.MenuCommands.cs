/*
 * Handles the main window's menu and context-menu commands for the download list. These commands
 * assign presets, copy titles or URLs, open source URLs or output files, load URLs from a text
 * file, and reload or clear history. A preset click looks up the preset's index in
 * presetCollection and hands it to AssignPresetToItems, which changes only items that are not
 * active. Most list commands walk itemView.SelectedItems and return early when nothing is
 * selected. ReloadHistory turns off itemView's refresh on count changes while history URLs are
 * re-added, then turns it back on and refreshes once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Presets;
using AlnoZa.AppFx;
using AlnoZa.Controls;
using AlnoZa.Utils;

namespace FreeAllDownload
{
	public partial class Main : DvsMain
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnPresetMenuItemClick(object e, EventArgs m)
		{
			// The clicked menu item's tag carries the Preset, and items whose tag is not a Preset
			// are ignored.
			Preset preset = GetToolStripTag(e as ToolStripMenuItem) as Preset;
			if (preset == null)
			{
				return;
			}
			// IndexOf gives -1 for a preset not in the collection, and AssignPresetToItems then
			// changes nothing.
			int loc = this.presetCollection.Presets.IndexOf(preset);
			AssignPresetToItems(this.itemView.SelectedItems, loc);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AssignPresetToItems(IList<DliItem> items, int loc)
		{
			// loc is an index into presetCollection.Presets, so a negative value means no preset
			// is applied.
			if (loc >= 0)
			{
				foreach (DliItem item in items)
				{
					// Items that are currently active keep their present format.
					if (!DownloadItemHelper.IsItemActive(item))
					{
						DownloadItemHelper.SelectBestFormat(this.presetCollection.Presets, loc, item);
						// Single items go straight to ConfigureFileDownload and skip the playlist
						// steps below.
						if (!item.IsMultiItem)
						{
							ConfigureFileDownload(item, 1UL);
							continue;
						}
						DliItemInfo info;
						// Multi items without a DliItemInfo are skipped.
						if (!DownloadItemHelper.TryGetItemInfo(item, out info))
						{
							continue;
						}
						// The index is stored as the playlist default, then the files are queued
						// and the estimated size is recomputed, in that order.
						info.DefaultFormatForPlaylist = loc;
						QueueSelectedFiles(item);
						DownloadItemHelper.UpdateEstimatedSize(item, false);
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CreatePresetMenuItem(string text, out ToolStripMenuItem m)
		{
			m = new ToolStripMenuItem();
			// The name is numbered one past the arranged count of the preset drop-down items, so a
			// count of 3 gives 4.
			m.Name = string.Format(numberedNameFormat, GetArrangedCount(GetDropDownItems(this.menuPresets)) + 1);
			m.Size = new Size(164, 22);
			m.Text = text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool HasMatchingVideoFile(Preset preset, DliItemInfo info)
		{
			// Missing info or an empty file list counts as no match.
			if (info == null || info.ItemFiles == null || info.ItemFiles.Count == 0)
			{
				return false;
			}
			foreach (YoutubeRelatedTypes.VideoFileInfo current in info.ItemFiles)
			{
				// A file matches only if its format equals the one mapped from the preset's
				// extension and its standard equals the one mapped from the preset's height; the
				// first such file returns true.
				if (YoutubeRelatedTypes.GetFormatByExt(preset.Extension) != current.VideoFormat)
				{
					continue;
				}
				if (YoutubeRelatedTypes.VideoFileInfo.GetDRStandard((uint)preset.VideoHeight) == current.DRStandard)
				{
					return true;
				}
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadUrlsFromFile(string path)
		{
			TextReader sr;
			try
			{
				// If the file cannot be opened, the method returns without adding anything.
				sr = new StreamReader(path);
			}
			catch
			{
				return;
			}
			while (true)
			{
				// Each line goes to AddUrls on its own, and the reader is closed once ReadLine
				// returns null at end of stream.
				string text = sr.ReadLine();
				if (text != null)
				{
					AddUrls(text, false, false, true);
					continue;
				}
				sr.Close();
				break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReloadHistory()
		{
			if (Log.IsInfoEnabled)
			{
				Log.Info(LocalizedText.StringTable.GetString(7124));
			}
			// The status label is shown only while downloads refresh and history loads.
			this.statusLabel.Visible = true;
			RefreshDownloads();
			this.history.LoadWithLogging();
			this.statusLabel.Visible = false;
			// Turning off the count-driven refresh stops per-item redraws during the bulk add, and
			// the single Refresh(true) afterwards replaces them.
			this.itemView.RefreshUpdateOnItemCountChanged = false;
			ShowHistoryItems();
			// All history URLs are joined into one string and added in a single call.
			AddUrls(this.history.JoinItemUrls(), true, false, true);
			this.itemView.RefreshUpdateOnItemCountChanged = true;
			this.itemView.Refresh(true);
			if (Log.IsInfoEnabled)
			{
				Log.Info(LocalizedText.StringTable.GetString(7142));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnRemoveHistoryClick(object sender, EventArgs e)
		{
			RemoveHistoryItems();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RemoveHistoryItems()
		{
			foreach (DliItem current in this.history.Items)
			{
				// Each history item is removed from the view if present, and its engine task is
				// removed by the Id in its DliItemInfo.
				if (this.itemView.Items.IndexOf(current) >= 0)
				{
					this.itemView.Items.Remove(current, false);
				}
				this.downloadEngine.Tasks.Remove((current.UserData as DliItemInfo).Id);
			}
			this.itemView.Refresh();
			// The history list is cleared only after the loop has finished walking it.
			this.history.ClearItems();
			UpdateHintAndUrlState();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnContextMenuOpening(object obj, CancelEventArgs e)
		{
			// The item under the cursor is selected first, so the menu items are updated for that
			// item.
			this.itemView.SelectItemAtPoint(WinApi.GetCursorPos());
			UpdateContextMenuItems();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnContextMenuOpened(object sender, EventArgs e)
		{
			UpdateMenuItems();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCollectUrlsClick(object sender, EventArgs e)
		{
			if (this.itemView.SelectedItems.Count == 0)
			{
				return;
			}
			string str = string.Empty;
			foreach (DliItem current in this.itemView.SelectedItems)
			{
				// The separator goes only between entries, so the result has no leading separator.
				if (!string.IsNullOrEmpty(str))
				{
					str += LocalizedText.StringTable.GetString(7160);
				}
				str += current.Url;
			}
			AddUrls(str, false, false, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCopyTitlesClick(object sender, EventArgs e)
		{
			if (this.itemView.SelectedItems.Count == 0)
			{
				return;
			}
			// Any failure while building the text or setting the clipboard is swallowed.
			try
			{
				string text = "";
				foreach (DliItem current in this.itemView.SelectedItems)
				{
					if (!string.IsNullOrEmpty(text))
					{
						text += LocalizedText.StringTable.GetString(7168);
					}
					text += current.Title;
				}
				SetClipboardData(text);
			}
			catch (Exception)
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCopyUrlsClick(object sender, EventArgs e)
		{
			if (this.itemView.SelectedItems.Count == 0)
			{
				return;
			}
			try
			{
				string text = "";
				foreach (DliItem current in this.itemView.SelectedItems)
				{
					if (!string.IsNullOrEmpty(text))
					{
						text += LocalizedText.StringTable.GetString(7176);
					}
					text += current.Url;
				}
				SetClipboardData(text);
			}
			catch (Exception)
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string TrimUrlSegments(string url, int searchType)
		{
			switch (searchType)
			{
			// Mode 0 and unknown modes return the URL unchanged.
			case 0:
				return url;
			case 1:
			{
				int startIndex = url.IndexOf('/', LocalizedText.StringTable.GetString(7184).Length);
				// Mode 1 searches for '/' past a prefix length and keeps the URL as is when no '/'
				// or '?' follows that point; otherwise it strips two strings and appends a suffix.
				if (url.IndexOfAny(new char[] { '/', '?' }, startIndex + 1) == -1)
				{
					return url;
				}
				return url.Replace(LocalizedText.StringTable.GetString(7202), "").Replace(LocalizedText.StringTable.GetString(7216), "") + LocalizedText.StringTable.GetString(7230);
			}
			case 2:
				return url.Replace(LocalizedText.StringTable.GetString(7244), LocalizedText.StringTable.GetString(7266));
			default:
				return url;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOpenItemClick(object sender, EventArgs e)
		{
			if (this.itemView.SelectedItems.Count == 0)
			{
				return;
			}
			foreach (DliItem current in this.itemView.SelectedItems)
			{
				string text = current.Url;
				if (string.IsNullOrEmpty(text))
				{
					continue;
				}
				// Only URLs with a known marker are trimmed, using mode 1.
				if (DownloadItemHelper.HasKnownMarker(text))
				{
					text = TrimUrlSegments(text, 1);
				}
				ProcessStartInfo processStartInfo = new ProcessStartInfo(text);
				processStartInfo.WindowStyle = ProcessWindowStyle.Maximized;
				// Each URL is started as its own process with a maximized window.
				StartProcess(processStartInfo);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOpenOutputClick(object target, EventArgs e)
		{
			if (this.itemView.SelectedItems.Count == 0)
			{
				return;
			}
			foreach (DliItem current in this.itemView.SelectedItems)
			{
				string outputFullFileName = (current.UserData as DliItemInfo).OutputFullFileName;
				// Items with no output file name yet are skipped.
				if (string.IsNullOrEmpty(outputFullFileName))
				{
					continue;
				}
				ProcessStartInfo processStartInfo = new ProcessStartInfo(outputFullFileName);
				processStartInfo.WindowStyle = ProcessWindowStyle.Maximized;
				StartProcess(processStartInfo);
			}
		}
	}
}
