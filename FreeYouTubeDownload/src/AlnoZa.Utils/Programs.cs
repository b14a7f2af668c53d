using System;

namespace AlnoZa.Utils
{
	/// <summary>
	/// The company's programs, addresses and registry keys.
	/// </summary>
	public static class Programs
	{
		public enum ID
		{
			FreeYouTubeDownload,
			FreeYouTubeToMP3Converter,
			FreeYouTubeToiPodConverter,
			FreeYouTubeToiPhoneConverter,
			FreeYouTubeToDVDConverter
		}

		/// <summary>
		/// Registry value names shared by the company's programs.
		/// </summary>
		public enum RVN
		{
			ShowInTheBrowserContextMenu
		}

		public const string CompanyWwwRoot = "www.dvdvideosoft.com";

		public const string CompanyRootUrl = "https://www.dvdvideosoft.com/";

		public const string ForumsUrlPart = "forums/";

		public const string FacebookDVSPage = "https://www.facebook.com/dvdvideosoft";

		// Templates for LocaleUtils: {0} is the culture name, {1} a number.
		public const string CompanyRedirectUrlTemplate = "https://www.dvdvideosoft.com/{0}/redirect.php?id={1}";

		/// <summary>
		/// Has no {1}; string.Format ignores the extra number.
		/// </summary>
		public const string SupportUrlTemplate = "https://www.dvdvideosoft.com/{0}/support.htm";

		public const string GuideUrlTemplate = "https://www.dvdvideosoft.com/{0}/guides/";

		public const string DVS_REG_KEY = @"Software\DVDVideoSoft";

		/// <summary>
		/// Ends in a backslash so a subkey name can be appended directly.
		/// </summary>
		public const string DVS_REG_ROOT = DVS_REG_KEY + @"\";

		/// <summary>
		/// The program of an id (the ID name); FreeYouTubeDownload when it names none.
		/// </summary>
		public static ID GetProgramID(string id)
		{
			ID program;
			// Names are case-sensitive. A failed parse leaves the first member. A number string
			// parses to that value, even one that no member has.
			Enum.TryParse(id, out program);
			return program;
		}
	}
}
