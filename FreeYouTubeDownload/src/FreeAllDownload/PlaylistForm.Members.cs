using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.Controls;
using AlnoZa.Utils;
using App.Presets;
using DliItemSorting;

namespace FreeAllDownload
{
	public delegate void VoidStringDelegate(string text);

	/// <summary>
	/// The playlist dialog: the videos of a playlist item, to check or uncheck, sort, search and give a format.
	/// Every change is told to Main at once through the events below.
	/// </summary>
	public partial class PlaylistForm : LocalizableForm
	{
		/// <summary>
		/// An action on the playlist item; <paramref name="id"/> is the video's id, or 0 for the whole playlist.
		/// </summary>
		public delegate void TaskActionClickDelegate(DliItem item, ulong id);

		public event TaskActionClickDelegate ReloadActionClick;

		public event TaskActionClickDelegate PauseActionClick;

		public event TaskActionClickDelegate ResumeActionClick;

		public event TaskActionClickDelegate StopActionClick;

		public event TaskActionClickDelegate CancelActionClick;

		public event TaskActionClickDelegate LearnMoreActionClick;

		/// <summary>
		/// Raised with a video's id when that video's format changes.
		/// </summary>
		public event TaskActionClickDelegate ChangeFilesToDownloadSettings;

		/// <summary>
		/// Raised with id 0 while the videos' files are not known yet.
		/// </summary>
		public event TaskActionClickDelegate DownloadRulesChanged;

		/// <summary>
		/// Asks Main to add a video's link to the main list.
		/// </summary>
		public event VoidStringDelegate RedownloadActionClick;

		private IContainer components;
		private Label summaryLabel;
		private Panel bottomPanel;
		private PictureBox iconPictureBox;
		private Label separatorLabel;
		private TextBox searchTextBox;
		private Button okButton;
		private Button cancelButton;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem copyTitlesMenuItem;
		private ToolStripMenuItem copyLinksMenuItem;
		private ToolStripMenuItem openLinksMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem sortMenuItem;
		private ToolStripMenuItem sortByOrderMenuItem;
		private ToolStripMenuItem sortByTitleMenuItem;
		private ToolStripMenuItem sortByDurationMenuItem;
		private ToolStripMenuItem sortBySizeMenuItem;
		private ToolStripMenuItem sortByUploadDateMenuItem;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem addToMainListMenuItem;
		private ToolStripMenuItem removeMenuItem;
		private ToolStripMenuItem removeAllMenuItem;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem showInFolderMenuItem;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripMenuItem checkAllMenuItem;
		private ToolStripMenuItem uncheckAllMenuItem;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripMenuItem checkSelectedMenuItem;
		private ToolStripMenuItem uncheckSelectedMenuItem;
		private ToolStripMenuItem invertChecksMenuItem;
		private Label infoLabel;
		private ComboBox formatBox;
		private Button checkAllButton;
		private Button uncheckAllButton;
		private Label formatLabel;
		private Label hintLabel;
		private Timer refreshTimer;
		private DliView itemView;

		/// <summary>
		/// May be null; every read checks for that.
		/// </summary>
		private readonly PropsProvider propsProvider;

		/// <summary>
		/// The presets the format box offers (all of them, or those the videos can give once their files are known).
		/// </summary>
		private readonly List<Preset> PlaylistFormatsArr = new List<Preset>();

		/// <summary>
		/// The playlist shown; its UserData is the DliItemInfo read through SelectedInfo.
		/// ShowDialog sets it before anything reads it.
		/// </summary>
		private DliItem currentItem;
		private List<Preset> presetList;
		private string targetDrive;
		/// <summary>
		/// True while the videos' files are not known; set in ShowDialog and cleared by
		/// OnPlaylistMediaInfoDownloaded.
		/// </summary>
		private bool isUpdating;
		private FormatsForm formatsDialog;

		public PlaylistForm(PropsProvider provider)
		{
			propsProvider = provider;
			InitializeComponent();
		}

		/// <summary>
		/// Plain text rows, for screen readers.
		/// </summary>
		public bool Blind
		{
			get { return itemView.Blind; }
			set { itemView.Blind = value; }
		}

		/// <summary>
		/// Null when the playlist's UserData is not a DliItemInfo.
		/// </summary>
		private DliItemInfo SelectedInfo
		{
			get { return currentItem.UserData as DliItemInfo; }
		}

