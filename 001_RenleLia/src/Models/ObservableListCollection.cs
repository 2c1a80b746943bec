using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RenleLia.Models
{
    /// <summary>
    /// An ObservableCollection that can be brought in line with a new list of items: items the
    /// equivalence finds already there are handed to the update callback, new ones are added and
    /// the ones no longer listed are removed.
    /// </summary>
    public class ObservableListCollection<T> : ObservableCollection<T>
    {
        private readonly IEqualityComparer<T> _equivalence;
        private readonly Func<T, T, bool> _updateCallback;

        public ObservableListCollection()
            : this(Enumerable.Empty<T>())
        {
        }

        public ObservableListCollection(IEnumerable<T> items, IEqualityComparer<T> equivalence = null, Func<T, T, bool> updateCallback = null)
            : base(items)
        {
            _equivalence = equivalence ?? EqualityComparer<T>.Default;
            _updateCallback = updateCallback;
        }

        public void UpdateRange(IEnumerable<T> items)
        {
            var list = items.ToList();
            foreach (var gone in this.Where(x => !list.Contains(x, _equivalence)).ToList())
            {
                Remove(gone);
            }
            foreach (var item in list)
            {
                var index = this.ToList().FindIndex(x => _equivalence.Equals(x, item));
                if (index < 0)
                {
                    Add(item);
                }
                else
                {
                    _updateCallback?.Invoke(this[index], item);
                }
            }
        }
    }
}
