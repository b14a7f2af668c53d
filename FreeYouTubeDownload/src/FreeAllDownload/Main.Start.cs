/*
 * The main window is built and shut down here. The constructor runs in a fixed order: designer
 * controls, default properties and the preset collection, activation and culture, the download
 * engine with its event handlers, the history store over the item view, then category and preset
 * selection and the download settings. Closing asks for confirmation first and releases resources
 * only when closing goes ahead.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.Utils;
using DliItemStorage;

namespace FreeAllDownload
{
	/// <summary>
	/// Start-up and closing of the main window.
	/// </summary>
	public partial class Main : DvsMain
	{
		public Main()
		{
			InitializeComponent();
			// isInitialized is true only while the constructor runs and is cleared at its end.
			isInitialized = true;

			propman.Add(App_Title_PN, "Free YouTube Download");
			propman.Add(App_TagsEditingEnabled_EN, "true");
			propman.Add(PresetEditor_PN, new AlnoZa.PresetEditor.PresetEditor());
			// Presets.xml is read from the data folder next to the assembly; the line below reads
			// Categories[0], so the file needs at least one category.
			presetCollection = PresetCollection.Load(Path.Combine(Path.GetDirectoryName(typeof(Main).Assembly.Location), "data", "Presets.xml"));
			propman.Add(LocalizedText.StringTable.GetString(8050), presetCollection.Categories[0]);
			SaveDefaultSettings();
			CheckActivation();
			ApplyCulture(GetProvider().GetString(Defs.PN.CurrentCulture.ToString()));
			ApplyLocalizedTexts();

			// The engine is created and all handlers attached before any download can be started.
			downloadEngine = new DownloadEngine();
			downloadEngine.DownloadUrlInfoEvent += OnDownloadUrlInfoReceived;
			downloadEngine.DownloadPlaylistInfoEvent += OnPlaylistInfoChanged;
			downloadEngine.DownloadPlaylistItemInfoEvent += OnPlaylistItemInfoChanged;
			downloadEngine.DownloadPlaylistItemContentEvent += OnPlaylistItemContentChanged;
			downloadEngine.DownloadFileContentEvent += HandleDownloadFileContent;
			downloadEngine.ConvertFileEvent += HandleConvertFile;
			downloadEngine.ConvertPlaylistItemFilesEvent += HandleConvertPlaylistItemFiles;
			downloadEngine.CompleteTaskEvent += OnTaskComplete;
			downloadEngine.FullCompleteEvent += OnAllDownloadsComplete;

			// History is kept in a folder named by Id under the user's application data folder.
			history = new DliController(itemView.Items, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Id));
			itemView.Blind = GetProvider().GetBool(PN.NonVisualAccessSupport.ToString());

			FillCategoryComboBox();
			int category = GetProvider().GetInt(Defs.PN.LastCategoryIndex.ToString());
			// A saved index outside the list falls back to category 0.
			categoryComboBox.SelectedIndex = category >= 0 && category < categoryComboBox.Items.Count ? category : 0;
			LoadPresetSelection(categoryComboBox.SelectedIndex);
			ApplyDownloadSettings();
			UpdateAutoDownloadCheckState();
			isInitialized = false;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!ConfirmCloseWhileDownloading())
			{
				// Cancelling here leaves the window open and releases nothing.
				e.Cancel = true;
				return;
			}
			// Resources are released before the base class raises the closing event.
			ReleaseResources();
			base.OnFormClosing(e);
		}
	}
}
