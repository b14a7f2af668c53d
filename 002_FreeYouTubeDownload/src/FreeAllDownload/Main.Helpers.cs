using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using App.Presets;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.DialogForms;
using AlnoZa.GarreVik;
using AlnoZa.Resources;
using AlnoZa.RockIdHelper;
using AlnoZa.Utils;

namespace FreeAllDownload
{
	/// <summary>
	/// The small helpers the form's code calls: menus, texts, clipboard, controls and files.
	/// </summary>
	public partial class Main : DvsMain
	{
		#region Menus

		private static ToolStripItemCollection GetDropDownItems(ToolStripMenuItem menuItem)
		{
			return menuItem.DropDownItems;
		}

		private static void ClearToolStripItems(ToolStripItemCollection items)
		{
			items.Clear();
		}

		private static void AddToolStripItem(ToolStripItemCollection items, ToolStripItem item)
		{
			items.Add(item);
		}

		private static int GetArrangedCount(ToolStripItemCollection items)
		{
			return items.Count;
		}

		private static void AddToolStripClick(ToolStripItem item, EventHandler handler)
		{
			item.Click += handler;
		}

		private static void SetToolStripEnabled(ToolStripItem item, bool enabled)
		{
			item.Enabled = enabled;
		}

		private static bool IsToolStripEnabled(ToolStripItem item)
		{
			return item.Enabled;
		}

		private static void SetToolStripVisible(ToolStripItem item, bool visible)
		{
			item.Visible = visible;
		}

		private static void SetToolStripText(ToolStripItem item, string text)
		{
			item.Text = text;
		}

		private static void SetToolStripTag(ToolStripItem item, object tag)
		{
			item.Tag = tag;
		}

		private static object GetToolStripTag(ToolStripItem item)
		{
			return item == null ? null : item.Tag;
		}

		#endregion

		#region Texts

		private static string GetConfirmText()
		{
			return StringResources.Confirm;
		}

		private static string GetDontAskAgainText()
		{
			return StringResources.DontAskAgain;
		}

		private static string GetVideoText()
		{
			return StringResources.Video;
		}

		private static string GetVideoAlreadyInListText()
		{
			return StringResources.VideoAlreadyInList;
		}

		private static string GetWarningText()
		{
			return StringResources.Warning;
		}

		private static string GetDisabledCookiesText()
		{
			return StringResources.DisabledCookies;
		}

		private static string GetPlayDownloadedVideoText()
		{
			return StringResources.PlayDownloadedVideo;
		}

		private static string GetPlayDownloadedAudioText()
		{
			return StringResources.PlayDownloadedAudio;
		}

		private static string GetErrorPromptText()
		{
			return StringResources.ErrorPromptText;
		}

		private static string GetErrorPromptCaption()
		{
			return CommonData.Information;
		}

		private static string GetExceptionMessage(Exception ex)
		{
			return ex.Message;
		}

		private static object FormatText(string format, params object[] args)
		{
			return string.Format(format, args);
		}

		private static object FormatArray(string format, object[] args)
		{
			return string.Format(format, args);
		}

		private static object ConcatText(string text, string tail)
		{
			return text + tail;
		}

		private static bool ContainsText(string text, string part)
		{
			return text != null && text.Contains(part);
		}

		private static string ToLowerText(string text)
		{
			return text == null ? null : text.ToLower();
		}

		private static int IndexOfText(string text, string part)
		{
			return text.IndexOf(part, StringComparison.OrdinalIgnoreCase);
		}

		private static int LastIndexOfChar(string text, char c)
		{
			return text.LastIndexOf(c);
		}

		private static string SubstringFrom(string text, int index)
		{
			return text.Substring(index);
		}

		private static int GetStringLength(string text)
		{
			return text.Length;
		}

		private static bool TextEquals(string text, string other)
		{
			return string.Equals(text, other);
		}

