/*
 * Puts download items back into a waiting state and restarts their tasks, refreshes the main
 * window on a timer tick, and picks up a new activation from the registry. It also feeds
 * command-line arguments into the URL list and moves tag settings between the item list and
 * conversion info objects. A multi-item keeps a DliItemInfo in UserData, and most methods here
 * walk its SubItems. CollectSelectedConversions and DistributeConversionInfos walk the selection
 * in the same order, so a list gathered by the first can be written back by the second, one entry
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using AlnoZa.Utils;
using AlnoZa.MediaDownloaderEngine;
using AlnoZa.Controls;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using App.Presets;
using Defs = AlnoZa.AppFxApi.Defs;

namespace FreeAllDownload
{
	public partial class Main : DvsMain
	{
		/// <summary>
		/// Resets an item, or one of its sub-items, to a waiting state with zero progress, and
		/// returns unchanged when the item has no info. A multi-item goes to Ready only once its
		/// info reports sub-items ready to download; until then it goes to Opening.
		/// </summary>
		private void UpdateItemState(DliItem objItem, ulong nSubItemId)
		{
			DliItemInfo oInfo = null;

			if (DvsMain.Log.IsDebugEnabled)
			{
				DvsMain.Log.Debug(LocalizedText.StringTable.GetString(10928));
			}

			if (!DownloadItemHelper.TryGetItemInfo(objItem, out oInfo))
			{
				return;
			}

			if (objItem.Kind == DliItem.ItemKind.MultiItem)
			{
				objItem.State = oInfo.ItemsReadyToDownload ? DliItem.ItemState.Ready : DliItem.ItemState.Opening;
				objItem.Progress = 0;
				return;
			}

			// A non-zero id targets one sub-item only, and the parent is left alone. If no
			// sub-item has that id, nothing changes.
			if (nSubItemId > 0)
			{
				DliItem objChangedItem;
				if (DownloadItemHelper.TryFindItem(nSubItemId, oInfo.SubItems, out objChangedItem))
				{
					objChangedItem.State = DliItem.ItemState.Ready;
					objChangedItem.Progress = 0;
				}
				return;
			}

			// An item with a video count of zero goes back to Opening, not Ready.
			objItem.State = objItem.VideoCount > 0 ? DliItem.ItemState.Ready : DliItem.ItemState.Opening;
			objItem.Progress = 0;

			// Only checked sub-items that IsItemActive accepts are reset; the others keep their
			// state and progress.
			foreach (DliItem oSubItem in oInfo.CheckedSubItems)
			{
				if (!DownloadItemHelper.IsItemActive(oSubItem))
					continue;

				oSubItem.State = DliItem.ItemState.Ready;
				oSubItem.Progress = 0;
			}
		}

		/// <summary>
		/// Returns without change when the item has no task or no info. If the info was detected,
		/// only the download is restarted and the item shows Downloading; otherwise the whole task
		/// restarts and the item shows Opening.
		/// </summary>
		private void ResumeItem(DliItem objItem)
		{
			ITask objTask;
			DliItemInfo objInfo;

			if (DvsMain.Log.IsDebugEnabled)
			{
				DvsMain.Log.Debug(LocalizedText.StringTable.GetString(10980));
			}

			if (!TryGetTask(objItem, out objTask))
			{
				return;
			}

			if (!DownloadItemHelper.TryGetItemInfo(objItem, out objInfo))
			{
				return;
			}

			if (objInfo != null && objInfo.InfoDetectedSuccessfully)
			{
				objItem.State = DliItem.ItemState.Downloading;
				objTask.RestartDownload();
			}
			else
			{
				objItem.State = DliItem.ItemState.Opening;
				objTask.Restart();
			}
		}

		/// <summary>
		/// Makes the same choice as ResumeItem but can target a sub-item of a multi-item. The state
		/// change goes to the found sub-item, and if that sub-item has its own info, that info
		/// decides which restart is used.
		/// </summary>
		private void RestartItem(DliItem objItem, ulong nSubItemId)
		{
			ITask objTask;
			DliItem oChangedItem;
			DliItemInfo objInfo;

			if (DvsMain.Log.IsDebugEnabled)
			{
				DvsMain.Log.Debug(LocalizedText.StringTable.GetString(11036));
			}

			if (!TryGetTask(objItem, out objTask))
			{
				return;
			}

			objInfo = null;
			DliItem objTargetItem = objItem;

			// If the sub-item is not found, the parent and its info are used instead, but the id
			// is still passed to the task below.
			if (DownloadItemHelper.TryGetItemInfo(objItem, out objInfo) && objItem.IsMultiItem)
			{
				if (DownloadItemHelper.TryFindItem(nSubItemId, objInfo.SubItems, out oChangedItem))
				{
					objTargetItem = oChangedItem;

					DliItemInfo objSubItemInfo;
					if (DownloadItemHelper.TryGetItemInfo(oChangedItem, out objSubItemInfo))
					{
						objInfo = objSubItemInfo;
					}
				}
			}

			if (objInfo != null && objInfo.InfoDetectedSuccessfully)
			{
				objTargetItem.State = DliItem.ItemState.Downloading;

				// nSubItemId is unsigned, so this test is true only for zero, which restarts the
				// whole task.
				if (nSubItemId <= 0)
				{
					objTask.RestartDownload();
				}
				else
				{
					objTask.RestartDownload(nSubItemId);
				}
			}
			else
			{
				objTargetItem.State = DliItem.ItemState.Opening;

				if (nSubItemId <= 0)
				{
					objTask.Restart();
				}
				else
				{
					objTask.Restart(nSubItemId);
				}
			}
		}

		/// <summary>
		/// The timer is turned off first, so the refresh runs once until something enables the
		/// timer again.
		/// </summary>
		private void OnRefreshTimerTick(object sender, System.EventArgs e)
		{
			SetTimerEnabled(refreshTimer, false);

			if (GetProvider().GetBool(Main.PN.SaveHistory.ToString()))
			{
				ReloadHistory();
			}

			itemView.Refresh();

			// Command-line inputs are added after the view refresh and before the download state
			// is applied.
			AddInputFiles();
			ApplyDownloadState();
			UpdateHintAndUrlState();

			// With auto-paste on, any clipboard text is passed to AddUrls the same way as
			// command-line URLs.
			if (GetProvider().GetBool(Defs.PN.AutoPasteUrl.ToString()))
			{
				if (ClipboardHasText())
				{
					AddUrls((string)GetClipboardText(), true, false, true);
				}
			}
		}

		/// <summary>
		/// Does nothing once activated. A RecentlyActivated value under the app key in
		/// HKEY_CURRENT_USER marks a new activation. Subscription info is then read, and
		/// activation, expiry and accelerated download are stored in the provider. The value is
		/// deleted afterwards, so the step runs once per activation. Any exception ends the method
		/// silently.
		/// </summary>
		private void CheckActivation()
		{
			if (m_bIsActivated)
				return;

			if (Log.IsDebugEnabled)
			{
				Log.Debug("Write fuckers none -active copy key");
			}

			try
			{
				Regedit objReg = new Regedit(Regedit.HKEY.HKEY_CURRENT_USER, Programs.DVS_REG_KEY, true);
				objReg.Open(true);
				if (!objReg.IsValueExists(Defs.PN.RecentlyActivated.ToString()))
					return;

				ReadSubscriptionInfo();
				GetProvider().Set(Defs.PN.IsActivated.ToString(), m_bIsActivated);
				GetProvider().Set(Defs.PN.ExpireDate.ToString(), expireDate);
				GetProvider().Set(Main.PN.EnableAcceleratedDownload.ToString(), true);
				objReg.DeleteValue(Defs.PN.RecentlyActivated.ToString(), false);

				if (m_bIsActivated && IsFormAvailable(GetSubscriptionOptionsForm()) && IsFormAvailable(GetSubscriptionOptionsForm()))
				{
					GetSubscriptionOptionsForm().UpdateControlValues();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Argument zero is skipped. An argument whose extension matches the localized string is
		/// read as a file of URLs; any other argument goes to AddUrls as URL text. Arguments whose
		/// extension cannot be read are skipped, and pending events are processed before each
		/// argument.
		/// </summary>
		private void AddInputFiles()
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(11152));
			}

			string[] arrArgs = (string[])GetCommandLineArgs();

			for (int nIdx = 1; nIdx < arrArgs.Length; nIdx++)
			{
				ProcessPendingEvents();

				string strExtension = "";
				try
				{
					strExtension = (string)GetFileExtension(arrArgs[nIdx]);
				}
				catch (Exception)
				{
					continue;
				}

				if (CompareTextIgnoreCase(strExtension, LocalizedText.StringTable.GetString(11196), true) != 0)
				{
					AddUrls(arrArgs[nIdx], true, false, true);
				}
				else
				{
					LoadUrlsFromFile(arrArgs[nIdx]);
				}
			}
		}

		private void ReleaseResources()
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug("Cleanup");
			}

			// The engine is disposed first. Provider values are written before the view and
			// subscription resources are released.
			downloadEngine.Dispose();
			// The events the engine sent before it stopped: its threads wait until the window has taken them.
			Application.DoEvents();
			WriteProviderValues();
			ReleaseViewResources();
			ReleaseSubscriptionResources();
		}

		/// <summary>
		/// Pushes the current year and artwork settings into the ConversionInfo of every item and
		/// sub-item in the view. Year becomes the current year as text, or an empty string when the
		/// option is off. Items with no conversion, or one of another type, are skipped.
		/// </summary>
		private void ApplyTagOptions()
		{
			foreach (DliItem objItem in itemView.Items)
			{
				if (objItem.IsMultiItem)
				{
					foreach (DliItem objSubItem in ((DliItemInfo)objItem.UserData).SubItems)
					{
						DliItemInfo objSubItemInfo = (DliItemInfo)objSubItem.UserData;
						if (objSubItemInfo.ConvItem == null)
							continue;

						ConversionInfo objConvInfo = objSubItemInfo.ConvItem.Info as ConversionInfo;
						if (objConvInfo == null)
							continue;

						objConvInfo.Year = GetProvider().GetBool(Defs.PN.WriteCurrentYearToTags.ToString()) ? GetNow().Year.ToString() : "";
						objConvInfo.AttachPicture = GetProvider().GetBool(Defs.PN.AddArtwork.ToString());
					}

					continue;
				}

				DliItemInfo oInfo = (DliItemInfo)objItem.UserData;
				if (oInfo.ConvItem == null)
					continue;

				ConversionInfo objInfo = oInfo.ConvItem.Info as ConversionInfo;
				if (objInfo == null)
					continue;

				objInfo.Year = GetProvider().GetBool(Defs.PN.WriteCurrentYearToTags.ToString()) ? GetNow().Year.ToString() : "";
				objInfo.AttachPicture = GetProvider().GetBool(Defs.PN.AddArtwork.ToString());
			}
		}

		/// <summary>
		/// Returns the ConversionInfo objects of the selected items in selection order, with a
		/// multi-item contributing one per sub-item in SubItems order. objState stays null unless
		/// exactly one multi-item is selected; in that case it comes from that item's StateData,
		/// with the auto-number and year options applied.
		/// </summary>
		private IList<ConversionInfo> CollectSelectedConversions(bool bSkip, out TagsFormStateData objState)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug("GetSelectedConversionInfos");
			}

			List<ConversionInfo> objConversionInfos = new List<ConversionInfo>();

			objState = null;
			IList<DliItem> selection = itemView.SelectedItems;
			if (selection.Count == 1)
			{
				DliItem oItem = selection[0];
				if (oItem.IsMultiItem)
				{
					objState = ((DliItemInfo)oItem.UserData).ConvItem.StateData;
					objState.AutoNumberTracks = GetProvider().GetBool(Defs.PN.AutoNumberTracks.ToString());
					objState.UseYear = GetProvider().GetBool(Defs.PN.WriteCurrentYearToTags.ToString());
				}
			}

			foreach (DliItem objItem in itemView.SelectedItems)
			{
				if (objItem.IsMultiItem)
				{
					foreach (DliItem objSubItem in ((DliItemInfo)objItem.UserData).SubItems)
					{
						if (((DliItemInfo)objSubItem.UserData).ConvItem == null)
							continue;

						ConversionInfo objInfo = ((DliItemInfo)objSubItem.UserData).ConvItem.Info as ConversionInfo;
						if (objInfo == null)
							continue;

						objConversionInfos.Add(objInfo);
					}
				}
				else
				{
					if (((DliItemInfo)objItem.UserData).ConvItem == null)
						continue;

					ConversionInfo objInfo = ((DliItemInfo)objItem.UserData).ConvItem.Info as ConversionInfo;
					if (objInfo == null)
						continue;

					objConversionInfos.Add(objInfo);
				}
			}

			return objConversionInfos;
		}

		/// <summary>
		/// Writes infos back in the same walk as CollectSelectedConversions. A slot takes the next
		/// info only if its current Info is a ConversionInfo. For example, a multi-item with
		/// sub-items A (converted) and B (none) followed by item C takes [A, C] as A at index 0, B
		/// skipped, and C at index 1.
		/// </summary>
		private void DistributeConversionInfos(IList<ConversionInfo> infos, TagsFormStateData objState = null)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug("SetSelectedConversionInfos");
			}

			int nIdx = 0;
			// The first entry's artwork flag becomes the stored setting, so infos must hold at
			// least one entry.
			GetProvider().Set(Main.PN.AddArtWork.ToString(), infos[0].AttachPicture);

			foreach (DliItem objItem in itemView.SelectedItems)
			{
				if (objItem.IsMultiItem)
				{
					foreach (DliItem objSubItem in ((DliItemInfo)objItem.UserData).SubItems)
					{
						if (nIdx < infos.Count && ((DliItemInfo)objSubItem.UserData).ConvItem != null && ((DliItemInfo)objSubItem.UserData).ConvItem.Info is ConversionInfo)
						{
							((DliItemInfo)objSubItem.UserData).ConvItem.Info = infos[nIdx++];
						}
					}

					// Each selected multi-item gets its own copy of objState.
					if (objState != null)
					{
						((DliItemInfo)objItem.UserData).ConvItem.StateData = new TagsFormStateData(objState);
					}
				}
				else
				{
					if (nIdx < infos.Count && ((DliItemInfo)objItem.UserData).ConvItem != null && ((DliItemInfo)objItem.UserData).ConvItem.Info is ConversionInfo)
					{
						((DliItemInfo)objItem.UserData).ConvItem.Info = infos[nIdx++];
					}
				}
			}
		}

		/// <summary>
		/// Fires OnMainAction on the extender and then reads its Cancel value. A DummyExtender or a
		/// null value leaves bCanceled false.
		/// </summary>
		private void QueryCancel(out bool bCanceled)
		{
			bCanceled = false;
			appExtender.DoAction(Defs.ACT.OnMainAction, this, null, null);

			if (appExtender is DummyExtender)
			{
				return;
			}

			object oCancel = appExtender.Get(Defs.PN.Cancel);
			bCanceled = oCancel != null && (bool)oCancel;
		}
	}
}
