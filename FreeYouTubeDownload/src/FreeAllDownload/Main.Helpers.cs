/*
 * Thin wrappers over WinForms, string, clipboard, path and process calls sit here beside the main
 * window's item, preset, history and output-name logic. Settings are read through GetProvider() by
 * key name, and the shared fields itemView, history, presetComboBox, categoryComboBox and tagsForm
 * are read and changed in place. The name of an output file is built in two steps: GetItemFileName
 * asks FormatFilesForContentDownloading for the base name, falls back to the item's title when
 * that is empty, then adds an extension. SetItemOutputFolder writes the chosen folder both to the
 * item's info and to its download task's settings.
 */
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
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.PresetEditor;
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

		private ToolStripItemCollection GetDropDownItems(ToolStripMenuItem menuItem)
		{
			return menuItem.DropDownItems;
		}

		private void ClearToolStripItems(ToolStripItemCollection items)
		{
			items.Clear();
		}

		private void AddToolStripItem(ToolStripItemCollection items, ToolStripItem item)
		{
			items.Add(item);
		}

		private int GetArrangedCount(ToolStripItemCollection items)
		{
			return items.Count;
		}

		private void AddToolStripClick(ToolStripItem item, EventHandler handler)
		{
			item.Click += handler;
		}

		private void SetToolStripEnabled(ToolStripItem item, bool enabled)
		{
			item.Enabled = enabled;
		}

		private bool IsToolStripEnabled(ToolStripItem item)
		{
			return item.Enabled;
		}

		private void SetToolStripVisible(ToolStripItem item, bool visible)
		{
			item.Visible = visible;
		}

		private void SetToolStripText(ToolStripItem item, string text)
		{
			item.Text = text;
		}

		private void SetToolStripTag(ToolStripItem item, object tag)
		{
			item.Tag = tag;
		}

		private object GetToolStripTag(ToolStripItem item)
		{
			// A null item gives a null tag instead of throwing.
			return item == null ? null : item.Tag;
		}

		#endregion

		#region Texts

		private string GetConfirmText()
		{
			return StringResources.Confirm;
		}

		private string GetDontAskAgainText()
		{
			return StringResources.DontAskAgain;
		}

		private string GetVideoText()
		{
			return StringResources.Video;
		}

		private string GetVideoAlreadyInListText()
		{
			return StringResources.VideoAlreadyInList;
		}

		private string GetWarningText()
		{
			return StringResources.Warning;
		}

		private string GetDisabledCookiesText()
		{
			return StringResources.DisabledCookies;
		}

		private string GetPlayDownloadedVideoText()
		{
			return StringResources.PlayDownloadedVideo;
		}

		private string GetPlayDownloadedAudioText()
		{
			return StringResources.PlayDownloadedAudio;
		}

		private string GetErrorPromptText()
		{
			return StringResources.ErrorPromptText;
		}

		private string GetErrorPromptCaption()
		{
			return CommonData.Information;
		}

		private string GetExceptionMessage(Exception ex)
		{
			return ex.Message;
		}

		private static object FormatText(string format, params object[] args)
		{
			return string.Format(format, args);
		}

		private object FormatArray(string format, object[] args)
		{
			return string.Format(format, args);
		}

		private object ConcatText(string text, string tail)
		{
			return text + tail;
		}

		/// <summary>
		/// Null text gives false instead of throwing.
		/// </summary>
		private static bool ContainsText(string text, string part)
		{
			return text != null && text.Contains(part);
		}

		private static string ToLowerText(string text)
		{
			// Null passes through; other text is lowercased by the current culture's rules.
			return text == null ? null : text.ToLower();
		}

		private int IndexOfText(string text, string part)
		{
			// Case is ignored by ordinal rules, so "ABC" in "xabcx" is found at 1; a missing part
			// gives -1.
			return text.IndexOf(part, StringComparison.OrdinalIgnoreCase);
		}

		private int LastIndexOfChar(string text, char c)
		{
			return text.LastIndexOf(c);
		}

		private string SubstringFrom(string text, int index)
		{
			return text.Substring(index);
		}

		private int GetStringLength(string text)
		{
			return text.Length;
		}

		private bool TextEquals(string text, string other)
		{
			return string.Equals(text, other);
		}

		private bool IsEmptyText(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		private int CompareTextIgnoreCase(string text, string other, bool ignoreCase)
		{
			// Negative, zero or positive as string.Compare returns; with ignoreCase false, "a" and
			// "A" differ.
			return string.Compare(text, other, ignoreCase);
		}

		#endregion

		#region Clipboard, files and time

		private bool ClipboardHasText()
		{
			return Clipboard.ContainsText();
		}

		private object GetClipboardText()
		{
			return Clipboard.GetText();
		}

		private void SetClipboardData(string text)
		{
			Clipboard.SetText(text);
		}

		private string GetPathPart(string path)
		{
			return Path.GetFileName(path);
		}

		private object GetFileExtension(string path)
		{
			return Path.GetExtension(path);
		}

		private DateTime GetFileCreationTime(string path)
		{
			return File.GetCreationTime(path);
		}

		private DateTime GetNow()
		{
			return DateTime.Now;
		}

		private TimeSpan TimeSpanFromSeconds(double seconds)
		{
			// Math.Round rounds halves to even, so 2.5 seconds gives 2 s and 3.5 gives 4 s; 2.4
			// gives 2 s.
			return TimeSpan.FromSeconds(Math.Round(seconds));
		}

		private object GetCommandLineArgs()
		{
			// Program.CommandLine is used whenever it is not null; otherwise the process arguments
			// are returned, whose first element is the executable's path.
			return Program.CommandLine ?? Environment.GetCommandLineArgs();
		}

		private void StartProcess(ProcessStartInfo startInfo)
		{
			// A start that fails is logged and swallowed, so the caller goes on as if nothing
			// happened.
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

		private int GetComboBoxValue(ComboBox comboBox)
		{
			return comboBox.SelectedIndex;
		}

		private void SetControlCursor(Control control, Cursor cursor)
		{
			control.Cursor = cursor;
		}

		private Cursor GetWaitCursor()
		{
			return Cursors.WaitCursor;
		}

		private Cursor GetDefaultCursor()
		{
			return Cursors.Default;
		}

		private bool IsControlFocused(Control control)
		{
			return control.Focused;
		}

		private bool IsControlEnabled(Control control)
		{
			return control.Enabled;
		}

		private bool IsFormActive(Form form)
		{
			// Form.ActiveForm is null while another application has focus, so this is false then.
			return Form.ActiveForm == form;
		}

		private bool IsFormAvailable(Form form)
		{
			// A disposed form counts as unavailable, so callers such as GetTagsForm build a new
			// one.
			return form != null && !form.IsDisposed;
		}

		private bool IsFormOpen(Form form)
		{
			return IsFormAvailable(form) && form.Visible;
		}

		private void UpdateControl(Control control)
		{
			control.Refresh();
		}

		private void DisposeComponent(IDisposable component)
		{
			component.Dispose();
		}

		private void SetTimerEnabled(System.Windows.Forms.Timer timer, bool enabled)
		{
			timer.Enabled = enabled;
		}

		private void ProcessPendingEvents()
		{
			// Queued messages, user input included, are handled here, so event handlers can run
			// again before the caller continues.
			Application.DoEvents();
		}

		private Rectangle GetScreenBounds(Point location)
		{
			return Screen.FromPoint(location).WorkingArea;
		}

		private void LoadPicture(PictureBox pictureBox, string url)
		{
			try
			{
				// Load errors are ignored, and the picture box keeps whatever image it had.
				pictureBox.Load(url);
			}
			catch (Exception)
			{
			}
		}

		private object GetPictureImage(PictureBox pictureBox)
		{
			return pictureBox.Image;
		}

		private void SignalEventHandle(EventWaitHandle handle)
		{
			handle.Set();
		}

		/// <summary>
		/// Shows a message; a name of the main window's resources shows the text it names.
		/// </summary>
		private void ShowMessage(string text)
		{
			// GetString gives null when the resources hold no entry by that name, and then the
			// text itself is shown.
			string message = new ComponentResourceManager(typeof(Main)).GetString(text);
			MessageBoxEx.Show(this, message ?? text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		private void OnSecondaryButtonClick(object sender, EventArgs e)
		{
			ShowSubscriptionOffer();
		}

		#endregion

		#region Items

		private int GetDliCount(IList<DliItem> items)
		{
			return items.Count;
		}

		private int GetItemCount(IList<DliItem> items)
		{
			return items.Count;
		}

		private int GetVideoFileInfoCount(IList<YoutubeRelatedTypes.VideoFileInfo> files)
		{
			return files.Count;
		}

		private void ClearDliItems(IList<DliItem> items)
		{
			items.Clear();
		}

		private IList<DliItem> GetDLIs()
		{
			// A new list is filled from the view, so adding or removing in the result leaves the
			// view unchanged.
			return new List<DliItem>(itemView.Items);
		}

		private Preset SelectedPreset()
		{
			// Null when nothing is selected or the selected item is not a Preset.
			return presetComboBox.SelectedItem as Preset;
		}

		private void SetPresetComboItems(object[] items)
		{
			// DisplayMember is set first so each added preset is shown by its Name.
			presetComboBox.DisplayMember = "Name";
			presetComboBox.Items.Clear();
			presetComboBox.Items.AddRange(items);
		}

		/// <summary>
		/// Fills the category box with the categories of the presets; the selected category stays selected.
		/// </summary>
		private void FillCategoryComboBox()
		{
			int selected = categoryComboBox.SelectedIndex;
			categoryComboBox.Items.Clear();
			categoryComboBox.Items.AddRange(presetCollection.Categories);
			// The old index is kept but cut to the new last index: index 4 with three categories
			// becomes 2; with no categories it becomes -1, and -1 stays -1.
			categoryComboBox.SelectedIndex = Math.Min(selected, categoryComboBox.Items.Count - 1);
		}

		/// <summary>
		/// Shows the items of the history that the store has loaded, oldest at the bottom.
		/// </summary>
		private void ShowHistoryItems()
		{
			foreach (DliItem item in history.Items)
			{
				itemView.Items.Insert(item);
			}
			UpdateHintAndUrlState();
			// The last history item becomes the current one; an empty history sets none.
			history.SetCurrentItem(history.Items.Count == 0 ? null : history.Items[history.Items.Count - 1]);
		}

		/// <summary>
		/// Selects the first item whose title holds the text of the search box.
		/// </summary>
		private void UpdateSearchResults()
		{
			string text = searchTextBox.Text;
			// An empty search text leaves the selection as it is.
			if (IsEmptyText(text))
			{
				return;
			}
			foreach (DliItem item in itemView.Items)
			{
				// Items without a title are skipped; the first match in view order wins, compared
				// without case.
				if (item.Title != null && IndexOfText(item.Title, text) >= 0)
				{
					itemView.SelectItem(item);
					// Position is moved to the match as well, so the view goes to the selected
					// item.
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
			// Selection-dependent state is rebuilt only when the changed item is among the
			// selected ones.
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
			// The item leaves the queue before progress is recomputed, so it no longer counts.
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
			// When SaveHistory is off, the history's data folder is emptied instead, so history
			// saved earlier is lost.
			if (GetProvider().GetBool(PN.SaveHistory.ToString()))
			{
				history.SaveToXml();
			}
			else
			{
				history.EmptyDataFolder();
			}
		}

		#endregion

		#region Dialogs

		private OptionsForm CreateOptionsForm()
		{
			OptionsForm form = new OptionsForm(this);
			// The options form's video format list is filled from the presets of category 0.
			form.FillVideoPresets(GetPresetsForCategory(0));
			return form;
		}

		private TagsForm GetTagsForm()
		{
			// Created on first use and again after the previous form was disposed; otherwise the
			// same form is reused.
			if (!IsFormAvailable(tagsForm))
			{
				tagsForm = new TagsForm();
			}
			return tagsForm;
		}

		private TDownloadStatistics GetDownloadStatistics()
		{
			return downloadEngine.GetDownloadStatistics();
		}

		private object GetCapabilityPN(PresetEditor editor)
		{
			return editor.CapabilityPN;
		}

		private void InitPresetEditor(PresetEditor editor, PresetCollection presets)
		{
			editor.Presets = presets;
		}

		private object FetchPresetCollection(PresetEditor editor)
		{
			return editor.Presets;
		}

		private void InitializeTexts()
		{
			Text = GetProvider().GetString(Defs.PN.AppTitle.ToString());
		}

		#endregion

		#region Output files

		/// <summary>
		/// The name of an item's output file without folder and extension, by the naming options: prefix, title,
		/// upload and download dates and postfix, joined by the separator; empty gives the title.
		/// </summary>
		private string FormatFilesForContentDownloading(DliItem item)
		{
			PropsProvider provider = GetProvider();
			DliItemInfo info = item.UserData as DliItemInfo;
			List<string> parts = new List<string>();
			// Parts go in this order: prefix, title, upload date, download date, postfix; unset
			// parts are dropped at the RemoveAll below.
			parts.Add(provider.GetString(Defs.PN.NamePrefix.ToString()));
			if (provider.GetBool(Defs.PN.IncludeOriginalFileName.ToString()))
			{
				parts.Add(item.Title);
			}
			// DateTime.MinValue marks an unknown upload date, which is left out.
			if (provider.GetBool(Defs.PN.IncludeUploadDate.ToString()) && info != null && info.UploadDate != DateTime.MinValue)
			{
				parts.Add(info.UploadDate.ToString("yyyy-MM-dd"));
			}
			if (provider.GetBool(Defs.PN.IncludeDownloadDate.ToString()))
			{
				parts.Add(GetNow().ToString("yyyy-MM-dd"));
			}
			parts.Add(provider.GetString(Defs.PN.NamePostfix.ToString()));
			parts.RemoveAll(IsEmptyText);
			int separator = provider.GetInt(Defs.PN.SeparatorIndex.ToString());
			// The separator index picks one character of " _-." and values outside 0..3 pick the
			// space; with index 1, prefix "My", title "Song" and no dates or postfix, the name is
			// "My_Song".
			string name = string.Join(" _-.".Substring(separator >= 0 && separator < 4 ? separator : 0, 1), parts);
			// Nothing to join gives an empty string; GetItemFileName then uses the title instead.
			return IsEmptyText(name) ? string.Empty : FileUtils.MakeSafeName(name);
		}

		/// <summary>
		/// The name of the file an item gives in the output folder: converted, the preset's extension, else its file's.
		/// </summary>
		private string GetItemFileName(DliItem item)
		{
			DliItemInfo info = item.UserData as DliItemInfo;
			string name = FormatFilesForContentDownloading(item);
			if (IsEmptyText(name))
			{
				// A null title gives an empty name here.
				name = FileUtils.MakeSafeName(item.Title ?? string.Empty);
			}
			// With a supported program and a selected preset, the preset's extension is used and
			// the item's format is not looked at.
			if (IsSupportedProgram() && SelectedPreset() != null)
			{
				return name + "." + SelectedPreset().Extension;
			}
			YoutubeRelatedTypes.VideoFileInfo file = info == null ? null : info.GetSelectedFormat();
			// The extension is the first space-separated word of the selected format's text,
			// lowercased: a format text "MP4 720p" gives name + ".mp4"; with no info or no
			// selected format the name has no extension.
			return file == null ? name : name + "." + file.ToString().Split(' ')[0].ToLowerInvariant();
		}

		/// <summary>
		/// Sets the folder of an item not downloaded yet; a playlist's videos go into a folder of its name there.
		/// </summary>
		private void SetItemOutputFolder(DliItem item, string folder)
		{
			ITask task;
			DliItemInfo info;
			// Completed items and items without a task are left unchanged.
			if (item.State == DliItem.ItemState.Completed || !TryGetTaskForItem(item, out task, out info))
			{
				return;
			}
			if (item.IsMultiItem)
			{
				// A playlist gets a subfolder named after its cleaned title, for example folder
				// "D" and title "Mix" give Path.Combine("D", "Mix").
				folder = Path.Combine(folder, FileUtils.MakeSafeName(item.Title ?? string.Empty));
			}
			info.OutputFolder = folder;
			// Downloaded and converted files both go to the same folder.
			task.SettingsSetter.SetProperty(PropertyType.OutputDirectoryForDownloadedFiles, folder);
			task.SettingsSetter.SetProperty(PropertyType.OutputDirectoryForConvertedFiles, folder);
		}

		#endregion

		#region Links

		private bool CheckHttpUrl(CVideoDownloaderClass downloader, string url)
		{
			URLType type = downloader.ParseUrlType(url);
			// A video inside a playlist is accepted even when IsSupportedUrlType would reject its
			// type.
			return type == URLType.VideoInPlaylist || IsSupportedUrlType(type);
		}

		private URLType GetUrlType(CVideoDownloaderClass downloader, string url)
		{
			return downloader.ParseUrlType(url);
		}

		private object ExpandYouTubeUrl(CVideoDownloaderClass downloader, string url)
		{
			return TrimUrlSegments(url, 2);
		}

		#endregion

		#region Music recognition

		private RockIdCallbackHelper CreateRockIdCallback(RockIdCallbackHelper.ErrorDelegate onError, RockIdCallbackHelper.FinishDelegate onFinish)
		{
			return new RockIdCallbackHelper(onError, onFinish);
		}

		private void AnalyzeWithRockId(RockIdHelper helper, string fileName, RockIdCallbackHelper callback, DictHelper result)
		{
			helper.Analyze(fileName, callback, result);
		}

		private void ClearDictHelper(DictHelper dict)
		{
			dict.Clear();
		}

		private string FindDictEntry(DictHelper dict, string name)
		{
			return dict.Find(name);
		}

		private object GetEntryValue(string value)
		{
			return value;
		}

		#endregion
	}
}
