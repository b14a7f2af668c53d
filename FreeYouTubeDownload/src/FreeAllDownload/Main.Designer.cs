using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using AlnoZa.Controls;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;

namespace FreeAllDownload
{
	public partial class Main : DvsMain
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Main));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.urlColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.nameColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.fileTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.languagesColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.urlColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.pathColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.itemContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuPaste = new System.Windows.Forms.ToolStripMenuItem();
			this.separator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuAddAgain = new System.Windows.Forms.ToolStripMenuItem();
			this.menuPauseAll = new System.Windows.Forms.ToolStripMenuItem();
			this.menuResumeAll = new System.Windows.Forms.ToolStripMenuItem();
			this.separator2 = new System.Windows.Forms.ToolStripSeparator();
			this.menuCopyTitles = new System.Windows.Forms.ToolStripMenuItem();
			this.menuCopyLinks = new System.Windows.Forms.ToolStripMenuItem();
			this.menuOpenLink = new System.Windows.Forms.ToolStripMenuItem();
			this.separator3 = new System.Windows.Forms.ToolStripSeparator();
			this.menuRemove = new System.Windows.Forms.ToolStripMenuItem();
			this.menuRemoveAll = new System.Windows.Forms.ToolStripMenuItem();
			this.menuRemoveHistory = new System.Windows.Forms.ToolStripMenuItem();
			this.separator4 = new System.Windows.Forms.ToolStripSeparator();
			this.menuPresets = new System.Windows.Forms.ToolStripMenuItem();
			this.separator5 = new System.Windows.Forms.ToolStripSeparator();
			this.menuShowInFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.menuPlay = new System.Windows.Forms.ToolStripMenuItem();
			this.separator6 = new System.Windows.Forms.ToolStripSeparator();
			this.menuSaveLinks = new System.Windows.Forms.ToolStripMenuItem();
			this.menuImport = new System.Windows.Forms.ToolStripMenuItem();
			this.separator7 = new System.Windows.Forms.ToolStripSeparator();
			this.menuSampleTags = new System.Windows.Forms.ToolStripMenuItem();
			this.separator8 = new System.Windows.Forms.ToolStripSeparator();
			this.menuChangeFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.menuStatistics = new System.Windows.Forms.ToolStripMenuItem();
			this.menuRefresh = new System.Windows.Forms.ToolStripMenuItem();
			this.menuCheckClipboard = new System.Windows.Forms.ToolStripMenuItem();
			this.extraMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.refreshTimer = new System.Windows.Forms.Timer(this.components);
			this.saveDialog = new System.Windows.Forms.SaveFileDialog();
			this.openDialog = new System.Windows.Forms.OpenFileDialog();
			this.formContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.formPasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.formMenuSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.formImportMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.logoPictureBox = new System.Windows.Forms.PictureBox();
			this.statusLabel = new System.Windows.Forms.Label();
			this.tagsButton = new System.Windows.Forms.Button();
			this.editPresetButton = new System.Windows.Forms.Button();
			this.stopButton = new System.Windows.Forms.Button();
			this.presetComboBox = new System.Windows.Forms.ComboBox();
			this.optionsButton = new System.Windows.Forms.Button();
			this.categoryLabel = new System.Windows.Forms.Label();
			this.searchTextBox = new System.Windows.Forms.TextBox();
			this.searchLabel = new System.Windows.Forms.Label();
			this.pasteButton = new System.Windows.Forms.Button();
			this.downloadButton = new System.Windows.Forms.Button();
			this.categoryComboBox = new System.Windows.Forms.ComboBox();
			this.autoDownloadCheckBox = new System.Windows.Forms.CheckBox();
			this.supportLabel = new System.Windows.Forms.Label();
			this.formatLabel = new System.Windows.Forms.Label();
			this.headerLabel = new System.Windows.Forms.Label();
			this.hintPanel = new AlnoZa.Controls.HintPanel();
			this.itemView = new AlnoZa.Controls.DliView();
			this.mainButton = new AlnoZa.Controls.IconButton();
			this.secondaryButton = new AlnoZa.Controls.IconButton();
			this.itemContextMenu.SuspendLayout();
			this.formContextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
			this.SuspendLayout();
			//
			// urlColumn2
			//
			resources.ApplyResources(this.urlColumn2, "URLTextBoxColumn");
			this.urlColumn2.Name = "URLTextBoxColumn";
			this.urlColumn2.ReadOnly = true;
			//
			// nameColumn2
			//
			resources.ApplyResources(this.nameColumn2, "NameTextBoxColumn");
			this.nameColumn2.Name = "NameTextBoxColumn";
			this.nameColumn2.ReadOnly = true;
			//
			// nameColumn
			//
			dataGridViewCellStyle1.Padding = new System.Windows.Forms.Padding(2);
			this.nameColumn.DefaultCellStyle = dataGridViewCellStyle1;
			resources.ApplyResources(this.nameColumn, "NameTextBoxColumn");
			this.nameColumn.Name = "NameTextBoxColumn";
			this.nameColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			//
			// fileTypeColumn
			//
			resources.ApplyResources(this.fileTypeColumn, "FileTypeTextBoxColumn");
			this.fileTypeColumn.Name = "FileTypeTextBoxColumn";
			this.fileTypeColumn.ReadOnly = true;
			//
			// languagesColumn
			//
			resources.ApplyResources(this.languagesColumn, "SubtitleLanguagesColumn");
			this.languagesColumn.Name = "SubtitleLanguagesColumn";
			this.languagesColumn.ReadOnly = true;
			//
			// urlColumn
			//
			resources.ApplyResources(this.urlColumn, "URLTextBoxColumn");
			this.urlColumn.Name = "URLTextBoxColumn";
			this.urlColumn.ReadOnly = true;
			//
			// pathColumn
			//
			this.pathColumn.Name = "DownloadPathTextBoxColumn";
			resources.ApplyResources(this.pathColumn, "DownloadPathTextBoxColumn");
			//
			// itemContextMenu
			//
			this.itemContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.menuPaste,
			this.separator1,
			this.menuAddAgain,
			this.menuPauseAll,
			this.menuResumeAll,
			this.separator2,
			this.menuCopyTitles,
			this.menuCopyLinks,
			this.menuOpenLink,
			this.separator3,
			this.menuRemove,
			this.menuRemoveAll,
			this.menuRemoveHistory,
			this.separator4,
			this.menuPresets,
			this.separator5,
			this.menuShowInFolder,
			this.menuPlay,
			this.separator6,
			this.menuSaveLinks,
			this.menuImport,
			this.separator7,
			this.menuSampleTags,
			this.separator8,
			this.menuChangeFolder,
			this.menuStatistics,
			this.menuRefresh,
			this.menuCheckClipboard});
			this.itemContextMenu.Name = "configureApplicationMenu";
			resources.ApplyResources(this.itemContextMenu, "configureApplicationMenu");
			this.itemContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
			this.itemContextMenu.Opened += new System.EventHandler(this.OnContextMenuOpened);
			//
			// menuPaste
			//
			this.menuPaste.Name = "SubscriptionsToolStripMenuItem";
			resources.ApplyResources(this.menuPaste, "SubscriptionsToolStripMenuItem");
			this.menuPaste.Click += new System.EventHandler(this.PasteLinks);
			//
			// separator1
			//
			this.separator1.Name = "toolStripSeparator8";
			resources.ApplyResources(this.separator1, "toolStripSeparator8");
			//
			// menuAddAgain
			//
			this.menuAddAgain.Name = "LanguageToolStripMenuItem";
			resources.ApplyResources(this.menuAddAgain, "LanguageToolStripMenuItem");
			this.menuAddAgain.Click += new System.EventHandler(this.OnCollectUrlsClick);
			//
			// menuPauseAll
			//
			this.menuPauseAll.Name = "WindowsToolStripMenuItem";
			resources.ApplyResources(this.menuPauseAll, "WindowsToolStripMenuItem");
			this.menuPauseAll.Click += new System.EventHandler(this.PauseAllItems);
			//
			// menuResumeAll
			//
			this.menuResumeAll.Name = "SubtitlesToolStripMenu";
			resources.ApplyResources(this.menuResumeAll, "SubtitlesToolStripMenu");
			this.menuResumeAll.Click += new System.EventHandler(this.ResumeAllItems);
			//
			// separator2
			//
			this.separator2.Name = "toolStripSeparator12";
			resources.ApplyResources(this.separator2, "toolStripSeparator12");
			//
			// menuCopyTitles
			//
			this.menuCopyTitles.Name = "CaptureQualitiesToolStripMenu";
			resources.ApplyResources(this.menuCopyTitles, "CaptureQualitiesToolStripMenu");
			this.menuCopyTitles.Click += new System.EventHandler(this.OnCopyTitlesClick);
			//
			// menuCopyLinks
			//
			this.menuCopyLinks.Name = "EmbedMetadataToolStripMenu";
			resources.ApplyResources(this.menuCopyLinks, "EmbedMetadataToolStripMenu");
			this.menuCopyLinks.Click += new System.EventHandler(this.OnCopyUrlsClick);
			//
			// menuOpenLink
			//
			this.menuOpenLink.Name = "ResolutionsToolStripMenu";
			resources.ApplyResources(this.menuOpenLink, "ResolutionsToolStripMenu");
			this.menuOpenLink.Click += new System.EventHandler(this.OnOpenItemClick);
			//
			// separator3
			//
			this.separator3.Name = "toolStripSeparator4";
			resources.ApplyResources(this.separator3, "toolStripSeparator4");
			//
			// menuRemove
			//
			this.menuRemove.Name = "SaveToFileToolStripMenu";
			resources.ApplyResources(this.menuRemove, "SaveToFileToolStripMenu");
			this.menuRemove.Click += new System.EventHandler(this.RemoveSelectedItems);
			//
			// menuRemoveAll
			//
			this.menuRemoveAll.Name = "RestoreDefaultPresetsToolStripMenu";
			resources.ApplyResources(this.menuRemoveAll, "RestoreDefaultPresetsToolStripMenu");
			this.menuRemoveAll.Click += new System.EventHandler(this.RemoveAllItems);
			//
			// menuRemoveHistory
			//
			this.menuRemoveHistory.Name = "ManageEncodingPresetsToolStripMenu";
			resources.ApplyResources(this.menuRemoveHistory, "ManageEncodingPresetsToolStripMenu");
			this.menuRemoveHistory.Click += new System.EventHandler(this.OnRemoveHistoryClick);
			//
			// separator4
			//
			this.separator4.Name = "toolStripSeparator13";
			resources.ApplyResources(this.separator4, "toolStripSeparator13");
			//
			// menuPresets
			//
			this.menuPresets.Name = "ManageVideoLyricsToolStripMenu";
			resources.ApplyResources(this.menuPresets, "ManageVideoLyricsToolStripMenu");
			//
			// separator5
			//
			this.separator5.Name = "toolStripSeparator3";
			resources.ApplyResources(this.separator5, "toolStripSeparator3");
			//
			// menuShowInFolder
			//
			this.menuShowInFolder.Name = "ConvertedFileOptionsMenu";
			resources.ApplyResources(this.menuShowInFolder, "ConvertedFileOptionsMenu");
			this.menuShowInFolder.Click += new System.EventHandler(this.OnOpenFolderClick);
			//
			// menuPlay
			//
			this.menuPlay.Name = "SeparateAudioOptionsToolStripMenu";
			resources.ApplyResources(this.menuPlay, "SeparateAudioOptionsToolStripMenu");
			this.menuPlay.Click += new System.EventHandler(this.OnOpenOutputClick);
			//
			// separator6
			//
			this.separator6.Name = "toolStripSeparator6";
			resources.ApplyResources(this.separator6, "toolStripSeparator6");
			//
			// menuSaveLinks
			//
			this.menuSaveLinks.Name = "StopModeToolStripMenu";
			resources.ApplyResources(this.menuSaveLinks, "StopModeToolStripMenu");
			this.menuSaveLinks.Click += new System.EventHandler(this.SaveLinks);
			//
			// menuImport
			//
			this.menuImport.Name = "DownloadThreadsToolStripMenu";
			resources.ApplyResources(this.menuImport, "DownloadThreadsToolStripMenu");
			this.menuImport.Click += new System.EventHandler(this.ImportFile);
			//
			// separator7
			//
			this.separator7.Name = "toolStripSeparator1";
			resources.ApplyResources(this.separator7, "toolStripSeparator1");
			//
			// menuSampleTags
			//
			this.menuSampleTags.Name = "InternetSettingsToolStripMenu";
			resources.ApplyResources(this.menuSampleTags, "InternetSettingsToolStripMenu");
			this.menuSampleTags.Click += new System.EventHandler(this.CreateSampleTags);
			//
			// separator8
			//
			this.separator8.Name = "toolStripSeparator9";
			resources.ApplyResources(this.separator8, "toolStripSeparator9");
			//
			// menuChangeFolder
			//
			this.menuChangeFolder.Name = "CommandLineSwitchesToolStripMenu";
			resources.ApplyResources(this.menuChangeFolder, "CommandLineSwitchesToolStripMenu");
			this.menuChangeFolder.Click += new System.EventHandler(this.OnChooseOutputFolder);
			//
			// menuStatistics
			//
			this.menuStatistics.Name = "HelpToolStripMenuItem";
			resources.ApplyResources(this.menuStatistics, "HelpToolStripMenuItem");
			this.menuStatistics.Click += new System.EventHandler(this.OnShowStatistics);
			//
			// menuRefresh
			//
			this.menuRefresh.Name = "ReportBugsToolStripMenuItem";
			resources.ApplyResources(this.menuRefresh, "ReportBugsToolStripMenuItem");
			this.menuRefresh.Click += new System.EventHandler(this.OnRefreshClick);
			//
			// menuCheckClipboard
			//
			this.menuCheckClipboard.Name = "AboutToolStripMenuItem";
			resources.ApplyResources(this.menuCheckClipboard, "AboutToolStripMenuItem");
			this.menuCheckClipboard.Click += new System.EventHandler(this.OnCheckClipboardClick);
			//
			// extraMenuItem
			//
			this.extraMenuItem.Name = "extraToolStripMenuItem";
			resources.ApplyResources(this.extraMenuItem, "extraToolStripMenuItem");
			//
			// refreshTimer
			//
			this.refreshTimer.Tick += new System.EventHandler(this.OnRefreshTimerTick);
			//
			// saveDialog
			//
			this.saveDialog.DefaultExt = "txt";
			resources.ApplyResources(this.saveDialog, "saveFileDialog");
			//
			// openDialog
			//
			resources.ApplyResources(this.openDialog, "openFileDialog");
			//
			// formContextMenu
			//
			this.formContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.formPasteMenuItem,
			this.formMenuSeparator,
			this.formImportMenuItem});
			this.formContextMenu.Name = "entryMenu";
			resources.ApplyResources(this.formContextMenu, "entryMenu");
			//
			// formPasteMenuItem
			//
			this.formPasteMenuItem.Name = "DeleteEntryToolStripMenuItem";
			resources.ApplyResources(this.formPasteMenuItem, "DeleteEntryToolStripMenuItem");
			this.formPasteMenuItem.Click += new System.EventHandler(this.PasteLinks);
			//
			// formMenuSeparator
			//
			this.formMenuSeparator.Name = "entryMenuSeparator";
			resources.ApplyResources(this.formMenuSeparator, "entryMenuSeparator");
			//
			// formImportMenuItem
			//
			this.formImportMenuItem.Name = "SelectAllEntriesToolStripMenuItem";
			resources.ApplyResources(this.formImportMenuItem, "SelectAllEntriesToolStripMenuItem");
			this.formImportMenuItem.Click += new System.EventHandler(this.ImportFile);
			//
			// toolTip
			//
			this.toolTip.InitialDelay = 0;
			this.toolTip.IsBalloon = true;
			//
			// logoPictureBox
			//
			resources.ApplyResources(this.logoPictureBox, "pictureBox3");
			this.logoPictureBox.Name = "pictureBox3";
			this.logoPictureBox.TabStop = false;
			this.toolTip.SetToolTip(this.logoPictureBox, resources.GetString("pictureBox3.ToolTip"));
			//
			// statusLabel
			//
			resources.ApplyResources(this.statusLabel, "label6");
			this.statusLabel.Name = "label6";
			//
			// tagsButton
			//
			resources.ApplyResources(this.tagsButton, "DownloadButton");
			this.tagsButton.Name = "DownloadButton";
			this.tagsButton.UseVisualStyleBackColor = true;
			this.tagsButton.Click += new System.EventHandler(this.EditTags);
			//
			// editPresetButton
			//
			resources.ApplyResources(this.editPresetButton, "ClearButton");
			this.editPresetButton.BackColor = System.Drawing.Color.Transparent;
			this.editPresetButton.Name = "ClearButton";
			this.editPresetButton.UseVisualStyleBackColor = false;
			this.editPresetButton.Click += new System.EventHandler(this.EditPreset);
			//
			// stopButton
			//
			resources.ApplyResources(this.stopButton, "ResumeDownloadsButton");
			this.stopButton.BackColor = System.Drawing.Color.Transparent;
			this.stopButton.Name = "ResumeDownloadsButton";
			this.stopButton.UseVisualStyleBackColor = false;
			this.stopButton.Click += new System.EventHandler(this.StopAllDownloads);
			//
			// presetComboBox
			//
			resources.ApplyResources(this.presetComboBox, "PresetComboBox");
			this.presetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.presetComboBox.FormattingEnabled = true;
			this.presetComboBox.Name = "PresetComboBox";
			this.presetComboBox.SelectedIndexChanged += new System.EventHandler(this.OnPresetChanged);
			//
			// optionsButton
			//
			resources.ApplyResources(this.optionsButton, "GrabButton");
			this.optionsButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.optionsButton.Name = "GrabButton";
			this.optionsButton.UseVisualStyleBackColor = true;
			this.optionsButton.Click += new System.EventHandler(this.ShowOptionsDialog);
			//
			// categoryLabel
			//
			resources.ApplyResources(this.categoryLabel, "label5");
			this.categoryLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(211)))), ((int)(((byte)(212)))));
			this.categoryLabel.Name = "label5";
			//
			// searchTextBox
			//
			resources.ApplyResources(this.searchTextBox, "URLEDT");
			this.searchTextBox.Name = "URLEDT";
			this.searchTextBox.TextChanged += new System.EventHandler(this.OnSearchTextChanged);
			this.searchTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnSearchKeyPress);
			//
			// searchLabel
			//
			resources.ApplyResources(this.searchLabel, "label2");
			this.searchLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(211)))), ((int)(((byte)(212)))));
			this.searchLabel.Name = "label2";
			//
			// pasteButton
			//
			resources.ApplyResources(this.pasteButton, "ClearURLButton");
			this.pasteButton.BackColor = System.Drawing.SystemColors.Window;
			this.pasteButton.Name = "ClearURLButton";
			this.pasteButton.UseVisualStyleBackColor = true;
			this.pasteButton.Click += new System.EventHandler(this.PasteLinks);
			//
			// downloadButton
			//
			resources.ApplyResources(this.downloadButton, "AddButton");
			this.downloadButton.BackColor = System.Drawing.Color.Transparent;
			this.downloadButton.Name = "AddButton";
			this.downloadButton.UseVisualStyleBackColor = false;
			this.downloadButton.Click += new System.EventHandler(this.DownloadAll);
			//
			// categoryComboBox
			//
			resources.ApplyResources(this.categoryComboBox, "FileTypeColumItem");
			this.categoryComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.categoryComboBox.FormattingEnabled = true;
			this.categoryComboBox.Name = "FileTypeColumItem";
			this.categoryComboBox.SelectedIndexChanged += new System.EventHandler(this.OnCategoryChanged);
			//
			// autoDownloadCheckBox
			//
			resources.ApplyResources(this.autoDownloadCheckBox, "ExternalPlayerCheckBox");
			this.autoDownloadCheckBox.BackColor = System.Drawing.Color.Transparent;
			this.autoDownloadCheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
			this.autoDownloadCheckBox.Name = "ExternalPlayerCheckBox";
			this.autoDownloadCheckBox.UseCompatibleTextRendering = true;
			this.autoDownloadCheckBox.UseVisualStyleBackColor = false;
			this.autoDownloadCheckBox.CheckedChanged += new System.EventHandler(this.OnAutoDownloadChanged);
			//
			// supportLabel
			//
			resources.ApplyResources(this.supportLabel, "label1");
			this.supportLabel.BackColor = System.Drawing.Color.Transparent;
			this.supportLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.supportLabel.Name = "label1";
			//
			// formatLabel
			//
			resources.ApplyResources(this.formatLabel, "label7");
			this.formatLabel.BackColor = System.Drawing.Color.Transparent;
			this.formatLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.formatLabel.Name = "label7";
			//
			// headerLabel
			//
			resources.ApplyResources(this.headerLabel, "label8");
			this.headerLabel.BackColor = System.Drawing.SystemColors.Control;
			this.headerLabel.Name = "label8";
			//
			// hintPanel
			//
			this.hintPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(223)))));
			this.hintPanel.ContextMenuStrip = this.itemContextMenu;
			resources.ApplyResources(this.hintPanel, "AppMessageLabel");
			this.hintPanel.HorizontalTextOffset = 12;
			this.hintPanel.Name = "AppMessageLabel";
			//
			// itemView
			//
			resources.ApplyResources(this.itemView, "EntryList");
			this.itemView.BackColor = System.Drawing.Color.White;
			this.itemView.Blind = false;
			this.itemView.CheckingMode = false;
			this.itemView.ContextMenuStrip = this.itemContextMenu;
			this.itemView.DisplayProgressInStatus = true;
			this.itemView.ItemBackgroundImage = null;
			this.itemView.MaximumSize = new System.Drawing.Size(756, 305);
			this.itemView.MinimumSize = new System.Drawing.Size(0, 230);
			this.itemView.Name = "EntryList";
			this.itemView.Position = 0F;
			this.itemView.RefreshUpdateOnItemCountChanged = true;
			this.itemView.SelectionChanged += new VoidDelegate(this.RefreshControls);
			this.itemView.RowAction += new System.EventHandler<DliView.RowActionEventArgs>(this.OnRowAction);
			//
			// mainButton
			//
			this.mainButton.AlternateState = false;
			resources.ApplyResources(this.mainButton, "ConfigureMultithreadsButton");
			this.mainButton.BackColor = System.Drawing.Color.Transparent;
			this.mainButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mainButton.DrawFocusOnPressed = false;
			this.mainButton.Highlighted = false;
			this.mainButton.HoverColor = System.Drawing.Color.Empty;
			this.mainButton.ImageSize = new System.Drawing.Size(126, 20);
			this.mainButton.Name = "ConfigureMultithreadsButton";
			this.mainButton.TextHighlightColor = System.Drawing.Color.Empty;
			this.mainButton.Click += new System.EventHandler(this.OpenCompanyWebsite);
			//
			// secondaryButton
			//
			this.secondaryButton.AlternateState = false;
			resources.ApplyResources(this.secondaryButton, "ClearCashButton");
			this.secondaryButton.BackColor = System.Drawing.Color.Transparent;
			this.secondaryButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.secondaryButton.DrawFocusOnPressed = false;
			this.secondaryButton.Highlighted = false;
			this.secondaryButton.HoverColor = System.Drawing.Color.Empty;
			this.secondaryButton.ImageSize = new System.Drawing.Size(50, 20);
			this.secondaryButton.Name = "ClearCashButton";
			this.secondaryButton.TextHighlightColor = System.Drawing.Color.Empty;
			this.secondaryButton.Click += new System.EventHandler(this.OnSecondaryButtonClick);
			//
			// Main
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			resources.ApplyResources(this, "$this");
			this.ContextMenuStrip = this.formContextMenu;
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.tagsButton);
			this.Controls.Add(this.editPresetButton);
			this.Controls.Add(this.stopButton);
			this.Controls.Add(this.logoPictureBox);
			this.Controls.Add(this.hintPanel);
			this.Controls.Add(this.mainButton);
			this.Controls.Add(this.presetComboBox);
			this.Controls.Add(this.secondaryButton);
			this.Controls.Add(this.optionsButton);
			this.Controls.Add(this.categoryLabel);
			this.Controls.Add(this.searchTextBox);
			this.Controls.Add(this.searchLabel);
			this.Controls.Add(this.pasteButton);
			this.Controls.Add(this.downloadButton);
			this.Controls.Add(this.categoryComboBox);
			this.Controls.Add(this.autoDownloadCheckBox);
			this.Controls.Add(this.supportLabel);
			this.Controls.Add(this.formatLabel);
			this.Controls.Add(this.headerLabel);
			this.Controls.Add(this.itemView);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Name = "MainForm";
			this.Activated += new System.EventHandler(this.Main_Activated);
			this.Load += new System.EventHandler(this.RestoreWindowLayout);
			this.Shown += new System.EventHandler(this.OnFormShown);
			this.Move += new System.EventHandler(this.SaveMaximizedLeft);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ShowHelp);
			this.Resize += new System.EventHandler(this.OnResizeLayout);
			this.itemContextMenu.ResumeLayout(false);
			this.formContextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
