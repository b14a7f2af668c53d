/*
 * Shows a small modal dialog that lists an item's files as radio buttons and lets the user pick
 * the one to download. ShowDialog(info, ...) stores the item, fills the panel, places the window
 * and then shows it. On OK, the checked and enabled button's id goes into chosenFileId, and only a
 * changed id raises SelectedFormatChanged, so Cancel or an unchanged pick reports nothing.
 * DisableRadioButtons can freeze the list while the dialog is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AlnoZa.Utils;
using VideoFileSorting;
using VideoFileInfo = AlnoZa.Utils.YoutubeRelatedTypes.VideoFileInfo;

namespace FreeAllDownload
{
	/// <summary>
	/// Lists the files of an item, largest frame first, and reports the file the user picks.
	/// </summary>
	public class FormatsForm : Form
	{
		public delegate void SelectedFormatChangedHandler(DliItemInfo info, ulong fileId);

		/// <summary>
		/// Raised after OK closed the dialog, when the user picked another file than the item's selected one.
		/// </summary>
		public event SelectedFormatChangedHandler SelectedFormatChanged;

		public FormatsForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Shows the files of <paramref name="info"/> at <paramref name="location"/> (screen point);
		/// when <paramref name="canChange"/> is false they are shown only.
		/// </summary>
		public DialogResult ShowDialog(DliItemInfo info, Point location, bool canChange)
		{
			this.info = info;
			// Starting from the current pick means a read-only or untouched list leaves the id
			// equal, so no event is raised.
			this.chosenFileId = info.SelectedItemFileId;
			this.FillFiles(canChange);
			Rectangle screen = Screen.GetWorkingArea(location);
			// Clamps the point so the whole window stays on the working area. For example, a right
			// edge of 1920, a width of 300 and an X of 1800 give an X of 1620.
			this.Location = new Point(Math.Max(screen.Left, Math.Min(location.X, screen.Right - this.Width)),
				Math.Max(screen.Top, Math.Min(location.Y, screen.Bottom - this.Height)));
			DialogResult result = this.ShowDialog();
			if (result == DialogResult.OK && this.chosenFileId != this.info.SelectedItemFileId && this.SelectedFormatChanged != null)
			{
				this.SelectedFormatChanged(this.info, this.chosenFileId);
			}
			return result;
		}

		/// <summary>
		/// Makes the files read-only when the shown item is <paramref name="itemId"/> (its download state changed).
		/// </summary>
		public void DisableRadioButtons(ulong itemId)
		{
			if (this.info == null || this.info.Id != itemId)
			{
				return;
			}
			foreach (Control radio in this.filesPanel.Controls)
			{
				radio.Enabled = false;
			}
		}

		private void FillFiles(bool canChange)
		{
			// The files are sorted as a copy, so the item's own ItemFiles keep their order.
			List<VideoFileInfo> files = new List<VideoFileInfo>();
			if (this.info != null && this.info.ItemFiles != null)
			{
				foreach (VideoFileInfo file in this.info.ItemFiles)
				{
					files.Add(file);
				}
			}
			files.Sort(new VideoFrameHeightComparer());

			this.filesPanel.Controls.Clear();
			int width = 264;
			for (int i = 0; i < files.Count; i++)
			{
				RadioButton radio = new RadioButton();
				radio.AutoSize = true;
				radio.UseMnemonic = false;
				// Rows are 24 pixels apart, starting at y 4. The panel widens to the widest row
				// plus 8, and is never narrower than 264.
				radio.Location = new Point(8, 4 + i * 24);
				radio.Name = "file" + files[i].Id;
				radio.Text = files[i].ToString() + "   " + files[i].GetSizeStr();
				radio.Tag = files[i].Id;
				radio.Checked = files[i].Id == this.info.SelectedItemFileId;
				radio.Enabled = canChange;
				this.filesPanel.Controls.Add(radio);
				width = Math.Max(width, radio.Right + 8);
			}
			// The height is the number of rows times 24, plus 8, counting at least one row. With 3
			// files the height is 80, so the panel ends at 88 and the client area is 136 high,
			// leaving 48 for the buttons.
			this.filesPanel.Size = new Size(width, Math.Max(1, files.Count) * 24 + 8);
			this.ClientSize = new Size(this.filesPanel.Right + 8, this.filesPanel.Bottom + 48);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			foreach (RadioButton radio in this.filesPanel.Controls)
			{
				if (radio.Checked && radio.Enabled)
				{
					// Tag holds the boxed ulong id set in FillFiles. A disabled row is skipped,
					// which keeps the id taken in ShowDialog.
					this.chosenFileId = (ulong)radio.Tag;
				}
			}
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

		private void InitializeComponent()
		{
			this.filesPanel = new Panel();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			this.filesPanel.Location = new Point(8, 8);
			this.filesPanel.Name = "filesPanel";
			this.filesPanel.Size = new Size(264, 32);
			this.filesPanel.TabIndex = 0;
			this.okButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.okButton.Location = new Point(116, 45);
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size(75, 25);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.okButton_Click);
			this.cancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(197, 45);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(75, 25);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(280, 80);
			this.Controls.Add(this.filesPanel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormatsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Formats";
			this.ResumeLayout(false);
		}

		private DliItemInfo info;

		private ulong chosenFileId;

		private IContainer components;

		private Panel filesPanel;

		private Button okButton;

		private Button cancelButton;
	}
}