		private static bool IsEmptyText(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		private static int CompareTextIgnoreCase(string text, string other, bool ignoreCase)
		{
			return string.Compare(text, other, ignoreCase);
		}

		#endregion

		#region Clipboard, files and time

		private static bool ClipboardHasText()
		{
			return Clipboard.ContainsText();
		}

		private static object GetClipboardText()
		{
			return Clipboard.GetText();
		}

		private static void SetClipboardData(string text)
		{
			Clipboard.SetText(text);
		}

		private static string GetPathPart(string path)
		{
			return Path.GetFileName(path);
		}

		private static object GetFileExtension(string path)
		{
			return Path.GetExtension(path);
		}

		private static DateTime GetFileCreationTime(string path)
		{
			return File.GetCreationTime(path);
		}

		private static DateTime GetNow()
		{
			return DateTime.Now;
		}

		private static TimeSpan TimeSpanFromSeconds(double seconds)
		{
			return TimeSpan.FromSeconds(Math.Round(seconds));
		}

		private static object GetCommandLineArgs()
		{
			return Program.CommandLine ?? Environment.GetCommandLineArgs();
		}

		private static void StartProcess(ProcessStartInfo startInfo)
		{
			try
			{
				Process.Start(startInfo);
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message);
			}
		}

		private string GetOutputFolder()
		{
			return GetProvider().GetString(Defs.PN.OutputFolder.ToString());
		}

		#endregion

		#region Controls and forms

		private static int GetComboBoxValue(ComboBox comboBox)
		{
			return comboBox.SelectedIndex;
		}

		private static void SetControlCursor(Control control, Cursor cursor)
		{
			control.Cursor = cursor;
		}

		private static Cursor GetWaitCursor()
		{
			return Cursors.WaitCursor;
		}

		private static Cursor GetDefaultCursor()
		{
			return Cursors.Default;
		}

		private static bool IsControlFocused(Control control)
		{
			return control.Focused;
		}

		private static bool IsControlEnabled(Control control)
		{
			return control.Enabled;
		}

		private static bool IsFormActive(Form form)
		{
			return Form.ActiveForm == form;
		}

		private static bool IsFormAvailable(Form form)
		{
			return form != null && !form.IsDisposed;
		}

		private static bool IsFormOpen(Form form)
		{
			return IsFormAvailable(form) && form.Visible;
		}

		private static void UpdateControl(Control control)
		{
			control.Refresh();
		}

		private static void DisposeComponent(IDisposable component)
		{
			component.Dispose();
		}

		private static void SetTimerEnabled(System.Windows.Forms.Timer timer, bool enabled)
		{
			timer.Enabled = enabled;
		}

		private static void ProcessPendingEvents()
		{
			Application.DoEvents();
		}

		private static Rectangle GetScreenBounds(Point location)
		{
			return Screen.FromPoint(location).WorkingArea;
		}

		private static void LoadPicture(PictureBox pictureBox, string url)
		{
			try
			{
				pictureBox.Load(url);
			}
			catch (Exception)
			{
			}
		}

		private static object GetPictureImage(PictureBox pictureBox)
		{
			return pictureBox.Image;
		}

		private static void SignalEventHandle(EventWaitHandle handle)
		{
			handle.Set();
		}

