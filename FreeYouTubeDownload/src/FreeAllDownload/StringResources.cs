/*
 * Holds the user-facing texts as read-only static properties, each set once to a fixed English
 * string. Most are plain messages, captions or questions, used whole. Three of them are composite
 * format strings that the playlist dialog fills with string.Format, so their numbered placeholders
 * must stay in step with the order of the arguments passed there. Two others are fragments meant
 * to be joined with text built at run time.
 */
namespace FreeAllDownload
{
	/// <summary>
	/// The program's texts: messages, statuses and questions shown to the user.
	/// </summary>
	internal static class StringResources
	{
		internal static string CantDetectVideo { get; } = "Cannot detect the video.";

		internal static string ChangingFormatWillStopDownload { get; } = "Changing the format will stop the current download.";

		internal static string CheckProxySettings { get; } = "Cannot connect to the server. Please check the proxy settings.";

		internal static string ConfigureProxyServer { get; } = "You can set the proxy server in Options.";

		internal static string ContactToSupport { get; } = "Contact support";

		internal static string ConversionError { get; } = "Conversion error";

		internal static string DetectionError { get; } = "Cannot get the video info";

		internal static string DownloadInProgress { get; } = "Downloads are in progress.";

		internal static string DownloadingError { get; } = "Downloading error";

		internal static string NoVideoSelected { get; } = "No video is selected.";

		internal static string NotValidUrlsInClipboard { get; } = "This is not a valid video link.";

		/// <summary>
		/// {0} is the number of videos the search shows, {1} the playlist's total; the playlist
		/// dialog shows nothing while the search box is blank.
		/// </summary>
		internal static string PlaylistSearchFound { get; } = "Videos found: {0} of {1}";

		/// <summary>
		/// {0} is the number of videos in the playlist, {1} the free-space text for the output
		/// folder's drive.
		/// </summary>
		internal static string PlaylistSummary { get; } = "{0} videos in the playlist; free space on the output drive {1}";

		/// <summary>
		/// {0} counts checked videos, {1} all videos, {2} is a TimeSpan of the rounded total
		/// seconds and {3} the formatted size; a total of 90.4 seconds rounds to 90 and shows as
		/// 00:01:30.
		/// </summary>
		internal static string PlaylistVideosInfo { get; } = "Videos to download: {0} of {1}, duration {2}, size {3}";

		internal static string PleaseLoginToYouTube { get; } = "Please sign in to YouTube in your browser and paste the link again.";

		internal static string RTMPNotSupported { get; } = "RTMP streams are not supported";

		internal static string RedownloadQuestion { get; } = "Do you want to download it again in the new format?";

		internal static string RequesetedVideoNotAvailable { get; } = "The video is not available";

		internal static string SelectVideosToDownload { get; } = "Please check the videos you want to download.";

		internal static string SendThisLinkToSupport { get; } = "Please send this link to our support team.";

		internal static string SignInTouTubeAndPasteLinkAgain { get; } = "Sign in to YouTube in your browser and paste the link again.";

		internal static string StopDownloadQuestion { get; } = "Do you want to stop them?";

		internal static string StopProcessQuestion { get; } = "Do you want to stop the download?";

		internal static string TryProxyFromOtherCountries { get; } = "The video is not available in your country. Try a proxy server from another country.";

		internal static string URLNotSupported { get; } = "This link is not supported.";

		internal static string UrlIsProcessing { get; } = "This video is being downloaded.";

		internal static string UrlsAreProcessing { get; } = "Videos of this playlist are being downloaded.";

		internal static string VerificationCodeShallBeEnteredInTheBrowser { get; } = "YouTube asks for a verification code. Enter it in your browser, then paste the link again.";

		internal static string VideoHasAgeRestrictions { get; } = "The video has age restrictions";

		internal static string VideoHasBeenRemovedByUser { get; } = "The video has been removed by the user";

		internal static string VideoIsPartOfPlaylist { get; } = "The video is part of a playlist. Do you want to download the whole playlist?";

		internal static string VideoNotAvailableInCountry { get; } = "The video is not available in your country";

		internal static string VideoRequiresVerification { get; } = "The video requires age verification.";

		internal static string YouTubeLoginIsRequired { get; } = "YouTube sign-in is required";

		internal static string Confirm { get; } = "Confirm";

		/// <summary>
		/// Ends with a newline, so any text appended after it starts on a new line.
		/// </summary>
		internal static string DisabledCookies { get; } = "Cookies are disabled in these browsers, so some videos cannot be downloaded:\n";

		internal static string DontAskAgain { get; } = "Don't ask me again";

		internal static string ErrorPromptText { get; } = "YouTube asks for a verification code. Open the page to enter it now?";

		internal static string PlayDownloadedAudio { get; } = "Play audio";

		internal static string PlayDownloadedVideo { get; } = "Play video";

		internal static string Video { get; } = "Video";

		/// <summary>
		/// Has no subject of its own; it reads as a sentence only after text placed before it.
		/// </summary>
		internal static string VideoAlreadyInList { get; } = "is already in the list.";

		internal static string Warning { get; } = "Warning";
	}
}
