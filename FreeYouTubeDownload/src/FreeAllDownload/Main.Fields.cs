/*
 * Declares the main window's state: limit and name constants; the download engine, history, preset
 * and converter objects; the dialogs it reuses; item lists; synchronisation objects; callback
 * delegates; counters and flags; and the designer's controls. The lists, dictionary, locks and
 * event are readonly, so each keeps one instance for the window's lifetime, and any code sharing
 * them always refers to the same object.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.AVConverter;
using AlnoZa.Controls;
using AlnoZa.GarreVik;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.PresetEditor;
using AlnoZa.RockIdHelper;
using AlnoZa.Utils;
using DliItemStorage;

namespace FreeAllDownload
{
	public partial class Main : DvsMain
	{
		/// <summary>
		/// Most download slots and threads per download the options allow.
		/// </summary>
		private const int contentDownloadSlots = 5;
		private const int threadsForContentDownload = 10;
		/// <summary>
		/// A String.Format pattern for numbered names: the number 3 yields "presetMenuItem3".
		/// </summary>
		private const string numberedNameFormat = "presetMenuItem{0}";
		private readonly string hintTextKey = "HintText";
		private readonly string supportTextKey = "SupportText";
		/// <summary>
		/// Fixed to MP4. Because it is const, the value is compiled into every place that reads it.
		/// </summary>
		private const WebMediaFormatType downloadMode = WebMediaFormatType.MEDIA_FORMAT_TYPE_MP4;

		private DownloadEngine downloadEngine;
		private DliController history;
		private PresetCollection presetCollection;
		private PlaylistForm playlistForm;
		private FormatsForm formatsForm;
		private TagsForm tagsForm;
		private PresetEditor presetEditor;
		private PropsProvider presetEditorProvider;
		private IAVConverter avConverter;
		private IMediaTagsWriter mediaTagsWriter;
		private string rCwenenhYZ;

		/// <summary>
		/// Readonly fixes each list instance, not its contents. Items can be added and removed, but
		/// a reference taken once is never replaced.
		/// </summary>
		private readonly List<DliItem> queuedItems = new List<DliItem>();
		private readonly List<DliItem> completedItems = new List<DliItem>();
		private readonly List<DliItem> failedItems = new List<DliItem>();
		/// <summary>
		/// Maps a ulong to an int. Dictionary.Add throws on a duplicate key, so setting a value
		/// through the indexer overwrites instead.
		/// </summary>
		private readonly Dictionary<ulong, int> loggedProgress = new Dictionary<ulong, int>();
		/// <summary>
		/// Plain objects that can serve as lock targets. Because they are distinct, locking one
		/// never blocks code that locks another.
		/// </summary>
		private readonly object syncLock = new object();
		private readonly object syncLock2 = new object();
		private readonly object addUrlsLock = new object();
		private readonly object workerToken = new object();
		/// <summary>
		/// Created non-signalled (false), so WaitOne blocks until Set is called, and the event
		/// stays set until Reset.
		/// </summary>
		private readonly ManualResetEvent completionEvent = new ManualResetEvent(false);

		/// <summary>
		/// Held in fields, so these delegates stay referenced for as long as the window is.
		/// </summary>
		private RockIdCallbackHelper.ErrorDelegate errorCallback;
		private RockIdCallbackHelper.FinishDelegate finishCallback;
		private RockIdCallbackHelper callbackHandle;

		/// <summary>
		/// True while a download started with Download or a row's Start runs.
		/// </summary>
		private bool isDownloadRunning;
		private bool isBackgroundMode;
		private bool isInitialized;
		private bool m_bShowOfferScreen;
		private int MaximizedModeLeft;
		private int lastProxyMode;
		/// <summary>
		/// Starts at 1, unlike the counters below it, which start at 0.
		/// </summary>
		private int enumerationIndex = 1;
		private int downloadedCount;
		private int convertedCount;
		private int processedItemCount;

		private IContainer components;
		private DataGridViewTextBoxColumn urlColumn2;
		private DataGridViewTextBoxColumn nameColumn2;
		private DataGridViewTextBoxColumn nameColumn;
		private DataGridViewTextBoxColumn fileTypeColumn;
		private DataGridViewTextBoxColumn languagesColumn;
		private DataGridViewTextBoxColumn urlColumn;
		private DataGridViewTextBoxColumn pathColumn;
		private ContextMenuStrip itemContextMenu;
		private ToolStripMenuItem menuPaste;
		private ToolStripSeparator separator1;
		private ToolStripMenuItem menuAddAgain;
		private ToolStripMenuItem menuPauseAll;
		private ToolStripMenuItem menuResumeAll;
		private ToolStripSeparator separator2;
		private ToolStripMenuItem menuCopyTitles;
		private ToolStripMenuItem menuCopyLinks;
		private ToolStripMenuItem menuOpenLink;
		private ToolStripSeparator separator3;
		private ToolStripMenuItem menuRemove;
		private ToolStripMenuItem menuRemoveAll;
		private ToolStripMenuItem menuRemoveHistory;
		private ToolStripSeparator separator4;
		private ToolStripMenuItem menuPresets;
		private ToolStripSeparator separator5;
		private ToolStripMenuItem menuShowInFolder;
		private ToolStripMenuItem menuPlay;
		private ToolStripSeparator separator6;
		private ToolStripMenuItem menuSaveLinks;
		private ToolStripMenuItem menuImport;
		private ToolStripSeparator separator7;
		private ToolStripMenuItem menuSampleTags;
		private ToolStripSeparator separator8;
		private ToolStripMenuItem menuChangeFolder;
		private ToolStripMenuItem menuStatistics;
		private ToolStripMenuItem menuRefresh;
		private ToolStripMenuItem menuCheckClipboard;
		private ToolStripMenuItem extraMenuItem;
		/// <summary>
		/// Written out in full because System.Threading, also imported, has its own Timer. This
		/// WinForms timer raises Tick on the UI thread.
		/// </summary>
		private System.Windows.Forms.Timer refreshTimer;
		private SaveFileDialog saveDialog;
		private OpenFileDialog openDialog;
		private ContextMenuStrip formContextMenu;
		private ToolStripMenuItem formPasteMenuItem;
		private ToolStripSeparator formMenuSeparator;
		private ToolStripMenuItem formImportMenuItem;
		private ToolTip toolTip;
		private PictureBox logoPictureBox;
		private Label statusLabel;
		private Button tagsButton;
		private Button editPresetButton;
		private Button stopButton;
		private ComboBox presetComboBox;
		private Button optionsButton;
		private Label categoryLabel;
		private TextBox searchTextBox;
		private Label searchLabel;
		private Button pasteButton;
		private Button downloadButton;
		private ComboBox categoryComboBox;
		private CheckBox autoDownloadCheckBox;
		private Label supportLabel;
		private Label formatLabel;
		private Label headerLabel;
		private HintPanel hintPanel;
		private DliView itemView;
		private IconButton mainButton;
		private IconButton secondaryButton;
	}
}
