/*
 * Adds range add and remove to ObservableCollection. Each call changes the inner Items list
 * directly and raises one Count, one indexer and one collection-changed notification, instead of
 * one set per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace CalvoMex.Collections
{
    public class BulkObservableCollection<T> : ObservableCollection<T>, IBulkCollection<T>
    {
        public BulkObservableCollection()
        {
            //Empty
        }

        public BulkObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
            //Empty
        }

        public BulkObservableCollection(List<T> list)
            : base(list)
        {
            //Empty
        }

        public virtual void AddRange(IEnumerable<T> items)
        {
            // The sequence is materialized so it is enumerated once. An empty range raises no
            // events.
            items = items.ToList();
            if (!items.Any()) return;
            // The new items are appended, so the event's start index is the old Count; for
            // example, with 3 items, adding 2 reports index 3.
            var startIndex = Count;
            foreach (var item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                items.ToList().AsReadOnly(), startIndex));
        }

        public virtual void RemoveRange(IEnumerable<T> items)
        {
            // Items not in the collection are dropped, and the caller's order is kept.
            // Items.Remove takes the first equal element each time.
            items = items.Where(Items.Contains).ToList();
            if (!items.Any()) return;
            var startIndex = Items.IndexOf(items.FirstOrDefault());
            // One Remove event with an index only describes a contiguous run in collection order.
            var contiguous = items.Select(Items.IndexOf).SequenceEqual(Enumerable.Range(startIndex, items.Count()));
            foreach (var item in items)
            {
                Items.Remove(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(contiguous ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                items.ToList().AsReadOnly(), startIndex) : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Clear goes through RemoveRange, so listeners get a Remove event carrying every old item
        /// from index 0, not the base class's Reset; clearing an empty collection raises nothing.
        /// </summary>
        protected override void ClearItems()
        {
            RemoveRange(Items.ToList());
        }
    }
}
