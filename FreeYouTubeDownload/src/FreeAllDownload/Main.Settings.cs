/*
 * Seeds the settings store with first-run values and pushes the stored proxy settings onto a
 * downloader or playlist object. SaveDefaultSettings copies a few policy flags from propman into
 * GetProvider() directly and registers every other setting with the props saver. Some stored
 * options are the inverse of a propman forbid flag, so a policy in propman also decides which
 * options start enabled. DownloadVideo reads the proxy values that SaveDefaultSettings registered
 * and hands them to whichever of the two object types it receives.
 */
using System;
using System.Text;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.AVConverter;
using AlnoZa.Controls;
using AlnoZa.DialogForms;
using AlnoZa.GarreVik;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.PresetEditor;
using AlnoZa.SubscriptionMgr;
using AlnoZa.Utils;

namespace FreeAllDownload
{
    public partial class Main : DvsMain
    {
		private void SaveDefaultSettings()
		{
			bool forbidITunesOption = false;
			string settingName;
			int defaultFormat;

			// The title goes straight into the provider rather than through the props saver, so it
			// is taken from propman on each call instead of being kept as a user setting.
			GetProvider().Set(Defs.PN.AppTitle.ToString(), propman[App_Title_PN.ToString()]);
			IPropsSaveToHelper propsSaver;
			propsSaver = GetPropsSaver();
			propsSaver.AddStorableValue(Defs.PN.DontShowSubscriptionExpiredMsg.ToString(), false);
			propsSaver.AddStorableValue(Defs.PN.AutoPasteUrl.ToString(), false);
			propsSaver.AddStorableValue(Defs.PN.AutoStart.ToString(), false);
			propsSaver.AddStorableValue(Defs.PN.OutputFolder.ToString(), FileUtils.GetMyVideoFolderPath());
			propsSaver.AddStorableValue(Defs.PN.CurrentCulture.ToString(), LocaleUtils.DefaultLocaleName);
			propsSaver.AddStorableValue(Defs.PN.ShutDown.ToString(), false);
			propsSaver.AddStorableValue(Defs.PN.SaveOriginalFiles.ToString(), false);
			propsSaver.AddStorableValue(PN.OverrideExistingFiles.ToString(), false);
			propsSaver.AddStorableValue(PN.AddArtWork.ToString(), true);
			propsSaver.AddStorableValue(PN.NonVisualAccessSupport.ToString(), false);
			propsSaver.AddStorableValue(PN.AutoDownload.ToString(), false);
			propsSaver.AddStorableValue(PN.SaveHistory.ToString(), true);
			propsSaver.AddStorableValue(Programs.RVN.ShowInTheBrowserContextMenu.ToString(), false);
			propsSaver.AddStorableValue(PN.EnableAcceleratedDownload.ToString(), true);
			propsSaver.AddStorableValue(PN.SlotsForContentDownload.ToString(), contentDownloadSlots);
			propsSaver.AddStorableValue(PN.ThreadsForContentDownload.ToString(), threadsForContentDownload);
			propsSaver.AddStorableValue(PN.AskToPastePlaylist.ToString(), true);
			propsSaver.AddStorableValue(PN.AskToPasteAddedUrls.ToString(), true);
			propsSaver.AddStorableValue(PN.GetDetailedInfo.ToString(), true);
			propsSaver.AddStorableValue(PN.PasteVideoAsPlaylist.ToString(), false);
			propsSaver.AddStorableValue(PN.SkipDownloading.ToString(), false);
			propsSaver.AddStorableValue(Defs.PN.AutoNumberTracks.ToString(), true);
			propsSaver.AddStorableValue(Defs.PN.AutoCompleteTags.ToString(), false);
			propsSaver.AddStorableValue(Defs.PN.WriteCurrentYearToTags.ToString(), false);
			propsSaver.AddStorableValue(Defs.PN.DefaultComment.ToString(), Programs.CompanyWwwRoot);
			propsSaver.AddStorableValue(Defs.PN.AddArtwork.ToString(), true);
			// A missing propman entry leaves the flag false. If propman holds a true value, the
			// provider records ForbidPresetEditor as true and EnablePresetEditor is registered as
			// false.
			bool forbidPresetEditor = false;
			string valueName = PN.ForbidPresetEditor.ToString();
			if (propman.ContainsKey(valueName))
			{
				forbidPresetEditor = FormattingFunctions.IsTrueValue(propman[valueName]);
			}
			GetProvider().Set(PN.ForbidPresetEditor.ToString(), forbidPresetEditor);
			propsSaver.AddStorableValue(PN.EnablePresetEditor.ToString(), !forbidPresetEditor);
			valueName = Defs.PN.ForbidITunesOption.ToString();
			if (propman.ContainsKey(valueName))
			{
				forbidITunesOption = FormattingFunctions.IsTrueValue(propman[valueName]);
			}
			GetProvider().Set(Defs.PN.ForbidITunesOption.ToString(), forbidITunesOption);
			// The iTunes playlist option starts enabled only when propman does not forbid the
			// iTunes option.
			propsSaver.AddStorableValue(Defs.PN.CreateITunesPlaylist.ToString(), !forbidITunesOption);
			settingName = Defs.PN.TagsEditingEnabled.ToString();
			bool tagsEditingEnabled = false;
			if (propman.ContainsKey(settingName))
			{
				tagsEditingEnabled = FormattingFunctions.IsTrueValue(propman[settingName]);
			}
			// The tags-editing flag is only written to the provider. It gets no storable
			// counterpart.
			GetProvider().Set(Defs.PN.TagsEditingEnabled.ToString(), tagsEditingEnabled);
			propsSaver.AddStorableValue(Defs.PN.UseProxy.ToString(), false);
			propsSaver.AddStorableValue(Defs.PN.ProxyAddress.ToString(), string.Empty);
			propsSaver.AddStorableValue(Defs.PN.ProxyPort.ToString(), string.Empty);
			propsSaver.AddStorableValue(Defs.PN.ProxyUserName.ToString(), string.Empty);
			propsSaver.AddStorableValue(Defs.PN.ProxyPassword.ToString(), string.Empty);
			propsSaver.AddStorableValue(Defs.PN.LastCategoryIndex.ToString(), 0);
			propsSaver.AddStorableValue(Defs.PN.LastPresetIndex.ToString(), 0);
			propsSaver.AddStorableValue(Defs.PN.DefaultFormatIndex.ToString(), Predefs.VideoFormatToInt(downloadMode));
			// A stored format index below zero, for example -1, is replaced with the index of
			// downloadMode. Zero and above are kept as they are.
			if (GetProvider().ContainsKey(Defs.PN.DefaultFormatIndex.ToString()))
			{
				defaultFormat = GetProvider().Get<int>(Defs.PN.DefaultFormatIndex.ToString());
				if (defaultFormat < 0)
				{
					GetProvider().Set(Defs.PN.DefaultFormatIndex.ToString(), Predefs.VideoFormatToInt(downloadMode));
				}
			}
			propsSaver.AddStorableValue(Defs.PN.IncludeDownloadDate.ToString(), false);
			propsSaver.AddStorableValue(Defs.PN.IncludeUploadDate.ToString(), false);
			propsSaver.AddStorableValue(PN.EnumerateOutputFileNames.ToString(), false);
			propsSaver.AddStorableValue(PN.SeparateEnumeration.ToString(), false);
			propsSaver.AddStorableValue(Defs.PN.IncludeOriginalFileName.ToString(), true);
			propsSaver.AddStorableValue(Defs.PN.NamePrefix.ToString(), string.Empty);
			propsSaver.AddStorableValue(Defs.PN.NamePostfix.ToString(), string.Empty);
			propsSaver.AddStorableValue(Defs.PN.SeparatorIndex.ToString(), 0);
			// The size is stored as "Width,Height", so an 800 by 600 form gives "800,600".
			propsSaver.AddStorableValue(Defs.PN.FormSize.ToString(), string.Format("{0},{1}", Width, Height));
		}

