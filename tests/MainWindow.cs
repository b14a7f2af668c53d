using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.Controls;
using AlnoZa.Utils;
using FreeAllDownload;
using Microsoft.Win32;
using Xunit;

namespace FreeYouTubeDownload.Tests
{
	/// <summary>
	/// The main window as Program creates it, over fresh settings, with its output in a folder of its own; driven as a user
	/// drives it: controls found by name and clicked, dialogs answered as they open.
	/// </summary>
	internal sealed class MainWindow : IDisposable
	{
		internal readonly Main Form;
		/// <summary>
		/// A new folder for each window, so tests do not find one another's files.
		/// </summary>
		internal readonly string OutputFolder = Path.Combine(Path.GetTempPath(), "fyd-" + Guid.NewGuid().ToString("N"));
		/// <summary>The texts of the dialogs that opened, each joined into one string.</summary>
		internal readonly List<string> Dialogs = new List<string>();
		/// <summary>Answers a dialog; the default closes it as Cancel would.</summary>
		internal Action<Form> Answer = form => form.Close();
		private readonly System.Windows.Forms.Timer dialogTimer = new System.Windows.Forms.Timer();

		internal MainWindow(string[] arguments, Action<PropsProvider> settings = null, bool freshSettings = true)
		{
			if (freshSettings)
			{
				// Clears the registry settings and the saved history so that nothing from an
				// earlier window carries over.
				Registry.CurrentUser.DeleteSubKeyTree(DvsMain.appRegKey, false);
				string history = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FreeYouTubeDownload", "History");
				if (Directory.Exists(history))
				{
					Directory.Delete(history, true);
				}
			}
			// The first element is the program's name, followed by the arguments.
			Program.CommandLine = new[] { "FreeYouTubeDownload.exe" }.Concat(arguments).ToArray();
			Form = new Main();
			PropsProvider provider = Form.GetProvider();
			provider.Set("OutputFolder", OutputFolder);
			// With these questions off, pasting or adding links opens no dialog.
			provider.Set("AskToPastePlaylist", false);
			provider.Set("AskToPasteAddedUrls", false);
			if (settings != null)
			{
				// Runs after the defaults above, so a test can override them.
				settings(provider);
			}
			// The timer ticks on the window's thread, and also while a modal dialog runs its own
			// message loop, so open dialogs get answered.
			dialogTimer.Interval = 100;
			dialogTimer.Tick += (sender, e) => AnswerDialogs();
			dialogTimer.Start();
			Form.Show();
			// Start-up is taken as finished once refreshTimer has stopped.
			Assert.True(WaitUntil(() => !Get<System.Windows.Forms.Timer>("refreshTimer").Enabled), "the window did not start");
		}

		internal DliView View
		{
			get { return Get<DliView>("itemView"); }
		}

		internal T Get<T>(string field)
		{
			// Reads the non-public field of Main with this name; a wrong name throws.
			return (T)typeof(Main).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
		}

		internal void Click(string button)
		{
			Get<Button>(button).PerformClick();
		}

		/// <summary>Opens the list's context menu as a right click does (its items are set up then), and clicks the item.</summary>
		internal void ClickMenu(string menuItem)
		{
			ContextMenuStrip menu = Get<ContextMenuStrip>("itemContextMenu");
			// OnOpening and OnOpened run as a right click would run them, so the items are enabled
			// and filled for the current rows before the click.
			typeof(ToolStripDropDown).GetMethod("OnOpening", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { new System.ComponentModel.CancelEventArgs() });
			typeof(ToolStripDropDown).GetMethod("OnOpened", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { EventArgs.Empty });
			Get<ToolStripMenuItem>(menuItem).PerformClick();
		}

		/// <summary>Raises a row's action as a click on its button does.</summary>
		internal void ClickRow(DliItem item, ListItemActionType action)
		{
			typeof(DliView).GetMethod("OnRowAction", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(View, new object[] { new DliView.RowActionEventArgs(item, action, null) });
		}

		internal static DliItemInfo Info(DliItem item)
		{
			return (DliItemInfo)item.UserData;
		}

		internal DliItem Item(string url)
		{
			return View.Items.FirstOrDefault(item => item.Url.Contains(url));
		}

		/// <summary>Lets the window work until the condition holds.</summary>
		internal bool WaitUntil(Func<bool> condition, int seconds = 60)
		{
			// DoEvents runs the window's messages, the engine's calls into it and the dialog timer
			// between checks, every 20 ms.
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.Now > end)
				{
					return false;
				}
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		internal bool WaitForState(string url, DliItem.ItemState state, int seconds = 60)
		{
			// Item is null until a row for the link exists.
			return WaitUntil(() => Item(url) != null && Item(url).State == state, seconds);
		}

		private void AnswerDialogs()
		{
			// A copy of the list, because answering closes forms and changes OpenForms.
			foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
			{
				// Only visible modal dialogs other than the main window; each tick adds a new
				// entry for each one still open.
				if (dialog != Form && dialog.Visible && dialog.Modal)
				{
					// Mono's MessageBox draws its text: no control holds it.
					FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					Dialogs.Add(dialog.Text + ": " + (message == null ? "" : message.GetValue(dialog) + " ") + string.Join(" ", AllTexts(dialog)));
					Answer(dialog);
				}
			}
		}

		private static IEnumerable<string> AllTexts(Control control)
		{
			foreach (Control child in control.Controls)
			{
				yield return child.Text;
				foreach (string text in AllTexts(child))
				{
					yield return text;
				}
			}
		}

		public void Dispose()
		{
			// Any question asked while closing is answered Yes, so the window can close.
			Answer = form => form.DialogResult = DialogResult.Yes;
			Form.Close();
			WaitUntil(() => Form.IsDisposed, 10);
			// An engine thread may have asked the window to run its event while it closed: Mono runs the asked calls as
			// the window's thread takes its messages, so take them once more (else the thread waits for ever).
			Application.DoEvents();
			dialogTimer.Dispose();
		}
	}
}
