/*
 * Runs the playlist dialog's item list and its format choices. A refresh timer tick rebuilds the
 * header, clears the item view and format box, reloads presets, and then refills the view one row
 * at a time while pumping messages. Closing or hiding the form stops the refill early. Each row's
 * enabled and checked state comes from its own state and from whether the playlist item counts as
 * active. A format picked in the formats dialog goes through ApplyFormatChange, which pauses,
 * asks, then stops and reloads a download already in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using AlnoZa.Controls;
using System.Windows.Forms;
using AlnoZa.DialogForms;
using AlnoZa.Utils;
using App.Presets;

namespace FreeAllDownload
{
	public partial class PlaylistForm : AlnoZa.AppFx.LocalizableForm
	{
		/// <summary>
		/// Tries three targets in turn: select the output file in its folder, then open the output
		/// folder, then open SelectedInfo's output file name. An item with no info is ignored.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OpenItemFolder( DliItem item )
		{
			DliItemInfo info;

			if ( !DownloadItemHelper.TryGetItemInfo( item, out info ) )
			{
				return;
			}

			if ( File.Exists( info.OutputFullFileName ) )
			{
				AlnoZa.Utils.FileUtils.OpenContainingFolder( info.OutputFullFileName );
			}
			else if ( Directory.Exists( info.OutputFolder ) )
			{
				AlnoZa.Utils.FileUtils.OpenDirectory( info.OutputFolder );
			}
			else
			{
				AlnoZa.Utils.FileUtils.OpenDirectory( SelectedInfo.OutputFullFileName );
			}
		}

		/// <summary>
		/// A started playlist item with the EnumerateOutputFileNames setting on counts as inactive.
		/// A missing props provider skips that check.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsItemActive()
		{
			return currentItem.State != DliItem.ItemState.Completed &&
				currentItem.State != DliItem.ItemState.Cancelled &&
				currentItem.State != DliItem.ItemState.Failed &&
				( !IsItemStarted( currentItem ) ||
				  propsProvider == null ||
				  !propsProvider.GetBool( Main.PN.EnumerateOutputFileNames.ToString() ) );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRefreshTimerTick( Object sender, EventArgs e )
        {
            bool bEnable;

            // The timer is switched off before the refill, since AddItemsToView pumps messages and
            // a further tick could otherwise run in the middle of it.
            refreshTimer.Enabled = false;
            RefreshAllInfo();
            bEnable = IsItemActive();

            // With no sub-items there is nothing to check, so the controls stay disabled whatever
            // IsItemActive returns.
            if ( SelectedInfo.SubItems == null || SelectedInfo.SubItems.Count == 0 )
            {
                bEnable = false;
                UpdateVideosInfo();
            }
            else
            {
                AddItemsToView( SelectedInfo.SubItems );
            }

            SetControlsEnabled( bEnable );
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AdjustFormatLabelPosition()
		{
			// Right-aligns the label 5 pixels left of the box. For example, a box Left of 200 and
			// a label Width of 60 give a label Left of 135.
			formatLabel.Left = formatBox.Left - 5 - formatLabel.Width;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void AddItemsToView ( IList<DliItem> items )
		{
			itemView.Items.Clear();
			int i = 0;

			// The per-add refresh is off, and one refresh is forced when the visible page fills or
			// the last item lands inside it. With VisibleCount 10 it runs after the 10th item;
			// with 4 items it runs after the 4th.
			itemView.RefreshUpdateOnItemCountChanged = false;
			foreach( DliItem item in items )
			{
				itemView.Items.Add( item );
				if ( i == itemView.VisibleCount - 1 || ( i == items.Count - 1 && i < itemView.VisibleCount ) )
				{
					itemView.Refresh( true );
				}
				i ++;
				UpdateItemState( item );
				// After pumping messages, a hidden form or an OK/Cancel result returns at once and
				// skips every step below.
				Application.DoEvents();
				if ( !Visible || DialogResult == DialogResult.OK || DialogResult == DialogResult.Cancel )
				{
					return;
				}
			}

			itemView.RefreshUpdateOnItemCountChanged = true;
			// Items get added for download only when the playlist reports them ready and the
			// playlist item has not completed.
			if ( SelectedInfo.ItemsReadyToDownload && currentItem.State != DliItem.ItemState.Completed )
			{
				AddItemsIfReadyToDownload();
			}

            UpdateVideosInfo();
			itemView.Refresh( true );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateItemState ( DliItem item )
		{
			DliItemInfo info;
			if ( !DownloadItemHelper.TryGetItemInfo( item, out info ) )
			{
				return;
			}

			// Finished rows can't be toggled: completed rows stay checked, and failed or cancelled
			// rows stay unchecked. Other rows follow the playlist item's activity, not their own.
			switch ( item.State )
			{
				case DliItem.ItemState.Failed:
				case DliItem.ItemState.Cancelled:
					item.Enabled = false;
					item.Checked = false;
					return;

				case DliItem.ItemState.Completed:
					item.Enabled = false;
					item.Checked = true;
					return;

				default:
					item.Enabled = IsItemActive();
                    break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetFreeSpaceText()
		{
			double spaceOnDrive = 0;

			try
			{
				// Bytes become gigabytes by three divisions by 1024, so 3,221,225,472 bytes gives
				// 3. Any exception yields the text without a figure.
				spaceOnDrive = AlnoZa.Utils.FileUtils.GetFreeSpaceOnDriveEx( targetDrive ) / 1024ul / 1024ul / 1024ul;
			}
			catch ( Exception )
			{
				return string.Format( LocalizedText.StringTable.GetString( 18188 ) );
			}

			return string.Format( LocalizedText.StringTable.GetString( 18200 ), spaceOnDrive );
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshAllInfo ()
		{
			Text = currentItem.Title;
			summaryLabel.Text = string.Format( LocalizedText.StringTable.GetString( 18222 ), SelectedInfo.SubItems.Count, GetFreeSpaceText() );
			UpdateFreeSpaceInfo();
			AdjustFormatLabelPosition();
			SetDownloadButtonsEnabled( true );

			// The item view is emptied here and refilled by the caller. LoadPresets refills the
			// format box.
			itemView.Items.Clear();
			formatBox.Items.Clear();
			PlaylistFormatsArr.Clear();

			LoadPresets();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetControlsEnabled( bool enable )
		{
			itemView.SetChecksEnabled( enable );
			checkAllButton.Enabled = uncheckAllButton.Enabled = enable;
			formatBox.Enabled = enable;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DisableControls( ulong taskId )
		{
			// Requests for any other task id are ignored.
			if ( SelectedInfo.Id == taskId )
			{
				SetControlsEnabled( false );
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowFormatsDialog( DliItem item )
		{
			DliItemInfo info;

			// A row with no info or no files gets no dialog.
			if ( !DownloadItemHelper.TryGetItemInfo( item, out info ) || info.ItemFiles == null || info.ItemFiles.Count == 0 )
			{
				return;
			}

			formatsDialog = new FormatsForm();
			formatsDialog.SelectedFormatChanged += new FormatsForm.SelectedFormatChangedHandler( OnSelectedFormatChanged );

			// The final argument is true only while neither this row nor the playlist item has
			// completed.
			formatsDialog.ShowDialog( DownloadItemHelper.TryGetItemInfo( item, out info ) ? info : null, itemView.GetRowSpecialPoint( item ),
				item.State != DliItem.ItemState.Completed && currentItem.State != DliItem.ItemState.Completed );

            UpdateVideosInfo();
		}

        /// <summary>
        /// Returns true only when the row is idle, so the caller applies the format itself. It
        /// returns false when the row is missing, when the user declines, or when the change was
        /// already applied and the download stopped and reloaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private bool ApplyFormatChange ( DliItemInfo info, ulong fileId, out DliItem item )
		{
			string reloadMessage;

			if ( !FindItemById( info.Id, out item ) )
			{
				return false;
			}

			if ( item.State != DliItem.ItemState.Downloading &&
				item.State != DliItem.ItemState.Converting &&
				item.State != DliItem.ItemState.Paused )
			{
				return true;
			}

			bool bFileWasPaused = item.State == DliItem.ItemState.Paused;

			if ( !bFileWasPaused )
			{
				// A running download is paused while the question is open and resumed if the user
				// says no.
				PauseActionClick.Invoke( currentItem, info.Id );
			}

			reloadMessage = string.Format( LocalizedText.StringTable.GetString( 18240 ),
				StringResources.ChangingFormatWillStopDownload, StringResources.RedownloadQuestion );

			if ( !ShowQuestion( reloadMessage ) )
			{
				if ( !bFileWasPaused )
				{
					ResumeActionClick.Invoke( currentItem, info.Id );
				}

				return false;
			}

			if ( fileId > 0 )
			{
				info.SelectedItemFileId = fileId;
			}

			item.SelectedFormat = info.GetSelectedFormat().ToString();
			item.EstimatedSize = info.GetSelectedFormat().GetSizeStr();

			if ( ChangeFilesToDownloadSettings != null )
			{
				ChangeFilesToDownloadSettings.Invoke( currentItem, info.Id );
			}

			// Stop then Reload restarts the item with the newly selected format.
			StopActionClick.Invoke( currentItem, info.Id );
			ReloadActionClick.Invoke( currentItem, info.Id );

			return false;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSelectedFormatChanged ( DliItemInfo info, ulong fileId )
		{
			DliItem item;

			if ( ApplyFormatChange( info, fileId, out item ) )
			{
				if ( fileId > 0 )
				{
					info.SelectedItemFileId = fileId;
				}

				item.SelectedFormat = info.GetSelectedFormat().ToString();
				item.EstimatedSize = info.GetSelectedFormat().GetSizeStr();

				if ( ChangeFilesToDownloadSettings != null )
				{
					ChangeFilesToDownloadSettings.Invoke( currentItem, info.Id );
				}
			}

			// The duration is rebuilt from seconds, so 3725 gives "01:02:05".
			TimeSpan duration = TimeSpan.FromSeconds( SelectedInfo.SelectedVideosDuration );
			currentItem.Duration = duration.ToString();

			UpdateVideosInfo();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool FindItemById ( ulong taskId, out DliItem iterItem )
		{
			iterItem = null;

			foreach ( DliItem cit in itemView.Items )
			{
				// Rows are matched by the Id of their UserData cast to DliItemInfo, and the first
				// match wins.
				if ( ( cit.UserData as DliItemInfo ).Id != taskId )
				{
					continue ;
				}

				iterItem = cit;
				return true;
			}

			return false;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadPresets ()
		{
			formatBox.Items.Clear();

			if ( presetList == null )
			{
				return;
			}

			if ( SelectedInfo.SubItems.Count == 0 )
			{
				return;
			}

			// PlaylistFormatsArr copies presetList in the same order as the box entries, so a box
			// index maps to the same preset.
			PlaylistFormatsArr.Clear();
			PlaylistFormatsArr.AddRange( presetList );

			foreach ( Preset p in presetList )
			{
                string curItem = FormatVideoFormatName( p );

				formatBox.Items.Add( new ComboBoxItem<Preset>( p, curItem ) );
			}

			// An out-of-range default leaves the selection unchanged. With 3 presets, a default of
			// 5 selects nothing.
			if ( SelectedInfo.DefaultFormatForPlaylist < formatBox.Items.Count )
			{
				formatBox.SelectedIndex = SelectedInfo.DefaultFormatForPlaylist;
			}
        }
	}
}
