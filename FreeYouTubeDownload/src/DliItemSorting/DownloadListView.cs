/*
 * Orders DliItem objects by one of five columns for sorting a download list. The column index and
 * direction live in two fields, which callers set through the setter methods before sorting.
 * Compare picks a key by column: the resolved item info's Id, the Title string, the Duration
 * parsed as a TimeSpan, the selected format's Size, or the UploadDate. Any pair whose key cannot
 * be found or compared counts as equal. The final result is then kept, negated or zeroed according
 * to the sort order.
 */
namespace DliItemSorting
{

    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using AlnoZa.Utils;
    
    
    internal class DliItemComparer : IComparer<AlnoZa.Utils.DliItem>
    {
        
        /// <summary>
        /// Column that picks the key in Compare. The constructor sets it to -1, which falls to the
        /// default branch, so every pair compares equal until a column from 0 to 4 is set.
        /// </summary>
        private int _sortColumnIndex;
        
        /// <summary>
        /// Direction applied after the key comparison; the constructor starts it at Ascending.
        /// </summary>
        private System.Windows.Forms.SortOrder _sortOrder;
        
        internal DliItemComparer()
        {
            this.SetSortOrder(System.Windows.Forms.SortOrder.Ascending);
            this._sortColumnIndex = -1;
        }
        
        internal int GetSortColumn()
        {
            return this._sortColumnIndex;
        }
        
        internal void SetSortColumn(int v)
        {
            this._sortColumnIndex = v;
        }
        
        internal System.Windows.Forms.SortOrder GetSortOrder()
        {
            return this._sortOrder;
        }
        
        internal void SetSortOrder(System.Windows.Forms.SortOrder v)
        {
            this._sortOrder = v;
        }
        
        public int Compare(AlnoZa.Utils.DliItem x, AlnoZa.Utils.DliItem y)
        {
            // The -1 starting value is overwritten in every branch, so each case decides the
            // result itself.
            int returnVal = -1;
            switch (this.GetSortColumn()) {
                case 0:
                    AlnoZa.Utils.DliItemInfo tmp_dii;
                    // If either item's info cannot be resolved, the pair compares equal, so such
                    // items stay unordered instead of making the comparison fail.
                    if (ItemInfoResolver.TryGetItemInfo(x, out tmp_dii)) {
                        AlnoZa.Utils.DliItemInfo tmp_diiOther;
                        if (ItemInfoResolver.TryGetItemInfo(y, out tmp_diiOther)) {
                            try {
                                returnVal = tmp_dii.Id.CompareTo(tmp_diiOther.Id);
                            }
                            catch (System.Exception) {
                                returnVal = 0;
                            }
                        }
                        else {
                            returnVal = 0;
                        }
                    }
                    else {
                        returnVal = 0;
                    }
                    break;
                case 1:
                    // Plain string.Compare with no culture options; only its sign is kept, so this
                    // case yields -1, 0 or 1.
                    if (string.Compare(x.Title, y.Title) > 0) {
                        returnVal = 1;
                    }
                    else if (string.Compare(x.Title, y.Title) < 0) {
                        returnVal = -1;
                    }
                    else {
                        returnVal = 0;
                    }
                    break;
                case 2:
                    try {
                        System.TimeSpan dtX;
                        // Both durations are parsed as TimeSpan and compared in total seconds,
                        // e.g. "00:03:00" (180) against "00:01:30" (90) gives 1. A Duration that
                        // fails to parse makes the pair equal through the catch.
                        dtX = System.TimeSpan.Parse(x.Duration);
                        double curTotalSeconds_x = dtX.TotalSeconds;
                        dtX = System.TimeSpan.Parse(y.Duration);
                        double curTotalSeconds_y = dtX.TotalSeconds;
                        if (curTotalSeconds_x > curTotalSeconds_y) {
                            returnVal = 1;
                        }
                        else if (curTotalSeconds_x < curTotalSeconds_y) {
                            returnVal = -1;
                        }
                        else {
                            returnVal = 0;
                        }
                    }
                    catch (System.Exception) {
                        returnVal = 0;
                    }
                    break;
                case 3:
                    {
                        AlnoZa.Utils.DliItemInfo dii;
                        if (ItemInfoResolver.TryGetItemInfo(x, out dii)) {
                            AlnoZa.Utils.DliItemInfo diiOther;
                            if (ItemInfoResolver.TryGetItemInfo(y, out diiOther)) {
                                try {
                                    // Compares the Size of each item's selected format; any
                                    // exception raised while getting either format yields 0.
                                    returnVal = dii.GetSelectedFormat().Size.CompareTo(diiOther.GetSelectedFormat().Size);
                                }
                                catch (System.Exception) {
                                    returnVal = 0;
                                }
                            }
                            else {
                                returnVal = 0;
                            }
                        }
                        else {
                            returnVal = 0;
                        }
                    }
                    break;
                case 4:
                    {
                        AlnoZa.Utils.DliItemInfo dii;
                        if (ItemInfoResolver.TryGetItemInfo(x, out dii)) {
                            AlnoZa.Utils.DliItemInfo diiOther;
                            if (ItemInfoResolver.TryGetItemInfo(y, out diiOther)) {
                                try {
                                    // Upload dates are compared directly with CompareTo; an
                                    // exception here also yields 0.
                                    returnVal = dii.UploadDate.CompareTo(diiOther.UploadDate);
                                }
                                catch (System.Exception) {
                                    returnVal = 0;
                                }
                            }
                            else {
                                returnVal = 0;
                            }
                        }
                        else {
                            returnVal = 0;
                        }
                    }
                    break;
                default:
                    returnVal = 0;
                    break;
            }
            // Ascending keeps the key result and Descending negates it. For example, titles "b"
            // against "a" give 1, which becomes -1 when descending, so "b" sorts first.
            if ((this.GetSortOrder() == System.Windows.Forms.SortOrder.Ascending)) {
                return returnVal;
            }
            if ((this.GetSortOrder() == System.Windows.Forms.SortOrder.Descending)) {
                return -returnVal;
            }
            // Any other order, such as None, makes every pair compare equal.
            return 0;
        }
    }
}