		/// <summary>
		/// Shows the videos of the playlist <paramref name="item"/>; the free space shown is that of
		/// <paramref name="outputFolder"/>'s drive, the formats offered are <paramref name="presets"/>.
		/// </summary>
		public DialogResult ShowDialog(DliItem item, string outputFolder, List<Preset> presets)
		{
			currentItem = item;
			targetDrive = outputFolder;
			presetList = presets;
			// The count of SubItems is read throughout, so a missing list becomes an empty one.
			if (SelectedInfo.SubItems == null)
			{
				SelectedInfo.SubItems = new List<DliItem>();
			}
			isUpdating = !SelectedInfo.ItemsReadyToDownload;
			return ShowDialog();
		}

		/// <summary>
		/// Main has the files of every video now: the list and the formats are filled again.
		/// </summary>
		public void OnPlaylistMediaInfoDownloaded()
		{
			isUpdating = false;
			// The rebuild runs on the next timer tick.
			refreshTimer.Enabled = true;
		}

		/// <summary>
		/// Shows how many videos are checked, and their length and size.
		/// </summary>
		public void UpdateVideosInfo()
		{
			List<DliItem> checkedItems = SelectedInfo.CheckedSubItems;
			infoLabel.Text = string.Format(StringResources.PlaylistVideosInfo, checkedItems.Count, SelectedInfo.SubItems.Count,
				ToTimeSpan(SelectedInfo.SelectedVideosDuration), DownloadItemHelper.FormatFileSize(SelectedInfo.SelectedVideosSize, isUpdating));
		}

		public void UpdateFreeSpaceInfo()
		{
			summaryLabel.Text = string.Format(StringResources.PlaylistSummary, SelectedInfo.SubItems.Count, GetFreeSpaceText());
		}

		/// <summary>
		/// The formats dialog, when it shows the video <paramref name="itemId"/> of this playlist, lets no file be chosen now.
		/// </summary>
		public void DisableFormats(ulong taskId, ulong itemId)
		{
			// Acts only while the dialog is open and showing this playlist.
			if (formatsDialog != null && !formatsDialog.IsDisposed && SelectedInfo.Id == taskId)
			{
				formatsDialog.DisableRadioButtons(itemId);
			}
		}

		/// <summary>
		/// A video that is done (completed or failed) can no longer be checked.
		/// </summary>
		public void DisableVideoItem(DliItem item)
		{
			item.Enabled = false;
			itemView.Refresh();
		}

