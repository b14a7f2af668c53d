using System;
using System.Diagnostics;
using System.Globalization;

namespace AlnoZa.Utils
{
	public static class FormattingFunctions
	{
		/// <summary>
		/// True for true, "true" (any case) and "1".
		/// </summary>
		public static bool IsTrueValue(object value)
		{
			// Convert.ToString gives "True" for true and an empty string for null, so null is
			// false.
			string text = Convert.ToString(value, CultureInfo.InvariantCulture);
			return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
		}

		public static int StrToIntDef(string text, int defaultValue)
		{
			int value;
			// A sign and leading or trailing spaces are accepted; thousands separators are not.
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static int ParseInt(string text)
		{
			return StrToIntDef(text, 0);
		}

		/// <summary>
		/// Reads "width x height" ("800x600"); leaves width and height as they are if the text is not such.
		/// </summary>
		public static void ParseSizeString(string text, ref int width, ref int height)
		{
			// Only a lower-case 'x' splits, so "800X600" leaves both values unchanged.
			string[] parts = (text ?? string.Empty).Split('x');
			int w, h;
			if (parts.Length == 2 && int.TryParse(parts[0].Trim(), out w) && int.TryParse(parts[1].Trim(), out h))
			{
				width = w;
				height = h;
			}
		}

		/// <summary>
		/// Opens a web address in the browser.
		/// </summary>
		public static void OpenUrlResource(string url)
		{
			try
			{
				Process.Start(url);
			}
			catch (Exception)
			{
			}
		}
	}

	public static class StringFunctions
	{
		public static bool IsEmpty(string text)
		{
			return string.IsNullOrEmpty(text);
		}
	}

	public static class StringUtils
	{
		public static bool IsStringNullOrWhiteSpace(string text)
		{
			return string.IsNullOrWhiteSpace(text);
		}
	}

	public static class LocaleUtils
	{
		public const string DefaultLocaleName = "en";

		/// <summary>
		/// The format with {0} set to the name of the current culture (its language, or its full name such as "pt-BR")
		/// and {1} to the number.
		/// </summary>
		public static string FormatDvsStringWithCultureName(string format, bool fullName, int number)
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			// The invariant culture has an empty name and gives "en". For "pt-BR" this gives
			// "pt-BR" with fullName, else "pt".
			string name = culture.Name.Length == 0 ? DefaultLocaleName : fullName ? culture.Name : culture.TwoLetterISOLanguageName;
			return string.Format(format, name, number);
		}

		public static string FormatCultureDependentUrl(string format, int number)
		{
			return FormatDvsStringWithCultureName(format, false, number);
		}
	}
}
