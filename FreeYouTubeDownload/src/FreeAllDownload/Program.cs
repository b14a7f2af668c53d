using System;
using System.Windows.Forms;

namespace FreeAllDownload
{
	/// <summary>
	/// The start: creates the main window and runs it.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// The command line the main window reads its links and link files from: the program, then the arguments.
		/// </summary>
		internal static string[] CommandLine;

		[STAThread]
		private static void Main(string[] args)
		{
			// Unlike args, GetCommandLineArgs keeps the program path at index 0.
			CommandLine = Environment.GetCommandLineArgs();
			Application.EnableVisualStyles();
			// Must run before any window is created, or WinForms throws.
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Main());
		}
	}
}
