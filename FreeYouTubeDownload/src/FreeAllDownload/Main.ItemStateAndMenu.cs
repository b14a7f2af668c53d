/*
 * Keeps download list items and the list's context menu in step with the items' download states.
 * ApplyChangedItemState folds a multi-item's sub item states into the parent, and the two
 * ChangedProgress overloads write progress into items. UpdateContextMenuItems sets the enabled and
 * visible state of each menu entry from the selection, the whole list and the history list, using
 * the predicate helpers below. It rebuilds the preset submenu only after CanChangePreset has
 * enabled it. The methods share the form's itemView, history, presetCollection and formatsForm
 * fields.
 */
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
        /// <param name="listItem">Item to associate with.</param>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ApplyChangedItemState( DliItem listItem )
        {
            DliItemInfo info;

            if ( Log.IsDebugEnabled )
            {
                Log.Debug( LocalizedText.StringTable.GetString(6944) );
            }

            // Without item info the method returns at once, so neither the radio button reset nor
            // the closing debug message happens.
            if ( !DownloadItemHelper.TryGetItemInfo( listItem, out info ) )
            {
                return;
            }

            // reset the current changes
            if ( formatsForm != null && IsFormAvailable( formatsForm ) )
            {
                formatsForm.DisableRadioButtons( info.Id );
            }

            // Single items skip this block, so for them the only effect is the radio button reset
            // above.
            if ( listItem.IsMultiItem )
            {
                // The parent counts as completed if at least one sub item finished; the other sub
                // items do not change that outcome.
                bool anyCompleted = false;

                // Stays empty unless a failed sub item is seen, so a parent with only cancelled
                // sub items gets an empty status text.
                string status = string.Empty;

                // update state of all items
                foreach ( DliItem item in info.SubItems )
                {
                    if ( item.State == DliItem.ItemState.Completed )
                    {
                        anyCompleted = true;
                        continue;
                    }

                    // Sub items that never got past Ready or Opening become Cancelled, and their
                    // planned output files are cleared so they are not treated as downloaded.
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

                    // With several failed sub items, the last one in enumeration order supplies
                    // the error code, message and status. These are copied to the parent info even
                    // when another sub item completed.
                    if ( item.State == DliItem.ItemState.Failed )
                    {
                        info.LastError = (item.UserData as DliItemInfo).LastError;
                        info.LastErrorMessage = (item.UserData as DliItemInfo).LastErrorMessage;
                        status = item.Status;
                    }
                }

                // A completed parent keeps its own status and gets a time stamp below; only an
                // all-unfinished parent shows the failure status.
                if ( !anyCompleted )
                {
                    listItem.Status = status;
                }

                // set the multi-item state
                listItem.State = ( anyCompleted ) ? DliItem.ItemState.Completed : DliItem.ItemState.Failed;

                if ( anyCompleted )
                {
                    SetStatusToNow( listItem );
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
        /// <param name="item">Download item in question.</param>
        /// <param name="progress">Current progress.</param>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ChangedProgress( DliItem item, float progress, bool force = false )
        {
            if ( item.State != DliItem.ItemState.Downloading &&
                item.State != DliItem.ItemState.Converting &&
                item.State != DliItem.ItemState.Processing &&
                ( item.State != DliItem.ItemState.Opening ||
                    item.IsMultiItem == false ||
                    force == true ) )
            return;

            item.Progress = ( progress > 1f ) ? progress : 1f;
        }

        //===================================================================
        /// <summary>
        /// Notify of progress change.
        /// Updates the item status variable and indicator.
        /// </summary>
        /// <param name="item">Download item in question.</param>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ChangedProgress( DliItem item )
        {
            // Single items get progress only through the other overload, so this one handles
            // multi-items only.
            if ( item.IsMultiItem == false )
            {
                return;
            }

            // The parent's value comes from its sub items, weighted by the helper; the
            // IsSupportedProgram result is passed through unchanged.
            float progress = DownloadItemHelper.GetWeightedProgress( item, IsSupportedProgram() );

            // Negative weighted values are shown as zero, but the status text below is formatted
            // from the unclamped value.
            item.Progress = ( progress > 0f ) ? progress : 0f;
            item.Status = string.Format( LocalizedText.StringTable.GetString(7064), progress );
        }


        //===================================================================
        /// <summary>
        /// Checks whether any selected item has a file matching the preset.
        /// </summary>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        private bool SelectionHasPresetFile( Preset preset )
        {
            foreach ( DliItem item in itemView.SelectedItems )
            {
                // Items in the history list are ignored, both as matches and as failures.
                if ( history.Items.Contains( item ) )
                    continue;

                DliItemInfo info;
                // One non-history selected item without info ends the whole search with false,
                // even if a later item would match.
                if ( DownloadItemHelper.TryGetItemInfo( item, out info ) == false )
                    return false;

                // For a multi-item only its sub items are tested, not its own info. A multi-item
                // whose SubItems is null falls through and is tested like a single item.
                if ( item.IsMultiItem &&
                    info.SubItems != null )
                {
                    foreach ( DliItem subItem in info.SubItems )
                    {
                        DliItemInfo subInfo;
                        // Sub items without info are skipped rather than failing the search.
                        if ( DownloadItemHelper.TryGetItemInfo( subItem, out subInfo ) &&
                            true == HasMatchingVideoFile(preset, subInfo))
                        {
                            return true;
                        }
                    }
                    continue;
                }
                if ( true == HasMatchingVideoFile(preset, info))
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
            // Used to enable Remove All; an empty list yields false.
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
            bool canChange = false;

            // One active selected item blocks the change whatever else is selected. Otherwise at
            // least one selected item outside the history must exist, so an empty selection yields
            // false.
            foreach ( DliItem item in itemView.SelectedItems )
            {
                if ( DownloadItemHelper.IsItemActive( item ) )
                {
                    return false;
                }

                if ( history.Items.Contains( item ) )
                {
                    continue;
                }

                canChange = true;
            }

            return ( canChange );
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
            bool canClear = true;

            // Every item must be outside the four busy states; an empty list yields true. Paused
            // counts as busy here but not in ChangedProgress.
            foreach ( DliItem item in itemView.Items )
            {
                canClear &= item.State != DliItem.ItemState.Downloading &&
                    item.State != DliItem.ItemState.Converting &&
                    item.State != DliItem.ItemState.Paused &&
                    item.State != DliItem.ItemState.Processing;
            }
            return canClear;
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
            // The submenu is cleared first because this runs each time the context menu is
            // updated; without it, entries would pile up.
            ClearToolStripItems( GetDropDownItems( menuPresets ) );

            List<Preset> addedPresets = new List<Preset>();

            foreach ( Preset preset in presetCollection.Presets )
            {
                if ( !SelectionHasPresetFile( preset ) )
                    continue;

                // Guards against the same preset appearing twice in presetCollection, so it gets
                // only one entry.
                if ( addedPresets.IndexOf( preset ) >= 0 )
                    continue;

                addedPresets.Add( preset );

                string text = GetPresetMenuText( preset );

                ToolStripMenuItem menuItem;
                CreatePresetMenuItem( text, out menuItem );

                // The preset object is stored as the entry's tag, and every entry shares the same
                // click handler.
                SetToolStripTag( menuItem, preset );

                AddToolStripClick( menuItem, new EventHandler( OnPresetMenuItemClick ) );

                AddToolStripItem( GetDropDownItems( menuPresets ), menuItem );
            }

            // This can only disable the menu. UpdateContextMenuItems enables it through
            // CanChangePreset before calling here, so with no matching preset it ends up disabled.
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
        /// <param name="preset">The preset.</param>
        /// <returns>Menu text.</returns>
        //===================================================================
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetPresetMenuText(object preset)
        {
            // The argument is typed object but is cast to Preset each time, so it must be a
            // Preset.
            string text = ( preset as Preset ).Name;

            // The extension is lowercased before the containment test, so the check ignores letter
            // case in the extension; when it matches, a suffix is added to the name.
            if ( ContainsText( ToLowerText(( preset as Preset ).Extension), LocalizedText.StringTable.GetString(7082)) )
            {
                text += LocalizedText.StringTable.GetString(7092);
            }

            // The final text is built from a format string with the (possibly suffixed) name and
            // the preset description as its two arguments.
            return (string) FormatText( LocalizedText.StringTable.GetString(7100), text, ((Preset) preset).Description );
        }

        //===================================================================
        /// <summary>
        /// Restore the download mode.
        /// </summary>
        //===================================================================
        [MethodImpl( MethodImplOptions.NoInlining )]
        void UpdateContextMenuItems()
        {
            // Despite the summary, this method computes the enabled, visible and text state of the
            // list's context menu entries.
            int selectedCount = GetDliCount( itemView.SelectedItems );

            bool canPlay = false;

            SetToolStripEnabled( menuPaste,
                IsControlEnabled(pasteButton) );
            // Remove All depends on HasPendingItems, so it stays disabled when every item is
            // Completed, Cancelled or Failed.
            SetToolStripEnabled( menuRemoveAll,
                HasPendingItems() );
            SetToolStripEnabled( menuRemoveHistory,
                (GetItemCount(history.Items) > 0) );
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

            // Play is offered only for exactly one selected item. It needs item info, an output
            // path with a non-empty path part and the Completed state.
            if ( selectedCount == 1 )
            {
                DliItemInfo ii = ( itemView.SelectedItems[0].UserData as DliItemInfo );

                if ( ii != null &&
                    false == IsEmptyText(GetPathPart(ii.OutputFullFileName)) )
                {
                    // The play text below is chosen even when the item is not completed; the entry
                    // then stays hidden, because canPlay is false.
                    canPlay = itemView.SelectedItems[0].State == DliItem.ItemState.Completed;

                    // Output files that VideoDefs does not treat as video get the audio play text.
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

            // Changing the folder uses CanClearAll, so it is blocked while any item is
            // downloading, converting, paused or processing.
            SetToolStripEnabled( menuChangeFolder,
                CanClearAll() );
            SetToolStripEnabled( menuSaveLinks,
                (itemView.Items.Count > 0));
            SetToolStripEnabled( menuPresets,
                CanChangePreset() );

            // The dropdown is rebuilt only when presets can be changed. The rebuild may disable
            // menuPresets again if no preset matches the selection.
            if ( IsToolStripEnabled( menuPresets ) )
            {
                SetupFormatDropdownMenu();
            }
        }

        #endregion
    }
}
