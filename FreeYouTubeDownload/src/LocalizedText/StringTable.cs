using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LocalizedText
{
	/// <summary>
	/// The program's string table: one text per id, read from the embedded resource "LocalizedText.StringTable.txt"
	/// (lines "id&lt;TAB&gt;text", where \t, \n and \\ stand for a tab, a new line and a backslash).
	/// </summary>
	internal static class StringTable
	{
		private static Dictionary<int, string> strings;

		internal static string GetString(int id)
		{
			// Loaded on first use and kept for the life of the program.
			if (strings == null)
			{
				strings = Load();
			}
			string text;
			// An unknown id gives an empty string, not an error.
			return strings.TryGetValue(id, out text) ? text : string.Empty;
		}

		private static Dictionary<int, string> Load()
		{
			Dictionary<int, string> table = new Dictionary<int, string>();
			// If the resource is missing this stream is null and the StreamReader constructor
			// throws ArgumentNullException.
			using (Stream stream = typeof(StringTable).Assembly.GetManifestResourceStream("LocalizedText.StringTable.txt"))
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					int tab = line.IndexOf('\t');
					int id;
					// Skips lines with no tab, an empty id or a non-numeric id. A repeated id
					// keeps its last text.
					if (tab > 0 && int.TryParse(line.Substring(0, tab), out id))
					{
						table[id] = Unescape(line.Substring(tab + 1));
					}
				}
			}
			return table;
		}

		private static string Unescape(string text)
		{
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					char next = text[++i];
					// Any other escaped character stands for itself, so \\ gives one backslash. A
					// lone backslash at the end is kept.
					result.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next);
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}
	}
}
