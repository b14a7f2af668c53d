namespace AlnoZa.Resources
{
	/// <summary>
	/// Texts shared by the program's windows. Its assembly also holds the embedded images.
	/// </summary>
	internal static class CommonData
	{
		/// <summary>
		/// Plain English texts, the same whatever the current culture.
		/// </summary>
		internal static string Close { get; } = "Close";

		internal static string DownloadingCompleted { get; } = "Downloading completed";

		internal static string Information { get; } = "Information";

		internal static string NotEnoughSpace { get; } = "Not enough disk space";

		internal static string OutputFolder { get; } = "Output folder";
	}
}
