using App.Presets;
using AlnoZa.AppFx;
using AlnoZa.Controls;
using AlnoZa.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace FreeAllDownload
{
    /// <summary>
    /// Main entry form.
    /// Top-level form code.
    /// </summary>
    public partial class Main : DvsMain
    {
        #region ======== DOWNLOAD ITEM STATE ===============================
        
        //===================================================================
        /// <summary>
        /// Apply changed download state of the sub items to a list item.
        /// </summary>
        /// <param name="e">Item to associate with.</param>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ApplyChangedItemState( DliItem e )
        {
            DliItemInfo ii;

            if ( Log.IsDebugEnabled )
            {
                Log.Debug( LocalizedText.StringTable.GetString(6944) );
            }

            if ( !DownloadItemHelper.TryGetItemInfo( e, out ii ) )
            {
                return;
            }

            // reset the current changes
            if ( formatsForm != null && IsFormAvailable( formatsForm ) )
            {
                formatsForm.DisableRadioButtons( ii.Id );
            }

            if ( e.IsMultiItem )
            {
                bool anyCompleted = false;

                string st = string.Empty;

                // update state of all items
                foreach ( DliItem item in ii.SubItems )
                {
                    if ( item.State == DliItem.ItemState.Completed )
                    {
                        anyCompleted = true;
                        continue;
                    }

                    if ( item.State == DliItem.ItemState.Ready ||
                        item.State == DliItem.ItemState.Opening )
                    {
                        // reset the output filenames for those sub items that are not downloaded
                        (item.UserData as DliItemInfo).ItemFiles = null;

                        SetStatusToNow( item );

                        // mark as cancelled
                        item.State = DliItem.ItemState.Cancelled;
                        continue;
                    }

                    if ( item.State == DliItem.ItemState.Failed )
                    {
                        ii.LastError = (item.UserData as DliItemInfo).LastError;
                        ii.LastErrorMessage = (item.UserData as DliItemInfo).LastErrorMessage;
                        st = item.Status;
                    }
                }

                if ( !anyCompleted )
                {
                    e.Status = st;
                }

                // set the multi-item state
                e.State = ( anyCompleted ) ? DliItem.ItemState.Completed : DliItem.ItemState.Failed;

                if ( anyCompleted )
                {
                    SetStatusToNow( e );
                }
            }

            if ( Log.IsDebugEnabled == true )
            {
                Log.Debug( LocalizedText.StringTable.GetString(7004) );
            }
        }

        //===================================================================
        /// <summary>
        /// Notify of progress change.
        /// Updates the item progress indicator.
        /// </summary>
        /// <param name="e">Download item in question.</param>
        /// <param name="m">Current progress.</param>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ChangedProgress( DliItem e, float m, bool o = false )
        {
            if ( e.State != DliItem.ItemState.Downloading &&
                e.State != DliItem.ItemState.Converting &&
                e.State != DliItem.ItemState.Processing &&
                ( e.State != DliItem.ItemState.Opening ||
                    e.IsMultiItem == false ||
                    o == true ) )
            return;

            e.Progress = ( m > 1f ) ? m : 1f;
        }

        //===================================================================
        /// <summary>
        /// Notify of progress change.
        /// Updates the item status variable and indicator.
        /// </summary>
        /// <param name="e">Download item in question.</param>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ChangedProgress( DliItem e )
        {
            if ( e.IsMultiItem == false )
            {
                return;
            }

            float m = DownloadItemHelper.GetWeightedProgress( e, IsSupportedProgram() );

            e.Progress = ( m > 0f ) ? m : 0f;
            e.Status = string.Format( LocalizedText.StringTable.GetString(7064), m );
        }


        //===================================================================
        /// <summary>
        /// Checks whether any selected item has a file matching the preset.
        /// </summary>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        private bool SelectionHasPresetFile( Preset e )
        {
            foreach ( DliItem ai in itemView.SelectedItems )
            {
                if ( itemList.Items.Contains( ai ) )
                    continue;

                DliItemInfo bv;
                if ( DownloadItemHelper.TryGetItemInfo( ai, out bv ) == false )
                    return false;

                if ( ai.IsMultiItem &&
                    bv.SubItems != null )
                {
                    foreach ( DliItem ba in bv.SubItems )
                    {
                        DliItemInfo subInfo;
                        if ( DownloadItemHelper.TryGetItemInfo( ba, out subInfo ) &&
                            true == HasMatchingVideoFile(e, subInfo))
                        {
                            return true;
                        }
                    }
                    continue;
                }
                if ( true == HasMatchingVideoFile(e, bv))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region ======== DLI CONTEXT MENU===================================

        //===================================================================
        /// <summary>
        /// Is any item neither finished, failed nor cancelled?
        /// </summary>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        bool HasPendingItems()
        {
            foreach ( DliItem item2 in itemView.Items )
            {
                if ( item2.State == DliItem.ItemState.Completed ||
                    item2.State == DliItem.ItemState.Cancelled ||
                    item2.State == DliItem.ItemState.Failed )
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        //===================================================================
        /// <summary>
        /// Can a preset be applied to the selection?
        /// </summary>
        /// <returns>Whether a preset can be applied.</returns>
        //===================================================================
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool CanChangePreset()
        {
            bool m = false;

            foreach ( DliItem item in itemView.SelectedItems )
            {
                if ( DownloadItemHelper.IsItemActive( item ) )
                {
                    return false;
                }

                if ( itemList.Items.Contains( item ) )
                {
                    continue;
                }

                m = true;
            }

            return ( m );
        }
        
        //===================================================================
        /// <summary>
        /// Can we clear all?
        /// </summary>
        /// <returns>Whether no item is in progress.</returns>
        //===================================================================
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool CanClearAll()
        {
            bool m = true;

            foreach ( DliItem item in itemView.Items )
            {
                m &= item.State != DliItem.ItemState.Downloading &&
                    item.State != DliItem.ItemState.Converting &&
                    item.State != DliItem.ItemState.Paused &&
                    item.State != DliItem.ItemState.Processing;
            }
            return m;
        }

        #endregion

        #region ======== DLI FORMATS CONTEXT MENU SETUP ===================

        //===================================================================
        /// <summary>
        /// Setup format dropdown menu with the presets matching the
        /// selected download items.
        /// </summary>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        void SetupFormatDropdownMenu()
        {
            ClearToolStripItems( GetDropDownItems( menuPresets ) );

            List<Preset> rootPreset = new List<Preset>();

            foreach ( Preset item in presetCollection.Presets )
            {
                if ( !SelectionHasPresetFile( item ) )
                    continue;

                if ( rootPreset.IndexOf( item ) >= 0 )
                    continue;

                rootPreset.Add( item );

                string key = GetPresetMenuText( item );

                ToolStripMenuItem ma;
                CreatePresetMenuItem( key, out ma );

                SetToolStripTag( ma, item );

                AddToolStripClick( ma, new EventHandler( OnPresetMenuItemClick ) );

                AddToolStripItem( GetDropDownItems( menuPresets ), ma );
            }

            if ( GetArrangedCount( GetDropDownItems( menuPresets ) ) == 0 )
            {
                SetToolStripEnabled( menuPresets, false );
            }
        }

        #endregion

        #region ======== HELPER METHODS ====================================

        //===================================================================
        /// <summary>
        /// Builds the menu text of a preset.
        /// </summary>
        /// <param name="e">The preset.</param>
        /// <returns>Menu text.</returns>
        //===================================================================
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetPresetMenuText(object e)
        {
            string m = ( e as Preset ).Name;

            if ( ContainsText( ToLowerText(( e as Preset ).Extension), LocalizedText.StringTable.GetString(7082)) )
            {
                m += LocalizedText.StringTable.GetString(7092);
            }

            return (string) FormatText( LocalizedText.StringTable.GetString(7100), m, ((Preset) e).Description );
        }

        //===================================================================
        /// <summary>
        /// Restore the download mode.
        /// </summary>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        void UpdateContextMenuItems()
        {
            int selectedCount = GetDliCount( itemView.SelectedItems );

            bool canPlay = false;

            SetToolStripEnabled( menuPaste,
                IsControlEnabled(pasteButton) );
            SetToolStripEnabled( menuRemoveAll,
                HasPendingItems() );
            SetToolStripEnabled( menuRemoveHistory,
                (GetItemCount(itemList.Items) > 0) );
            SetToolStripEnabled( menuRemove,
                selectedCount > 0);
            SetToolStripEnabled( menuAddAgain,
                selectedCount > 0);
            SetToolStripEnabled( menuCopyTitles,
                selectedCount > 0 );
            SetToolStripEnabled( menuCopyLinks,
                selectedCount > 0);
            SetToolStripEnabled( menuOpenLink,
                (selectedCount > 0 ));

            if ( selectedCount == 1 )
            {
                DliItemInfo ii = ( itemView.SelectedItems[0].UserData as DliItemInfo );

                if ( ii != null &&
                    false == IsEmptyText(GetPathPart(ii.OutputFullFileName)) )
                {
                    canPlay = itemView.SelectedItems[0].State == DliItem.ItemState.Completed;

                    if ( VideoDefs.IsVideoFormat(ii.OutputFullFileName) )
                    {
                        SetToolStripText( menuPlay, GetPlayDownloadedVideoText() );
                    }
                    else
                    {
                        SetToolStripText( menuPlay, GetPlayDownloadedAudioText() );
                    }
                }
            }

            SetToolStripVisible( menuPlay, canPlay );

            SetToolStripEnabled( menuChangeFolder,
                CanClearAll() );
            SetToolStripEnabled( menuSaveLinks,
                (itemView.Items.Count > 0));
            SetToolStripEnabled( menuPresets,
                CanChangePreset() );

            if ( IsToolStripEnabled( menuPresets ) )
            {
                SetupFormatDropdownMenu();
            }
        }

        #endregion
    }
}
