/*
 * A fixed-size modal dialog that shows one TDownloadStatistics snapshot as two labels side by
 * side: the names on the left and the formatted values on the right, one per line. ShowForm fills
 * the values label and then blocks in ShowDialog, using the owner passed to the constructor. The
 * Close button, Enter or Escape ends the dialog with DialogResult.Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AlnoZa.GarreVik;

namespace AlnoZa.DownloadStatistics
{
	/// <summary>
	/// Shows the download engine's statistics.
	/// </summary>
	public class StatisticsForm : Form
	{
		public StatisticsForm(Form owner)
		{
			this.InitializeComponent();
			this.ownerForm = owner;
		}

		/// <summary>
		/// Shows <paramref name="statistics"/> (speeds in bytes per second, time in milliseconds) until the user closes the window.
		/// </summary>
		public DialogResult ShowForm(TDownloadStatistics statistics)
		{
			// The values must keep the order of the names in namesLabel. Hours are computed
			// separately, so elapsed times past a day still show in full. For example, 3725000 ms
			// gives "01" followed by ":02:05", which reads 01:02:05.
			this.valuesLabel.Text = string.Join(Environment.NewLine, new string[]
			{
				FormatBytes(statistics.nAverageSpeed) + "/s",
				FormatBytes(statistics.nSpeedDispersion) + "/s",
				FormatBytes(statistics.nDownloadedBytesCount),
				(statistics.nElapsedTime / 3600000).ToString("00") + TimeSpan.FromMilliseconds(statistics.nElapsedTime).ToString(@"\:mm\:ss"),
				statistics.nErrorCount.ToString(),
				FormatBytes(statistics.nAverageSizeOfReceivedPacket),
				FormatBytes(statistics.nReceivedPacketMaxSize),
				statistics.nRequestCount.ToString(),
				statistics.nEmptyResponseCount.ToString()
			});
			return this.ShowDialog(this.ownerForm);
		}

		private static string FormatBytes(ulong bytes)
		{
			string[] units = { "B", "KB", "MB", "GB" };
			double value = bytes;
			int unit = 0;
			// The loop stops at GB, so larger sizes stay in GB. For example, 3 TB shows as "3072.0
			// GB".
			while (value >= 1024 && unit < units.Length - 1)
			{
				value /= 1024;
				unit++;
			}
			// Plain bytes have no decimal place, and the other units have one. For example, 1536
			// gives "1.5 KB" and 900 gives "900 B".
			return (unit == 0 ? value.ToString("0") : value.ToString("0.0")) + " " + units[unit];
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
			this.namesLabel = new Label();
			this.valuesLabel = new Label();
			this.closeButton = new Button();
			this.SuspendLayout();
			this.namesLabel.Location = new Point(12, 12);
			this.namesLabel.Name = "namesLabel";
			this.namesLabel.Size = new Size(160, 130);
			this.namesLabel.Text = "Average speed:\nSpeed dispersion:\nDownloaded:\nElapsed time:\nErrors:\nAverage packet size:\nLargest packet:\nRequests:\nEmpty responses:";
			this.valuesLabel.Location = new Point(176, 12);
			this.valuesLabel.Name = "valuesLabel";
			this.valuesLabel.Size = new Size(120, 130);
			this.closeButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.closeButton.DialogResult = DialogResult.Cancel;
			this.closeButton.Location = new Point(221, 150);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new Size(75, 25);
			this.closeButton.TabIndex = 0;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			this.AcceptButton = this.closeButton;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.ClientSize = new Size(308, 187);
			this.Controls.Add(this.namesLabel);
			this.Controls.Add(this.valuesLabel);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StatisticsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Download statistics";
			this.ResumeLayout(false);
		}

		private Form ownerForm;

		private IContainer components;

		private Label namesLabel;

		private Label valuesLabel;

		private Button closeButton;
	}
}
