using System;
using System.Drawing;
using System.Windows.Forms;
using AlnoZa.DialogForms;

namespace FreeAllDownload {
	public partial class OptionsForm : OptionsFormBase {
		private System.ComponentModel.IContainer components = null;

		private Label lblCaption;
		private TabControl tabControl;
		private TabPage tabGeneral;
		private TabPage tabDownload;
		private TabPage tabNaming;
		private TabPage tabProxy;
		private TabPage tabTags;
		private TabPage tabActivation;
		private CheckBox chkAutoPasteUrl;
		private CheckBox chkAskToPastePlaylist;
		private CheckBox chkAskToPasteAddedUrls;
		private CheckBox chkAutoDownload;
		private CheckBox chkAutoStart;
		private CheckBox chkShutDown;
		private CheckBox chkSaveHistory;
		private CheckBox chkNonVisualAccessSupport;
		private CheckBox chkShowInBrowserContextMenu;
		private CheckBox chkEnablePresetEditor;
		private CheckBox chkCreateITunesPlaylist;
		private Label lblLanguage;
		private ComboBox ctrlLanguageCombo;
		private Label lblOutputFolder;
		private TextBox txtOutputFolder;
		private Label lblDefaultVideoFormat;
		private ComboBox ctrlDefaultVideoFormatCombo;
		private CheckBox chkGetDetailedInfo;
		private CheckBox chkSkipDownloading;
		private CheckBox chkOverrideExistingFiles;
		private CheckBox chkSaveOriginalFiles;
		private CheckBox chkAcceleratedDownload;
		private CheckBox chkUseCuda;
		private PictureBox pbCudaAvailable;
		private Label lblNamePrefix;
		private TextBox txtNamePrefix;
		private Label lblNamePostfix;
		private TextBox txtNamePostfix;
		private CheckBox chkIncludeOriginalFileName;
		private CheckBox chkIncludeUploadDate;
		private CheckBox chkIncludeDownloadDate;
		private CheckBox chkEnumerateOutputFileNames;
		private CheckBox chkSeparateEnumeration;
		private Label lblSeparator;
		private ComboBox cbxSeparator;
		private Label lblHint;
		private CheckBox chkUseProxy;
		private Label lblProxyAddress;
		private TextBox txtProxyAddress;
		private Label lblProxyPort;
		private TextBox txtProxyPort;
		private Label lblProxyUserName;
		private TextBox txtProxyUserName;
		private Label lblProxyPassword;
		private TextBox txtProxyPassword;
		private CheckBox chkAutoNumberTracks;
		private RadioButton rbAutoCompleteTags;
		private RadioButton rbNoAutoCompleteTags;
		private CheckBox chkWriteCurrentYearToTags;
		private Label lblDefaultComment;
		private TextBox txtDefaultComment;
		private CheckBox chkAddArtwork;
		private PictureBox pbActivationState;
		private Label lblActivationState;
		private PictureBox pbIsActivated;
		private Label label1;
		private CheckBox chkEnableLogging;
		private ComboBox cbxLogLevel;
		private Panel pnlButtons;
		private Button btnOK;
		private Button btnCancel;

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>A tab holding its controls one under the other.</summary>
		private TabPage AddPage(string name, out FlowLayoutPanel flow) {
			TabPage page = new TabPage();
			page.Name = name;
			page.Padding = new Padding(6);
			page.UseVisualStyleBackColor = true;
			flow = new FlowLayoutPanel();
			flow.Dock = DockStyle.Fill;
			flow.FlowDirection = FlowDirection.TopDown;
			flow.WrapContents = false;
			flow.AutoScroll = true;
			page.Controls.Add(flow);
			tabControl.TabPages.Add(page);
			return page;
		}

		/// <summary>Adds a control (width 0: as wide as its text) and gives it its name and the next tab stop.</summary>
		private T Add<T>(FlowLayoutPanel flow, T control, string name, int width = 0) where T : Control {
			control.Name = name;
			control.TabIndex = flow.Controls.Count;
			if (width > 0) control.Width = width;
			else control.AutoSize = true;
			if (control is Label) control.Margin = new Padding(3, 8, 3, 0);
			flow.Controls.Add(control);
			return control;
		}

		/// <summary>A row of controls side by side.</summary>
		private FlowLayoutPanel AddRow(FlowLayoutPanel flow, string name) {
			FlowLayoutPanel row = Add(flow, new FlowLayoutPanel(), name);
			row.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			row.Margin = new Padding(0, 4, 0, 0);
			row.WrapContents = false;
			return row;
		}

