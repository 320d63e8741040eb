using System.Collections.Generic;
using System.Collections.Specialized;
using CalvoMex.Collections;
using Xunit;

namespace Audit.Tests.CalvoMex
{
    public class CollectionTests
    {
        [Fact]
        public void BulkChangesRaiseOneEventEach()
        {
            var collection = new BulkObservableCollection<int>(new List<int> { 1 });
            var events = new List<NotifyCollectionChangedEventArgs>();
            collection.CollectionChanged += (s, e) => events.Add(e);

            collection.AddRange(new[] { 2, 3 });
            collection.RemoveRange(new[] { 1, 2 });
            collection.AddRange(new int[0]);
            collection.Clear();

            Assert.Equal(3, events.Count);
            Assert.Equal(NotifyCollectionChangedAction.Add, events[0].Action);
            Assert.Equal(1, events[0].NewStartingIndex);
            Assert.Equal(new[] { 2, 3 }, events[0].NewItems);
            Assert.Equal(NotifyCollectionChangedAction.Remove, events[1].Action);
            Assert.Equal(new[] { 3 }, events[2].OldItems);
            Assert.Empty(collection);
        }
    }
}
