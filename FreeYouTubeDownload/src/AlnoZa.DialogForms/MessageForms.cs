/*
 * Builds small modal dialogs and passes plain message boxes through to MessageBox.Show.
 * DialogFormsApi.ShowDialog lays out a two-column table: an optional icon in the first cell, the
 * text beside it, an optional extra control under the text, and a button row under that.
 * CheckedMessageBox adds a check box as that extra control and reads its state after the dialog
 * closes. LinkedMessageBox adds a link label that starts the given URL. MessageForms and
 * MessageBoxEx forward their arguments to MessageBox.Show unchanged.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.DialogForms
{
	/// <summary>
	/// Builds the dialogs the message boxes below show: an icon, a text, an extra control under it and a row of buttons.
	/// </summary>
	public static class DialogFormsApi
	{
		/// <summary>
		/// Returns the DialogResult of the button that closed the form. At least one button is
		/// required, because the accept and cancel buttons are taken from the row's first and last
		/// controls.
		/// </summary>
		internal static DialogResult ShowDialog(IWin32Window owner, string caption, string text, Icon icon, Control extra, params DialogResult[] buttons)
		{
			// The using block disposes the form and its child controls, including the extra
			// control, once ShowDialog returns.
			using (Form form = new Form())
			{
				form.Text = caption;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MaximizeBox = false;
				form.MinimizeBox = false;
				form.ShowInTaskbar = false;
				form.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
				form.AutoSize = true;
				form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

				TableLayoutPanel table = new TableLayoutPanel();
				table.AutoSize = true;
				table.ColumnCount = 2;
				table.Padding = new Padding(10);
				if (icon != null)
				{
					PictureBox picture = new PictureBox();
					picture.Image = icon.ToBitmap();
					picture.SizeMode = PictureBoxSizeMode.AutoSize;
					table.Controls.Add(picture, 0, 0);
				}
				Label label = new Label();
				label.Text = text;
				label.AutoSize = true;
				// A maximum width of 420 with a height of 0 makes the label wrap at 420 pixels and
				// grow in height as needed.
				label.MaximumSize = new Size(420, 0);
				label.Margin = new Padding(10, 10, 3, 10);
				table.Controls.Add(label, 1, 0);
				if (extra != null)
				{
					table.Controls.Add(extra, 1, 1);
				}

				FlowLayoutPanel row = new FlowLayoutPanel();
				row.AutoSize = true;
				row.Anchor = AnchorStyles.Right;
				foreach (DialogResult result in buttons)
				{
					Button button = new Button();
					// Button captions come from the enum names, so Yes shows "Yes" and No shows
					// "No".
					button.Text = result == DialogResult.OK ? "OK" : result.ToString();
					button.DialogResult = result;
					row.Controls.Add(button);
				}
				table.Controls.Add(row, 1, 2);
				form.Controls.Add(table);
				// Enter triggers the first button and Esc the last. With a single OK button, Esc
				// also returns OK.
				form.AcceptButton = (IButtonControl)row.Controls[0];
				form.CancelButton = (IButtonControl)row.Controls[row.Controls.Count - 1];
				return form.ShowDialog(owner);
			}
		}
	}

	public static class MessageBoxEx
	{
		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(owner, text, caption, buttons, icon);
		}

		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			return MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
		}
	}

	public static class MessageForms
	{
		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBoxEx.Show(owner, text, caption, buttons, icon);
		}
	}

	/// <summary>
	/// A Yes/No question with a check box under it (e.g. "Don't ask again").
	/// </summary>
	public class CheckedMessageBox
	{
		private readonly Form owner;

		public CheckedMessageBox(Form owner)
		{
			this.owner = owner;
		}

		public DialogResult Show(string caption, string text, string checkText, out bool isChecked)
		{
			CheckBox box = new CheckBox();
			box.Text = checkText;
			box.AutoSize = true;
			// Because No is the last button, Esc answers No. The check box state is copied out
			// after the dialog returns.
			DialogResult result = DialogFormsApi.ShowDialog(owner, caption, text, SystemIcons.Question, box, DialogResult.Yes, DialogResult.No);
			isChecked = box.Checked;
			return result;
		}
	}

	/// <summary>
	/// A message, with a link under it when there is somewhere to learn more.
	/// </summary>
	public class LinkedMessageBox
	{
		private readonly Form owner;

		public LinkedMessageBox(Form owner)
		{
			this.owner = owner;
		}

		public void Show(string caption, string message, string linkText, string url)
		{
			LinkLabel link = new LinkLabel();
			link.Text = linkText;
			link.AutoSize = true;
			// Any exception from starting the URL is caught and ignored, so the dialog stays open.
			link.LinkClicked += delegate
			{
				try
				{
					Process.Start(url);
				}
				catch (Exception)
				{
				}
			};
			DialogFormsApi.ShowDialog(owner, caption, message, SystemIcons.Error, link, DialogResult.OK);
		}

		public void Show(string caption, string message, bool asWarning)
		{
			// With asWarning set the warning icon is shown, otherwise the information icon; no
			// extra control is added.
			DialogFormsApi.ShowDialog(owner, caption, message, asWarning ? SystemIcons.Warning : SystemIcons.Information, null, DialogResult.OK);
		}
	}
}