		public void ChangeItemStateToFailed(DliItem item)
		{
			item.Checked = false;
			item.Enabled = false;
			itemView.Refresh();
			UpdateVideosInfo();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void OnFormShown(object sender, EventArgs e)
		{
			// The list is first filled on the timer's tick, so the window appears before a long
			// fill.
			refreshTimer.Enabled = true;
		}

		private void OnFormActivated(object sender, EventArgs e)
		{
			itemView.NotifyParentEvent(DliView.ParentEvent.Activated);
		}

		private void OnFormResize(object sender, EventArgs e)
		{
			AdjustFormatLabelPosition();
		}

		private bool IsItemActive(DliItem item)
		{
			return DownloadItemHelper.IsItemActive(item);
		}

		private bool IsItemStarted(DliItem item)
		{
			return DownloadItemHelper.IsItemActive(item);
		}

		private bool ConfirmQuestion(IWin32Window owner, string question)
		{
			return DownloadItemHelper.AskYesNo(owner, question);
		}

		private bool ShowQuestion(string question)
		{
			return DownloadItemHelper.AskYesNo(this, question);
		}

		private static TimeSpan ToTimeSpan(double seconds)
		{
			// Rounded to whole seconds: 125.6 shows as 00:02:06.
			return TimeSpan.FromSeconds(Math.Round(seconds));
		}

		private static string FormatVideoFormatName(Preset preset)
		{
			return preset.Name;
		}

		/// <summary>
		/// Sorts the playlist's videos (the order they are downloaded in) by a key of <see cref="DliItemComparer"/>:
		/// 0 playlist order, 1 title, 2 duration, 3 size, 4 upload date; the menu checks the key.
		/// </summary>
		private void SortItems(int stage)
		{
			DliItemComparer comparer = new DliItemComparer();
			comparer.Stage = stage;
			// OrderBy is stable, so videos equal on the key keep their previous order. The list is
			// refilled in place, so the DliItemInfo keeps the same list object.
			List<DliItem> sorted = SelectedInfo.SubItems.OrderBy(item => item, comparer).ToList();
			SelectedInfo.SubItems.Clear();
			SelectedInfo.SubItems.AddRange(sorted);

			ToolStripMenuItem[] menuItems = { sortByOrderMenuItem, sortByTitleMenuItem, sortByDurationMenuItem, sortBySizeMenuItem, sortByUploadDateMenuItem };
			for (int i = 0; i < menuItems.Length; i++)
			{
				menuItems[i].Checked = i == stage;
			}
			// The view is rebuilt through the current search.
			UpdateSearchResults();
		}

		/// <summary>
		/// Lists the videos whose title holds the search text (all of them when it is empty).
		/// </summary>
		private void UpdateSearchResults()
		{
			string text = searchTextBox.Text.Trim();
			// One redraw after the whole list, not one per row.
			itemView.RefreshUpdateOnItemCountChanged = false;
			itemView.Items.Clear();
			foreach (DliItem item in SelectedInfo.SubItems)
			{
				// Case is ignored under the current culture; a null title counts as empty.
				if (text.Length == 0 || (item.Title ?? string.Empty).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					itemView.Items.Add(item);
				}
			}
			itemView.RefreshUpdateOnItemCountChanged = true;
			itemView.Refresh(true);
		}

		/// <summary>
		/// Tells how many videos the search finds (nothing while the search box is empty).
		/// </summary>
		private void UpdateSearchHint(TextBox box)
		{
			// Counts the rows in the view, so UpdateSearchResults must run first.
			hintLabel.Text = box.Text.Trim().Length == 0
				? string.Empty
				: string.Format(StringResources.PlaylistSearchFound, itemView.Items.Count, SelectedInfo.SubItems.Count);
		}

		/// <summary>
		/// Once the files of the videos are known, the format box offers the presets they can give: those of a site
		/// format that a listed video has, and those of other formats (made by conversion).
		/// </summary>
		private void AddItemsIfReadyToDownload()
		{
			// The chosen preset is read from presetList before the lists are emptied, then looked
			// up among those kept. If it was dropped, the first entry is chosen: a default of 3
			// whose preset is dropped selects 0.
			int defaultIndex = SelectedInfo.DefaultFormatForPlaylist;
			Preset chosen = defaultIndex >= 0 && defaultIndex < presetList.Count ? presetList[defaultIndex] : null;
			formatBox.Items.Clear();
			PlaylistFormatsArr.Clear();
			foreach (Preset preset in presetList)
			{
				if (CanGiveFormat(preset))
				{
					PlaylistFormatsArr.Add(preset);
					formatBox.Items.Add(new ComboBoxItem<Preset>(preset, FormatVideoFormatName(preset)));
				}
			}
			if (PlaylistFormatsArr.Count > 0)
			{
				formatBox.SelectedIndex = Math.Max(0, PlaylistFormatsArr.IndexOf(chosen));
			}
		}

		/// <summary>
		/// The list changed: the formats follow the videos left.
		/// </summary>
		private void UpdateReadyItems()
		{
			AddItemsIfReadyToDownload();
		}

		private bool CanGiveFormat(Preset preset)
		{
			// A preset whose extension maps to no site format is always offered.
			AlnoZa.GarreVik.WebMediaFormatType format = YoutubeRelatedTypes.GetFormatByExt(preset.Extension);
			if (format == AlnoZa.GarreVik.WebMediaFormatType.MEDIA_FORMAT_TYPE_UNKNOWN)
			{
				return true;
			}
			// Only rows in the view count, so the search filter also narrows the formats.
			foreach (DliItem item in itemView.Items)
			{
				DliItemInfo info;
				if (DownloadItemHelper.TryGetItemInfo(item, out info) && info.ItemFiles != null
					&& info.ItemFiles.Exists(file => file.VideoFormat == format))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An entry of the format box: a value shown under a text.
		/// </summary>
		private class ComboBoxItem<T>
		{
			private readonly string text;

			public ComboBoxItem(T value, string text)
			{
				Value = value;
				this.text = text;
			}

			public T Value { get; }

			/// <summary>
			/// The combo box shows an entry by its ToString.
			/// </summary>
			public override string ToString()
			{
				return text;
			}
		}
	}
}
