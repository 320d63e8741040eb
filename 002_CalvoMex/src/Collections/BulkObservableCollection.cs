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

        public void AddRange(IEnumerable<T> items)
        {
            if (!items.Any()) return;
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

        public void RemoveRange(IEnumerable<T> items)
        {
            if (!items.Any()) return;
            var startIndex = Items.IndexOf(items.FirstOrDefault());
            foreach (var item in items)
            {
                Items.Remove(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                items.ToList().AsReadOnly(), startIndex));
        }

        protected override void ClearItems()
        {
            RemoveRange(Items.ToList());
        }
    }
}
