using AlnoZa.AppFx;

namespace FreeAllDownload
{
	public partial class Main : DvsMain
	{
		/// <summary>
		/// The program's own setting names. Some are also in AlnoZa.AppFxApi.Defs.PN (OutputFolder, AddArtwork...):
		/// keys are compared without case, so both name one setting.
		/// </summary>
		internal enum PN
		{
			/// <summary>
			/// Setting keys come from ToString() on these members, so renaming a member changes the
			/// key it reads and writes.
			/// </summary>
			AddArtWork,
			AddArtwork,
			AppTitle,
			AskToPasteAddedUrls,
			AskToPastePlaylist,
			AutoDownload,
			DefaultComment,
			DefaultFormatIndex,
			EnableAcceleratedDownload,
			EnablePresetEditor,
			EnumerateOutputFileNames,
			ForbidPresetEditor,
			FormSize,
			GetDetailedInfo,
			NonVisualAccessSupport,
			OutputFolder,
			OverrideExistingFiles,
			PasteAddedUrls,
			PasteVideoAsPlaylist,
			SaveHistory,
			SeparateEnumeration,
			SkipDownloading,
			SlotsForContentDownload,
			ThreadsForContentDownload,
			WriteCurrentYearToTags
		}
	}
}
