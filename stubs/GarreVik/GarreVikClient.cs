// Stand-in for the parts of the GarreVik client library that Main.EngineSettings.cs
// name: its resource strings and its constants.
namespace AlnoZa.GarreVik.Properties
{
	public static class Resources
	{
		/// <summary>Put before DownloadVideoFile.Extension (".mp4") for YoutubeRelatedTypes.GuessFormatByExt: the extension as it is.</summary>
		public const string MP4_FORMAT = "";
		public const string GarreVik_ItemDisabled_Time_Format = "yyyy-MM-dd HH:mm";
		public const string AUDIO_FOLDER_NAME = "Audio";
	}

	public static class AutoLocalizationHelper
	{
		public const string Client_GarreVikWin_Main__Cannot_find__0__task = "Looking up the task of an item";
		public const string Client_GarreVikWin_Main_ErrorCalcPercentProgress = "Cannot compute the overall progress: ";
		public const string Client_GarreVikWin_Main_PartialDownload_Item_starts_removing_downloaded_files = "Applying the default preset to an item";
		public const string Client_GarreVikWin_Main_Main_Open_folder_is_LinkItemClick = "Opening the output folder";
		public const string Client_GarreVikWin_Main_Main_Set_properties_of_engine_at_Start = "Setting the engine's output properties";
	}
}