		/// <summary>
		/// Shows a message; a name of the main window's resources shows the text it names.
		/// </summary>
		private void ShowMessage(string text)
		{
			string message = new ComponentResourceManager(typeof(Main)).GetString(text);
			MessageBoxEx.Show(this, message ?? text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		private void OnSecondaryButtonClick(object sender, EventArgs e)
		{
			ShowSubscriptionOffer();
		}

		#endregion

		#region Items

		private static int GetDliCount(IList<DliItem> items)
		{
			return items.Count;
		}

		private static int GetItemCount(IList<DliItem> items)
		{
			return items.Count;
		}

		private static int GetVideoFileInfoCount(IList<YoutubeRelatedTypes.VideoFileInfo> files)
		{
			return files.Count;
		}

		private static void ClearDliItems(IList<DliItem> items)
		{
			items.Clear();
		}

		private IList<DliItem> GetDLIs()
		{
			return new List<DliItem>(itemView.Items);
		}

		private Preset SelectedPreset()
		{
			return presetComboBox.SelectedItem as Preset;
		}

		private void SetPresetComboItems(object[] items)
		{
			presetComboBox.Items.Clear();
			presetComboBox.Items.AddRange(items);
		}

		/// <summary>
		/// Fills the category box with the categories of the presets.
		/// </summary>
		private void vgoMAhte2()
		{
			categoryComboBox.Items.Clear();
			categoryComboBox.Items.AddRange(presetCollection.Categories);
		}

		/// <summary>
		/// Shows the items of the history that the store has loaded, oldest at the bottom.
		/// </summary>
		private void DqXDHlu1M9()
		{
			foreach (DliItem item in itemList.Items)
			{
				itemView.Items.Insert(item);
			}
			itemList.SetCurrentItem(itemList.Items.Count == 0 ? null : itemList.Items[itemList.Items.Count - 1]);
		}

		/// <summary>
		/// Selects the first item whose title holds the text of the search box.
		/// </summary>
		private void UpdateSearchResults()
		{
			string text = outputFolderTextBox.Text;
			if (IsEmptyText(text))
			{
				return;
			}
			foreach (DliItem item in itemView.Items)
			{
				if (item.Title != null && IndexOfText(item.Title, text) >= 0)
				{
					itemView.SelectItem(item);
					itemView.Position = itemView.Items.IndexOf(item);
					return;
				}
			}
		}

		private void RefreshTaskItem(DliItem item)
		{
			ChangedProgress(item);
			itemView.Refresh();
		}

		private void UpdateItemControls(DliItem item)
		{
			if (itemView.SelectedItems.Contains(item))
			{
				RefreshSelectionState();
			}
		}

		private void UpdateUI(DliItem item)
		{
			itemView.Refresh();
		}

		private void OnItemCancelled(DliItem item)
		{
			queuedItems.Remove(item);
			UpdateProgress(false);
		}

		private void OnErrorActionTaken()
		{
			ShowMessage(StringResources.VerificationCodeShallBeEnteredInTheBrowser);
		}

		private void CheckClipboard()
		{
			AutoPasteClipboardUrls();
		}

		/// <summary>
		/// Saves the history when it is kept, else empties its folder.
		/// </summary>
		private void ReleaseViewResources()
		{
			if (GetProvider().GetBool(PN.SaveHistory.ToString()))
			{
				itemList.SaveToXml();
			}
			else
			{
				itemList.EmptyOutputFolder();
			}
		}

		#endregion

		#region Links

		private bool CheckHttpUrl(CVideoDownloaderClass downloader, string url)
		{
			URLType type = downloader.ParseUrlType(url);
			return type == URLType.VideoInPlaylist || IsSupportedUrlType(type);
		}

		private static URLType GetUrlType(CVideoDownloaderClass downloader, string url)
		{
			return downloader.ParseUrlType(url);
		}

		private object ExpandYouTubeUrl(CVideoDownloaderClass downloader, string url)
		{
			return TrimUrlSegments(url, 2);
		}

		#endregion

		#region Music recognition

		private static RockIdCallbackHelper CreateRockIdCallback(RockIdCallbackHelper.ErrorDelegate onError, RockIdCallbackHelper.FinishDelegate onFinish)
		{
			return new RockIdCallbackHelper(onError, onFinish);
		}

		private static void AnalyzeWithRockId(RockIdHelper helper, string fileName, RockIdCallbackHelper callback, DictHelper result)
		{
			helper.Analyze(fileName, callback, result);
		}

		private static void ClearDictHelper(DictHelper dict)
		{
			dict.Clear();
		}

		private static string FindDictEntry(DictHelper dict, string name)
		{
			return dict.Find(name);
		}

		private static object GetEntryValue(string value)
		{
			return value;
		}

		#endregion
	}
}
