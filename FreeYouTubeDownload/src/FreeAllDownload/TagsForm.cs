/*
 * Tag editor that works on copies: ShowModal clones each ConversionInfo into edited and lists the
 * titles. The list's selection then drives a cycle in which the fields of the entry being left are
 * stored before the next entry's fields are shown. OK stores the last entry shown; ShowModal then
 * applies the optional track numbering and current year to every copy and puts the copies into the
 * caller's list at the same positions. Cancel leaves the caller's list untouched. All controls are
 * built in code, and AddField places each text field in a 28-pixel row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AlnoZa.Utils;

namespace FreeAllDownload
{
	/// <summary>
	/// Edits the tags of the selected files: one entry per file, the fields of the chosen entry,
	/// and for a playlist the track numbering and year options.
	/// </summary>
	public class TagsForm : Form
	{
		public TagsForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Shows the tags of <paramref name="infos"/>. On OK the list holds the edited tags (new objects at the same places)
		/// and <paramref name="stateAfter"/> the chosen options; false when cancelled or when there is nothing to edit.
		/// </summary>
		public bool ShowModal(IWin32Window owner, IList<ConversionInfo> infos, out TagsFormStateData stateAfter, TagsFormStateData stateBefore)
		{
			stateAfter = null;
			if (infos == null || infos.Count == 0)
			{
				return false;
			}

			// -1 makes the first StoreFields call do nothing, so selecting the first entry below
			// does not write empty fields over its copy.
			this.shownIndex = -1;
			this.edited = new List<ConversionInfo>();
			this.tracksList.Items.Clear();
			foreach (ConversionInfo info in infos)
			{
				// The copies are edited, so a cancelled dialog changes nothing in infos.
				this.edited.Add(new ConversionInfo(info));
				this.tracksList.Items.Add(info.Title ?? string.Empty);
			}
			this.autoNumberCheckBox.Checked = stateBefore != null && stateBefore.AutoNumberTracks;
			this.useYearCheckBox.Checked = stateBefore != null && stateBefore.UseYear;
			// Raises SelectedIndexChanged, which fills the fields from the first copy.
			this.tracksList.SelectedIndex = 0;

			if (this.ShowDialog(owner) != DialogResult.OK)
			{
				return false;
			}

			for (int i = 0; i < this.edited.Count; i++)
			{
				// Numbering follows list position: the third entry gets track 3, replacing any
				// value typed for it; the year option likewise replaces every typed year.
				if (this.autoNumberCheckBox.Checked)
				{
					this.edited[i].Track = i + 1;
				}
				if (this.useYearCheckBox.Checked)
				{
					this.edited[i].Year = DateTime.Now.Year.ToString();
				}
				infos[i] = this.edited[i];
			}
			stateAfter = new TagsFormStateData();
			stateAfter.AutoNumberTracks = this.autoNumberCheckBox.Checked;
			stateAfter.UseYear = this.useYearCheckBox.Checked;
			return true;
		}

		/// <summary>
		/// Saves the visible fields into the copy at shownIndex; does nothing before any entry has
		/// been shown.
		/// </summary>
		private void StoreFields()
		{
			if (this.shownIndex < 0)
			{
				return;
			}
			ConversionInfo info = this.edited[this.shownIndex];
			info.Title = this.titleTextBox.Text;
			info.Artist = this.artistTextBox.Text;
			info.Album = this.albumTextBox.Text;
			info.Genre = this.genreTextBox.Text;
			info.Year = this.yearTextBox.Text;
			info.Track = (int)this.trackNumeric.Value;
			info.Comment = this.commentTextBox.Text;
			info.AttachPicture = this.pictureCheckBox.Checked;
		}

		private void tracksList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The fields of the old entry must be stored before shownIndex moves, or the edits
			// made to it would be lost.
			this.StoreFields();
			this.shownIndex = this.tracksList.SelectedIndex;
			if (this.shownIndex < 0)
			{
				return;
			}
			ConversionInfo info = this.edited[this.shownIndex];
			this.titleTextBox.Text = info.Title;
			this.artistTextBox.Text = info.Artist;
			this.albumTextBox.Text = info.Album;
			this.genreTextBox.Text = info.Genre;
			this.yearTextBox.Text = info.Year;
			// Clamps the track to 0..9999, because NumericUpDown throws when Value is outside its
			// Minimum and Maximum; a track of 12000 shows as 9999 and is stored back as 9999.
			this.trackNumeric.Value = Math.Max(0, Math.Min(info.Track, (int)this.trackNumeric.Maximum));
			this.commentTextBox.Text = info.Comment;
			this.pictureCheckBox.Checked = info.AttachPicture;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// The entry on screen is stored here, because no selection change follows the last
			// edit.
			this.StoreFields();
			this.DialogResult = DialogResult.OK;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private TextBox AddField(string name, string label, int row)
		{
			Label caption = new Label();
			// Each row sits 28 pixels below the one before it: row 5 puts the label at y 155 and
			// the box at y 152, with tab index 6.
			caption.Location = new Point(200, 15 + row * 28);
			caption.Name = name + "Label";
			caption.Size = new Size(70, 20);
			caption.Text = label;
			TextBox box = new TextBox();
			box.Location = new Point(275, 12 + row * 28);
			box.Name = name + "TextBox";
			box.Size = new Size(240, 20);
			box.TabIndex = 1 + row;
			this.Controls.Add(caption);
			this.Controls.Add(box);
			return box;
		}

		private void InitializeComponent()
		{
			this.tracksList = new ListBox();
			this.trackNumeric = new NumericUpDown();
			this.trackLabel = new Label();
			this.pictureCheckBox = new CheckBox();
			this.autoNumberCheckBox = new CheckBox();
			this.useYearCheckBox = new CheckBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			((ISupportInitialize)this.trackNumeric).BeginInit();
			this.SuspendLayout();
			this.tracksList.IntegralHeight = false;
			this.tracksList.Location = new Point(12, 12);
			this.tracksList.Name = "tracksList";
			this.tracksList.Size = new Size(176, 246);
			this.tracksList.TabIndex = 0;
			this.tracksList.SelectedIndexChanged += new EventHandler(this.tracksList_SelectedIndexChanged);
			this.titleTextBox = this.AddField("title", "Title", 0);
			this.artistTextBox = this.AddField("artist", "Artist", 1);
			this.albumTextBox = this.AddField("album", "Album", 2);
			this.genreTextBox = this.AddField("genre", "Genre", 3);
			this.yearTextBox = this.AddField("year", "Year", 4);
			this.commentTextBox = this.AddField("comment", "Comment", 5);
			this.trackLabel.Location = new Point(200, 183);
			this.trackLabel.Name = "trackLabel";
			this.trackLabel.Size = new Size(70, 20);
			this.trackLabel.Text = "Track";
			this.trackNumeric.Location = new Point(275, 180);
			this.trackNumeric.Maximum = 9999;
			this.trackNumeric.Name = "trackNumeric";
			this.trackNumeric.Size = new Size(70, 20);
			this.trackNumeric.TabIndex = 7;
			this.pictureCheckBox.Location = new Point(275, 208);
			this.pictureCheckBox.Name = "pictureCheckBox";
			this.pictureCheckBox.Size = new Size(240, 22);
			this.pictureCheckBox.TabIndex = 8;
			this.pictureCheckBox.Text = "Attach the cover picture";
			this.autoNumberCheckBox.Location = new Point(12, 268);
			this.autoNumberCheckBox.Name = "autoNumberCheckBox";
			this.autoNumberCheckBox.Size = new Size(250, 22);
			this.autoNumberCheckBox.TabIndex = 9;
			this.autoNumberCheckBox.Text = "Number the tracks in list order";
			this.useYearCheckBox.Location = new Point(12, 292);
			this.useYearCheckBox.Name = "useYearCheckBox";
			this.useYearCheckBox.Size = new Size(250, 22);
			this.useYearCheckBox.TabIndex = 10;
			this.useYearCheckBox.Text = "Write the current year";
			this.okButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.okButton.Location = new Point(359, 289);
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size(75, 25);
			this.okButton.TabIndex = 11;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.okButton_Click);
			this.cancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(440, 289);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(75, 25);
			this.cancelButton.TabIndex = 12;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(527, 326);
			this.Controls.Add(this.tracksList);
			this.Controls.Add(this.trackLabel);
			this.Controls.Add(this.trackNumeric);
			this.Controls.Add(this.pictureCheckBox);
			this.Controls.Add(this.autoNumberCheckBox);
			this.Controls.Add(this.useYearCheckBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TagsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Tags";
			((ISupportInitialize)this.trackNumeric).EndInit();
			this.ResumeLayout(false);
		}

		private List<ConversionInfo> edited;

		private int shownIndex;

		private IContainer components;

		private ListBox tracksList;

		private TextBox titleTextBox;

		private TextBox artistTextBox;

		private TextBox albumTextBox;

		private TextBox genreTextBox;

		private TextBox yearTextBox;

		private TextBox commentTextBox;

		private Label trackLabel;

		private NumericUpDown trackNumeric;

		private CheckBox pictureCheckBox;

		private CheckBox autoNumberCheckBox;

		private CheckBox useYearCheckBox;

		private Button okButton;

		private Button cancelButton;
	}
}
