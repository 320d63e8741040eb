/*
 * Replaces an observable collection's contents with another's by clearing it, then adding each
 * item in order.
 */
using System.Collections.ObjectModel;
using MoreLinq;

namespace CalvoMex.Collections
{
    public static class ObservableCollectionExtentions
    {
        public static void Reset<T>(this ObservableCollection<T> list, ObservableCollection<T> newList)
        {
            list.Clear();
            newList.ForEach(list.Add);
        }
    }
}
