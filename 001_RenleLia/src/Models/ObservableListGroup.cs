/*
 * Groups items under a key for grouped list display. The base list starts empty with the given
 * comparer and update callback, and the items are then loaded through UpdateRange, so they go
 * through the same path as later updates.
 */
using RenleLia.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenleLia.Models
{
    public class ObservableListGroup<TKey, TItem> : ObservableListCollection<TItem>
    {
        /// <summary>
        /// The group key
        /// </summary>
        public TKey Key { get; }

        public ObservableListGroup(TKey key, IEnumerable<TItem> items, IEqualityComparer<TItem> equivalence = null, Func<TItem, TItem, bool> updateCallback = null)
            : base(Enumerable.Empty<TItem>(), equivalence, updateCallback)
        {
            Key = key;
            this.UpdateRange(items);
        }
    }
}
