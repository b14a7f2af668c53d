using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace AlnoZa.Utils
{
	// Whether a browser lets sites set cookies (the site asks a signed-in user's cookies). A browser that is not
	// installed counts as allowing them.

	public static class IEBrowser
	{
		/// <summary>
		/// False when the Internet zone blocks all cookies (policy 0x1A10 is 3).
		/// </summary>
		public static bool CookiesEnabled
		{
			// GetValue gives 0 when the value is missing and null when the key is missing; either
			// counts as allowing cookies.
			get { return !Equals(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3", "1A10", 0), 3); }
		}
	}

	public static class ChromeBrowser
	{
		/// <summary>
		/// False when the default profile's cookie setting is "block" (2).
		/// </summary>
		public static bool CookiesEnabled
		{
			get
			{
				string[] files =
				{
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\User Data\Default\Preferences"),
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "google-chrome/Default/Preferences")
				};
				foreach (string file in files)
				{
					// Windows and Linux profile paths; the pattern matches "cookies":2 only inside
					// default_content_setting_values, before its first closing brace.
					if (File.Exists(file) && Regex.IsMatch(File.ReadAllText(file), "\"default_content_setting_values\":\\{[^}]*\"cookies\":2"))
					{
						return false;
					}
				}
				return true;
			}
		}
	}

	public static class FirefoxBrowser
	{
		/// <summary>
		/// False when a profile blocks all cookies (network.cookie.cookieBehavior is 2).
		/// </summary>
		public static bool CookiesEnabled
		{
			get
			{
				string[] folders =
				{
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\Firefox\Profiles"),
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mozilla/firefox")
				};
				foreach (string folder in folders)
				{
					if (!Directory.Exists(folder))
					{
						continue;
					}
					foreach (string profile in Directory.GetDirectories(folder))
					{
						string prefs = Path.Combine(profile, "prefs.js");
						// The text is matched as Firefox writes it, with the space; one blocking
						// profile is enough to return false.
						if (File.Exists(prefs) && File.ReadAllText(prefs).Contains("user_pref(\"network.cookie.cookieBehavior\", 2);"))
						{
							return false;
						}
					}
				}
				return true;
			}
		}
	}
}