		/// <summary>
		/// Despite its name, this method only applies proxy settings to obj, which may be a
		/// CVideoDownloaderClass or a VideoPlaylistClass. It takes a plain object and returns
		/// quietly for any other type.
		/// </summary>
		private void DownloadVideo(object obj)
		{
			CVideoDownloaderClass videoDownloader;
			VideoPlaylistClass playlist;

			if (Log.IsDebugEnabled)
			{
				Log.Debug("DownloadVideo. Applying proxy settings");
			}
			videoDownloader = obj as CVideoDownloaderClass;
			playlist = obj as VideoPlaylistClass;
			if (null == videoDownloader && !(obj is VideoPlaylistClass))
			{
				return;
			}
			// These start empty with port 0. When UseProxy is off, SetProxy still receives these
			// empty values.
			string proxy = "";
			int proxyPort = 0;
			string proxyUser = "";
			string proxyPassword = "";
			if (GetProvider().GetBool(Defs.PN.UseProxy.ToString()))
			{
				try
				{
					proxy = GetProvider().GetString(Defs.PN.ProxyAddress.ToString());
					proxyPort = FormattingFunctions.ParseInt(GetProvider().GetString(Defs.PN.ProxyPort.ToString()));
					proxyUser = GetProvider().GetString(Defs.PN.ProxyUserName.ToString());
					proxyPassword = GetProvider().GetString(Defs.PN.ProxyPassword.ToString());
				}
				catch (Exception ex)
				{
					// If reading or parsing fails, for example a non-numeric port, the error is
					// logged and the method returns without calling SetProxy.
					if (Log.IsErrorEnabled)
					{
						Log.Error(FApplication.StrRes.Get("Error0108") + ex.GetCombinedErrorMessage());
					}
					return;
				}
			}
			try
			{
				// The mode is 0 when there is no address, 1 when there is an address but no user
				// name, and 2 when both are set. It is used only for the trace message.
				int proxyMode = 0;
				if (!StringUtils.IsStringNullOrWhiteSpace(proxy))
				{
					proxyMode = StringUtils.IsStringNullOrWhiteSpace(proxyUser) ? 1 : 2;
				}
				// The trace is written only when the mode differs from lastProxyMode.
				if (lastProxyMode != proxyMode && Log.IsTraceEnabled)
				{
					Log.Trace(string.Format("Proxy mode: {0}", proxyMode == 0 ? "none" : proxyMode.ToString()));
				}
				if ((null != videoDownloader))
				{
					videoDownloader.SetProxy(proxy, proxyPort, proxyUser, proxyPassword);
				}
				else if ((null != playlist))
				{
					playlist.SetProxy(proxy, proxyPort, proxyUser, proxyPassword);
				}
			}
			catch (Exception ex)
			{
				// A SetProxy failure is logged, and execution still reaches the closing debug
				// message.
				if (Log.IsErrorEnabled)
				{
					Log.Error("Failed to set proxy: " + ex.GetCombinedErrorMessage());
				}
			}
			if (Log.IsDebugEnabled)
			{
				Log.Debug("DownloadVideo. Proxy settings applied");
			}
		}
    }
}