		private void InitializeComponent() {
			FlowLayoutPanel flow;
			FlowLayoutPanel row;
			EventHandler changed = new EventHandler(OnValueChanged);
			tabControl = new TabControl();
			pnlButtons = new Panel();
			lblCaption = new Label();
			SuspendLayout();

			tabGeneral = AddPage("tabGeneral", out flow);
			chkAutoPasteUrl = Add(flow, new CheckBox(), "chkAutoPasteUrl");
			chkAskToPastePlaylist = Add(flow, new CheckBox(), "chkAskToPastePlaylist");
			chkAskToPasteAddedUrls = Add(flow, new CheckBox(), "chkAskToPasteAddedUrls");
			chkAutoDownload = Add(flow, new CheckBox(), "chkAutoDownload");
			chkAutoStart = Add(flow, new CheckBox(), "chkAutoStart");
			chkShutDown = Add(flow, new CheckBox(), "chkShutDown");
			chkSaveHistory = Add(flow, new CheckBox(), "chkSaveHistory");
			chkNonVisualAccessSupport = Add(flow, new CheckBox(), "chkNonVisualAccessSupport");
			chkShowInBrowserContextMenu = Add(flow, new CheckBox(), "chkShowInBrowserContextMenu");
			chkEnablePresetEditor = Add(flow, new CheckBox(), "chkEnablePresetEditor");
			chkCreateITunesPlaylist = Add(flow, new CheckBox(), "chkCreateITunesPlaylist");
			lblLanguage = Add(flow, new Label(), "lblLanguage");
			ctrlLanguageCombo = Add(flow, new ComboBox(), "ctrlLanguageCombo", 200);
			ctrlLanguageCombo.DropDownStyle = ComboBoxStyle.DropDownList;

			tabDownload = AddPage("tabDownload", out flow);
			lblOutputFolder = Add(flow, new Label(), "lblOutputFolder");
			txtOutputFolder = Add(flow, new TextBox(), "txtOutputFolder", 420);
			txtOutputFolder.TextChanged += changed;
			lblDefaultVideoFormat = Add(flow, new Label(), "lblDefaultVideoFormat");
			ctrlDefaultVideoFormatCombo = Add(flow, new ComboBox(), "ctrlDefaultVideoFormatCombo", 300);
			ctrlDefaultVideoFormatCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			chkGetDetailedInfo = Add(flow, new CheckBox(), "chkGetDetailedInfo");
			chkSkipDownloading = Add(flow, new CheckBox(), "chkSkipDownloading");
			chkSkipDownloading.CheckedChanged += changed;
			chkOverrideExistingFiles = Add(flow, new CheckBox(), "chkOverrideExistingFiles");
			chkSaveOriginalFiles = Add(flow, new CheckBox(), "chkSaveOriginalFiles");
			chkAcceleratedDownload = Add(flow, new CheckBox(), "chkAcceleratedDownload");
			row = AddRow(flow, "pnlCuda");
			chkUseCuda = Add(row, new CheckBox(), "chkUseCuda");
			pbCudaAvailable = Add(row, new PictureBox(), "pbCudaAvailable", 16);

			tabNaming = AddPage("tabNaming", out flow);
			lblNamePrefix = Add(flow, new Label(), "lblNamePrefix");
			txtNamePrefix = Add(flow, new TextBox(), "txtNamePrefix", 200);
			txtNamePrefix.TextChanged += changed;
			lblNamePostfix = Add(flow, new Label(), "lblNamePostfix");
			txtNamePostfix = Add(flow, new TextBox(), "txtNamePostfix", 200);
			txtNamePostfix.TextChanged += changed;
			chkIncludeOriginalFileName = Add(flow, new CheckBox(), "chkIncludeOriginalFileName");
			chkIncludeUploadDate = Add(flow, new CheckBox(), "chkIncludeUploadDate");
			chkIncludeUploadDate.CheckedChanged += changed;
			chkIncludeDownloadDate = Add(flow, new CheckBox(), "chkIncludeDownloadDate");
			chkIncludeDownloadDate.CheckedChanged += changed;
			chkEnumerateOutputFileNames = Add(flow, new CheckBox(), "chkEnumerateOutputFileNames");
			chkEnumerateOutputFileNames.CheckedChanged += changed;
			chkSeparateEnumeration = Add(flow, new CheckBox(), "chkSeparateEnumeration");
			lblSeparator = Add(flow, new Label(), "lblSeparator");
			cbxSeparator = Add(flow, new ComboBox(), "cbxSeparator", 200);
			cbxSeparator.DropDownStyle = ComboBoxStyle.DropDownList;
			lblHint = Add(flow, new Label(), "lblHint");

			tabProxy = AddPage("tabProxy", out flow);
			chkUseProxy = Add(flow, new CheckBox(), "chkUseProxy");
			chkUseProxy.CheckedChanged += changed;
			lblProxyAddress = Add(flow, new Label(), "lblProxyAddress");
			txtProxyAddress = Add(flow, new TextBox(), "txtProxyAddress", 300);
			lblProxyPort = Add(flow, new Label(), "lblProxyPort");
			txtProxyPort = Add(flow, new TextBox(), "txtProxyPort", 80);
			lblProxyUserName = Add(flow, new Label(), "lblProxyUserName");
			txtProxyUserName = Add(flow, new TextBox(), "txtProxyUserName", 200);
			lblProxyPassword = Add(flow, new Label(), "lblProxyPassword");
			txtProxyPassword = Add(flow, new TextBox(), "txtProxyPassword", 200);
			txtProxyPassword.UseSystemPasswordChar = true;

			tabTags = AddPage("tabTags", out flow);
			chkAutoNumberTracks = Add(flow, new CheckBox(), "chkAutoNumberTracks");
			rbAutoCompleteTags = Add(flow, new RadioButton(), "rbAutoCompleteTags");
			rbNoAutoCompleteTags = Add(flow, new RadioButton(), "rbNoAutoCompleteTags");
			chkWriteCurrentYearToTags = Add(flow, new CheckBox(), "chkWriteCurrentYearToTags");
			lblDefaultComment = Add(flow, new Label(), "lblDefaultComment");
			txtDefaultComment = Add(flow, new TextBox(), "txtDefaultComment", 300);
			chkAddArtwork = Add(flow, new CheckBox(), "chkAddArtwork");

			tabActivation = AddPage("tabActivation", out flow);
			row = AddRow(flow, "pnlActivation");
			pbActivationState = Add(row, new PictureBox(), "pbActivationState", 16);
			lblActivationState = Add(row, new Label(), "lblActivationState");
			pbIsActivated = Add(row, new PictureBox(), "pbIsActivated", 16);
			label1 = Add(flow, new Label(), "label1", 420);
			label1.AutoSize = false;
			row = AddRow(flow, "pnlLogging");
			chkEnableLogging = Add(row, new CheckBox(), "chkEnableLogging");
			chkEnableLogging.CheckedChanged += new EventHandler(chkEnableLogging_CheckedChanged);
			cbxLogLevel = Add(row, new ComboBox(), "cbxLogLevel", 140);
			cbxLogLevel.DropDownStyle = ComboBoxStyle.DropDownList;

			tabControl.Dock = DockStyle.Fill;
			tabControl.Name = "tabControl";
			tabControl.TabIndex = 1;

			lblCaption.Dock = DockStyle.Top;
			lblCaption.Font = new Font(Font, FontStyle.Bold);
			lblCaption.Name = "lblCaption";
			lblCaption.Padding = new Padding(6, 0, 0, 0);
			lblCaption.Size = new Size(480, 28);
			lblCaption.TextAlign = ContentAlignment.MiddleLeft;

			btnOK = new Button();
			btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(314, 8);
			btnOK.Name = "btnOK";
			btnOK.Size = new Size(75, 25);
			btnOK.TabIndex = 0;
			btnOK.UseVisualStyleBackColor = true;
			btnOK.Click += new EventHandler(btnOK_Click);
			btnCancel = new Button();
			btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(395, 8);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(75, 25);
			btnCancel.TabIndex = 1;
			btnCancel.UseVisualStyleBackColor = true;
			pnlButtons.Dock = DockStyle.Bottom;
			pnlButtons.Name = "pnlButtons";
			pnlButtons.Size = new Size(480, 42);
			pnlButtons.Controls.Add(btnOK);
			pnlButtons.Controls.Add(btnCancel);
			pnlButtons.TabIndex = 2;

			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(480, 440);
			Controls.Add(tabControl);
			Controls.Add(pnlButtons);
			Controls.Add(lblCaption);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "OptionsForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ResumeLayout(false);
		}
	}
}
