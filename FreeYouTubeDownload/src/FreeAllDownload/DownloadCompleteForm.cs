/*
 * Shows a fixed-size modal dialog after a download finishes, offering to open the output folder or
 * to close. ShowModal applies localized captions, stores the folder and then blocks in ShowDialog.
 * The Load handler centers the dialog on the parent form when one was passed in.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AlnoZa.Resources;
using AlnoZa.Utils;

namespace FreeAllDownload
{
	public class DownloadCompleteForm : Form
	{
		public DownloadCompleteForm()
		{
			this.InitializeComponent();
		}

		public DownloadCompleteForm(Form parent)
		{
			this.InitializeComponent();
			this.parentForm = parent;
		}

		private void okBtn_Click(object sender, EventArgs e)
		{
			// If the folder is missing, the click does nothing. Otherwise the shell opens the
			// path. okBtn sets no DialogResult, so the dialog stays open.
			if (!System.IO.Directory.Exists(this.outputFolder))
			{
				return;
			}
			ProcessStartInfo startInfo = new ProcessStartInfo(this.outputFolder);
			Process.Start(startInfo);
		}

		public DialogResult ShowModal(string outputFolder)
		{
			this.cancelBtn.Text = CommonData.Close;
			this.okBtn.Text = CommonData.OutputFolder;
			this.Text = CommonData.DownloadingCompleted;
			// This is stored before ShowDialog because okBtn_Click reads it while the dialog is
			// open.
			this.outputFolder = outputFolder;
			return this.ShowDialog();
		}

		private void DownloadCompleteForm_Load(object sender, EventArgs e)
		{
			// The parameterless constructor leaves parentForm null, so the dialog keeps its
			// default position.
			if (this.parentForm != null)
			{
				WindowUtils.CenterToParent(this, this.parentForm);
			}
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
			this.okBtn = new Button();
			this.cancelBtn = new Button();
			this.SuspendLayout();
			this.okBtn.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.okBtn.Font = new Font(LocalizedText.StringTable.GetString(30628), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.okBtn.ImeMode = ImeMode.NoControl;
			this.okBtn.Location = new Point(20, 33);
			this.okBtn.Name = LocalizedText.StringTable.GetString(30644);
			this.okBtn.Size = new Size(147, 27);
			this.okBtn.TabIndex = 0;
			this.okBtn.Text = LocalizedText.StringTable.GetString(30666);
			this.okBtn.UseVisualStyleBackColor = true;
			this.okBtn.Click += new EventHandler(this.okBtn_Click);
			this.cancelBtn.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.cancelBtn.DialogResult = DialogResult.OK;
			this.cancelBtn.Font = new Font(LocalizedText.StringTable.GetString(30702), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.cancelBtn.ImeMode = ImeMode.NoControl;
			this.cancelBtn.Location = new Point(185, 33);
			this.cancelBtn.Name = LocalizedText.StringTable.GetString(30718);
			this.cancelBtn.Size = new Size(117, 27);
			this.cancelBtn.TabIndex = 1;
			this.cancelBtn.Text = LocalizedText.StringTable.GetString(30738);
			this.cancelBtn.UseVisualStyleBackColor = true;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new Size(322, 92);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = LocalizedText.StringTable.GetString(30752);
			this.Text = LocalizedText.StringTable.GetString(30796);
			this.Load += new EventHandler(this.DownloadCompleteForm_Load);
			this.ResumeLayout(false);
		}

		private string outputFolder;

		private Form parentForm;

		private IContainer components;

		private Button okBtn;

		private Button cancelBtn;
	}
}
