/*
 * Appends to the inner Items list, which raises no events, then raises the Count, indexer and
 * Reset notices once, so bound views redraw once per batch. The notices fire even when items is
 * empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Utils
{
    /// <summary>
    /// An ObservableCollection that adds many items with one Reset notice.
    /// </summary>
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items) Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // Reset tells listeners to re-read the whole list, since the added range is not
            // reported item by item.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
