using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.Utils;

namespace AlnoZa.PresetEditor
{
	/// <summary>
	/// Edits one preset of <see cref="Presets"/>; a preset not yet in the collection is added to it on OK.
	/// The caller saves the collection.
	/// </summary>
	public class PresetEditor : LocalizableForm
	{
		public PresetEditor()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The collection the edited preset belongs to.
		/// </summary>
		public PresetCollection Presets { get; set; }

		/// <summary>
		/// Name of the value, in the provider given to <see cref="ShowModal"/>, that holds the converter's capability:
		/// the file extensions it writes, separated by ';'.
		/// </summary>
		public string CapabilityPN
		{
			get { return "ConverterCapability"; }
		}

		/// <summary>
		/// Takes the program's settings, read for the capability when <see cref="ShowModal"/> is given no provider.
		/// </summary>
		public void Init(PropsProvider provider)
		{
			this.settings = provider;
		}

		/// <summary>
		/// Shows <paramref name="preset"/>; on OK writes the fields into it, adds it to <see cref="Presets"/> when new,
		/// and returns true with <paramref name="edited"/> set to it. On cancel <paramref name="edited"/> is null.
		/// </summary>
		public bool ShowModal(IWin32Window owner, PropsProvider props, Preset preset, out Preset edited)
		{
			edited = null;
			this.categoryCombo.Items.Clear();
			this.categoryCombo.Items.AddRange(this.Presets.Categories);
			this.extensionCombo.Items.Clear();
			// Without props, the provider from Init is read, so Init must come first.
			string capability = (props ?? this.settings).GetString(this.CapabilityPN);
			// Accepts ';', ',' or ' ' between extensions and drops empty entries: "mp3; mp4,"
			// gives mp3 and mp4. No capability gives an empty list.
			foreach (string extension in (capability ?? string.Empty).Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				this.extensionCombo.Items.Add(extension);
			}

			this.nameTextBox.Text = preset.Name;
			this.descriptionTextBox.Text = preset.Description;
			this.categoryCombo.SelectedItem = preset.Category;
			// The list only allows its own items, so an unknown category leaves no selection; fall
			// back to the first.
			if (this.categoryCombo.SelectedIndex < 0 && this.categoryCombo.Items.Count > 0)
			{
				this.categoryCombo.SelectedIndex = 0;
			}
			// The extension box is editable, so an extension the converter does not list still
			// shows.
			this.extensionCombo.Text = preset.Extension;
			SetValue(this.widthNumeric, preset.VideoWidth);
			SetValue(this.heightNumeric, preset.VideoHeight);
			SetValue(this.videoBitrateNumeric, preset.VideoBitrate);
			SetValue(this.audioBitrateNumeric, preset.AudioBitrate);

			if (this.ShowDialog(owner) != DialogResult.OK)
			{
				return false;
			}

			preset.Name = this.nameTextBox.Text;
			preset.Description = this.descriptionTextBox.Text;
			preset.Category = this.categoryCombo.Text;
			preset.Extension = this.extensionCombo.Text;
			preset.VideoWidth = (int)this.widthNumeric.Value;
			preset.VideoHeight = (int)this.heightNumeric.Value;
			preset.VideoBitrate = (int)this.videoBitrateNumeric.Value;
			preset.AudioBitrate = (int)this.audioBitrateNumeric.Value;
			// An existing preset is already in the list and is changed in place; only a new one is
			// added.
			if (!this.Presets.Presets.Contains(preset))
			{
				this.Presets.Presets.Add(preset);
			}
			edited = preset;
			return true;
		}

		private static void SetValue(NumericUpDown box, int value)
		{
			// NumericUpDown.Value throws outside Minimum..Maximum, so the value is clamped: a
			// width of 8000 shows as 7680, a negative value as the minimum.
			box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, value));
		}

		private void nameTextBox_TextChanged(object sender, EventArgs e)
		{
			this.okButton.Enabled = this.nameTextBox.Text.Trim().Length > 0;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void AddRow(string name, string label, Control box, int row)
		{
			Label caption = new Label();
			caption.Location = new Point(12, 15 + row * 28);
			caption.Name = name + "Label";
			caption.Size = new Size(110, 20);
			caption.Text = label;
			box.Location = new Point(128, 12 + row * 28);
			box.Name = name;
			box.Size = new Size(box is NumericUpDown ? 90 : 220, 20);
			// Tab order follows the rows; the buttons come after them as 8 and 9.
			box.TabIndex = row;
			this.Controls.Add(caption);
			this.Controls.Add(box);
		}

		private void InitializeComponent()
		{
			this.nameTextBox = new TextBox();
			this.descriptionTextBox = new TextBox();
			this.categoryCombo = new ComboBox();
			this.extensionCombo = new ComboBox();
			this.widthNumeric = new NumericUpDown();
			this.heightNumeric = new NumericUpDown();
			this.videoBitrateNumeric = new NumericUpDown();
			this.audioBitrateNumeric = new NumericUpDown();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			this.nameTextBox.TextChanged += new EventHandler(this.nameTextBox_TextChanged);
			this.categoryCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.widthNumeric.Maximum = 7680;
			this.heightNumeric.Maximum = 4320;
			this.videoBitrateNumeric.Maximum = 100000;
			this.audioBitrateNumeric.Maximum = 1000;
			this.AddRow("nameTextBox", "Name", this.nameTextBox, 0);
			this.AddRow("descriptionTextBox", "Description", this.descriptionTextBox, 1);
			this.AddRow("categoryCombo", "Category", this.categoryCombo, 2);
			this.AddRow("extensionCombo", "File extension", this.extensionCombo, 3);
			this.AddRow("widthNumeric", "Video width", this.widthNumeric, 4);
			this.AddRow("heightNumeric", "Video height", this.heightNumeric, 5);
			this.AddRow("videoBitrateNumeric", "Video bitrate, kbit/s", this.videoBitrateNumeric, 6);
			this.AddRow("audioBitrateNumeric", "Audio bitrate, kbit/s", this.audioBitrateNumeric, 7);
			this.okButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(192, 240);
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size(75, 25);
			this.okButton.TabIndex = 8;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.cancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(273, 240);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(75, 25);
			this.cancelButton.TabIndex = 9;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(360, 277);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PresetEditor";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Preset";
			this.ResumeLayout(false);
		}

		private PropsProvider settings;

		private IContainer components;

		private TextBox nameTextBox;

		private TextBox descriptionTextBox;

		private ComboBox categoryCombo;

		private ComboBox extensionCombo;

		private NumericUpDown widthNumeric;

		private NumericUpDown heightNumeric;

		private NumericUpDown videoBitrateNumeric;

		private NumericUpDown audioBitrateNumeric;

		private Button okButton;

		private Button cancelButton;
	}
}
