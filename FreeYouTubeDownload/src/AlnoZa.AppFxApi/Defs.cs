using System.Windows.Forms;

namespace AlnoZa.AppFxApi
{
	/// <summary>
	/// Names shared by the framework, the programs and their extenders.
	/// </summary>
	public static class Defs
	{
		/// <summary>
		/// Setting names (the key of a setting is the name's text).
		/// </summary>
		public enum PN
		{
			/// <summary>
			/// Keys come from the member's ToString. Renaming a member changes the registry value
			/// it reads and writes, and values stored under the old name are no longer found.
			/// </summary>
			AddArtwork,
			AppTitle,
			AppTitleWithVersion,
			AutoCompleteTags,
			AutoNumberTracks,
			AutoPasteUrl,
			AutoStart,
			Cancel,
			CheckUpdateResult,
			CreateITunesPlaylist,
			CudaAvailableInByHardwareAndDrivers,
			CurrentCulture,
			DefaultComment,
			DefaultFormatIndex,
			DontShowSubscriptionExpiredMsg,
			ExpireDate,
			ForbidITunesOption,
			FormSize,
			IncludeDownloadDate,
			IncludeOriginalFileName,
			IncludeUploadDate,
			IsActivated,
			LastCategoryIndex,
			LastPresetIndex,
			Logger,
			LogLevel,
			NamePostfix,
			NamePrefix,
			OutputFolder,
			ProxyAddress,
			ProxyPassword,
			ProxyPort,
			ProxyUserName,
			RecentlyActivated,
			SaveOriginalFiles,
			SeparatorIndex,
			ShutDown,
			TagsEditingEnabled,
			UseCuda,
			UseProxy,
			WriteCurrentYearToTags
		}

		/// <summary>
		/// What a program tells its extender.
		/// </summary>
		public enum ACT
		{
			OnShown,
			OnMainAction,
			UpdateSize,
			OnAllItemsComplete
		}
	}

	/// <summary>
	/// Lets a build of a program add to what the program does at its main moments.
	/// </summary>
	public interface IAppExtender
	{
		void DoAction(Defs.ACT action, Form form, object arg1, object arg2);

		/// <summary>The extender's answer about a setting (e.g. ShutDown: may the computer be shut down?).</summary>
		object Get(Defs.PN name);
	}

	/// <summary>
	/// The extender of a program that has none: it does nothing, lets the computer shut down and cancels nothing.
	/// </summary>
	public class DummyExtender : IAppExtender
	{
		public void DoAction(Defs.ACT action, Form form, object arg1, object arg2)
		{
		}

		public object Get(Defs.PN name)
		{
			// A boxed bool: true for ShutDown only, false for every other name, Cancel included.
			return name == Defs.PN.ShutDown;
		}
	}
}
