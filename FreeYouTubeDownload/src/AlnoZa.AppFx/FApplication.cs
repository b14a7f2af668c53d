using System;
using System.Collections.Generic;
using System.Text;

namespace AlnoZa.AppFx
{
	/// <summary>
	/// The framework's own texts.
	/// </summary>
	public static class FApplication
	{
		public static readonly TextTable StrRes = new TextTable();

		public class TextTable
		{
			/// <summary>
			/// Keys are compared with case.
			/// </summary>
			private readonly Dictionary<string, string> texts = new Dictionary<string, string>
			{
				{ "Error0108", "Cannot read the proxy settings: " }
			};

			/// <summary>The text for the key; the key itself when there is none.</summary>
			public string Get(string key)
			{
				string text;
				// An unknown key comes back as itself, so a missing text shows its key rather than
				// null.
				return texts.TryGetValue(key, out text) ? text : key;
			}
		}
	}

	/// <summary>
	/// How far a long task has gone, as the main form shows it.
	/// </summary>
	public enum UIProgressState
	{
		NoProgress,
		Paused
	}

	/// <summary>
	/// A code module the program needs is not there.
	/// </summary>
	public class ModuleMissingException : Exception
	{
		public ModuleMissingException(string moduleName)
			: base(string.Format("The module {0} is missing.", moduleName))
		{
		}
	}

	public static class ExceptionExtensions
	{
		/// <summary>The messages of the exception and of the ones inside it, in one line.</summary>
		public static string GetCombinedErrorMessage(this Exception ex)
		{
			StringBuilder text = new StringBuilder();
			// From the outermost exception inward, joined by single spaces: "Download failed."
			// over "Timed out." gives "Download failed. Timed out."
			for (Exception e = ex; e != null; e = e.InnerException)
			{
				if (text.Length > 0)
				{
					text.Append(" ");
				}
				text.Append(e.Message);
			}
			return text.ToString();
		}
	}
}
