/*
 * Moves download list items and their sub-items between states (Ready, Enqueued, Downloading,
 * Processing, Paused, Completed, Cancelled) and passes pause, resume and stop calls to the ITask
 * found for the item. Most actions first look up the task with TryGetTask and return quietly if
 * there is none. Sub-items of a multi-item entry are reached through
 * DownloadItemHelper.TryGetItemInfo, and a subItemId of zero means the whole item.
 * ResumePausedItem resumes the task and then calls StartItem to set states again. CancelItem stops
 * the task without updating state, sets the final states itself, then notifies and refreshes the
 * view.
 */
using System.Windows.Forms;
using AlnoZa.Utils;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Controls;
using AlnoZa.Resources;
using AlnoZa.MediaDownloaderEngine;
using App.Presets;

namespace FreeAllDownload
{
	public partial class Main : DvsMain
	{
		/// <summary>
		/// Only checked sub-items still in Ready are promoted, so Paused, Completed or Failed
		/// sub-items keep their state.
		/// </summary>
		private void EnqueueItem(DliItem dliItem)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(10368));
			}
			dliItem.State = DliItem.ItemState.Enqueued;
			if (!dliItem.IsMultiItem)
			{
				return;
			}
			DliItemInfo dliItemInfo;
			if (DownloadItemHelper.TryGetItemInfo(dliItem, out dliItemInfo) && dliItemInfo.SubItems != null)
			{
				foreach (var dliSubItem in dliItemInfo.CheckedSubItems)
				{
					if (dliSubItem.State == DliItem.ItemState.Ready)
					{
						dliSubItem.State = DliItem.ItemState.Enqueued;
					}
				}
			}
		}
		private void PauseItem(DliItem dliItem)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(10428));
			}
			ITask task;
			if (!TryGetTask(dliItem, out task))
			{
				return;
			}
			// MarkItemPaused must run before the state test below: an item that was Downloading,
			// Processing or Enqueued is now Paused and the task is paused, an item still Ready has
			// its task stopped, and any other state leaves the task alone.
			MarkItemPaused(dliItem);
			if (dliItem.State == DliItem.ItemState.Paused)
			{
				task.Pause();
			}
			else if (dliItem.State == DliItem.ItemState.Ready)
			{
				task.Stop();
			}
		}
		private void PauseItemAfter(DliItem dliItem, ulong subItemId)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(10480));
			}
			ITask task;
			if (!TryGetTask(dliItem, out task))
			{
				return;
			}
			DliItemInfo dliItemInfo;
			// With a nonzero id on a multi-item, only that sub-item is paused; if the id is not
			// among the sub-items, nothing is paused, not even the parent.
			if (subItemId > 0ul && DownloadItemHelper.TryGetItemInfo(dliItem, out dliItemInfo) && dliItem.IsMultiItem)
			{
				DliItem dliSubItem;
				if (!DownloadItemHelper.TryFindItem(subItemId, dliItemInfo.SubItems, out dliSubItem))
				{
					return;
				}
				dliSubItem.State = DliItem.ItemState.Paused;
				task.Pause(subItemId);
				return;
			}
			dliItem.State = DliItem.ItemState.Paused;
			task.Pause();
		}
		private void MarkItemPaused(DliItem dliItem)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(10546));
			}
			// Only active states become Paused; a Completed or Failed item keeps its state.
			if (dliItem.State == DliItem.ItemState.Downloading || dliItem.State == DliItem.ItemState.Processing || dliItem.State == DliItem.ItemState.Enqueued)
			{
				dliItem.State = DliItem.ItemState.Paused;
			}
			if (dliItem.Kind == DliItem.ItemKind.Video)
			{
				return;
			}
			// For non-video kinds, checked Downloading sub-items become Paused and Enqueued ones
			// fall back to Ready, which EnqueueItem and StartItem promote again.
			DliItemInfo dliItemInfo;
			if (DownloadItemHelper.TryGetItemInfo(dliItem, out dliItemInfo) && dliItemInfo.SubItems != null)
			{
				foreach (var dliSubItem in dliItemInfo.CheckedSubItems)
				{
					if (dliSubItem.State == DliItem.ItemState.Downloading)
					{
						dliSubItem.State = DliItem.ItemState.Paused;
					}
					else if (dliSubItem.State == DliItem.ItemState.Enqueued)
					{
						dliSubItem.State = DliItem.ItemState.Ready;
					}
				}
			}
		}
		private void ResumePausedItem(DliItem dliItem)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(10600));
			}
			ITask task;
			if (!TryGetTask(dliItem, out task))
			{
				return;
			}
			// After resuming, StartItem sets the states again from the task status or from the
			// sub-item states.
			task.Resume();
			StartItem(dliItem);
		}
		private void ResumeItemAfter(DliItem dliItem, ulong subItemId)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(10654));
			}
			ITask task;
			if (!TryGetTask(dliItem, out task))
			{
				return;
			}
			DliItemInfo dliItemInfo;
			// Same sub-item rule as PauseItemAfter: an unknown id returns without resuming
			// anything.
			if (subItemId > 0ul && DownloadItemHelper.TryGetItemInfo(dliItem, out dliItemInfo) && dliItem.IsMultiItem)
			{
				DliItem dliSubItem;
				if (!DownloadItemHelper.TryFindItem(subItemId, dliItemInfo.SubItems, out dliSubItem))
				{
					return;
				}
				dliSubItem.State = DliItem.ItemState.Downloading;
				task.Resume(subItemId);
				return;
			}
			dliItem.State = DliItem.ItemState.Downloading;
			task.Resume();
		}
		private void StartItem(DliItem dliItem)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(10722));
			}
			// For video items the state follows the task's content status: Execution or None give
			// Downloading, Pending gives Enqueued, and any other status leaves the state
			// unchanged.
			if (dliItem.Kind == DliItem.ItemKind.Video)
			{
				ITask task;
				if (!TryGetTask(dliItem, out task))
				{
					return;
				}
				OperationStatusType downloadContentStatus = task.GetDownloadContentStatus();
				if (task.GetDownloadContentStatus() == OperationStatusType.Execution)
				{
					dliItem.State = DliItem.ItemState.Downloading;
				}
				else if (task.GetDownloadContentStatus() == OperationStatusType.Pending)
				{
					dliItem.State = DliItem.ItemState.Enqueued;
				}
				else if (downloadContentStatus == OperationStatusType.None)
				{
					dliItem.State = DliItem.ItemState.Downloading;
				}
				return;
			}
			// Other kinds become Processing, and each checked sub-item moves on one step: Paused
			// to Downloading, Ready to Enqueued.
			dliItem.State = DliItem.ItemState.Processing;
			DliItemInfo dliItemInfo;
			if (DownloadItemHelper.TryGetItemInfo(dliItem, out dliItemInfo) && dliItemInfo.SubItems != null)
			{
				foreach (var dliSubItem in dliItemInfo.CheckedSubItems)
				{
					if (dliSubItem.State == DliItem.ItemState.Paused)
					{
						dliSubItem.State = DliItem.ItemState.Downloading;
					}
					else if (dliSubItem.State == DliItem.ItemState.Ready)
					{
						dliSubItem.State = DliItem.ItemState.Enqueued;
					}
				}
			}
		}
		private void CancelItem(DliItem dliItem, bool manual)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(10778));
			}
			DliItemInfo dliItemInfo;
			// Without item info, the item is not even stopped.
			if (!DownloadItemHelper.TryGetItemInfo(dliItem, out dliItemInfo))
			{
				return;
			}
			// updateState is false so UpdateItemState does not run, because the states set below
			// are the final ones.
			StopItem(dliItem, false);
			// All sub-items are walked, not only checked ones. For example, sub-items in
			// Completed, Failed and Downloading give one Cancelled sub-item and a Completed
			// parent.
			if (dliItem.IsMultiItem && dliItemInfo.SubItems != null && dliItemInfo.SubItems.Count > 0)
			{
				var haveCompleted = false;
				foreach (var dliSubItem in dliItemInfo.SubItems)
				{
					if (dliSubItem.State == DliItem.ItemState.Completed)
					{
						haveCompleted = true;
					}
					else if (dliSubItem.State != DliItem.ItemState.Failed)
					{
						dliSubItem.State = DliItem.ItemState.Cancelled;
						SetStatusToNow(dliSubItem);
					}
				}
				dliItem.State = (haveCompleted ? DliItem.ItemState.Completed : DliItem.ItemState.Cancelled);
			}
			else
			{
				dliItem.State = DliItem.ItemState.Cancelled;
			}
			SetStatusToNow(dliItem);
			OnItemCancelled(dliItem);
			itemView.Refresh(true);
		}
		private void StopItemAfter(DliItem dliItem, ulong subItemId, bool updateState = true)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(10814));
			}
			ITask task;
			if (!TryGetTask(dliItem, out task))
			{
				return;
			}
			// With a zero subItemId, UpdateItemState and Stop apply to the whole item.
			if (updateState)
			{
				UpdateItemState(dliItem, subItemId);
			}
			if (subItemId > 0ul)
			{
				task.Stop(subItemId);
			}
			else
			{
				task.Stop();
			}
		}
		private void StopItem(DliItem dliItem, bool updateState = true)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(LocalizedText.StringTable.GetString(10878));
			}
			ITask task;
			// With no task, neither the state nor the task changes.
			if (TryGetTask(dliItem, out task))
			{
				if (updateState)
					UpdateItemState(dliItem, 0ul);
				task.Stop();
			}
		}
	}
}
