/*
 * Tests the library's bulk and synchronized observable collections by replaying each change event
 * onto a plain list, as a bound view would, and comparing the list with the collection. Range
 * calls must raise one event each, with indices and items that let the copy follow, even when the
 * range is a lazy query over the collection itself or names items that are missing or not
 * adjacent. The thread test uses a private context whose Post is held until the next Send, so
 * listeners must get each change on that context's thread while the copy still matches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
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
            // An empty range is expected to raise nothing: four calls, three events.
            collection.AddRange(new int[0]);
            collection.Clear();

            Assert.Equal(3, events.Count);
            Assert.Equal(NotifyCollectionChangedAction.Add, events[0].Action);
            Assert.Equal(1, events[0].NewStartingIndex);
            Assert.Equal(new[] { 2, 3 }, events[0].NewItems);
            Assert.Equal(NotifyCollectionChangedAction.Remove, events[1].Action);
            // The third event comes from Clear, and it must carry the removed item 3, since after
            // the first two calls the collection is {3}.
            Assert.Equal(new[] { 3 }, events[2].OldItems);
            Assert.Empty(collection);
        }

        [Fact]
        public void RangesFromLazyQueriesOrWithGapsKeepAReplayingListenerInStep()
        {
            var collection = new BulkObservableCollection<object>();
            var mirror = new List<object>();
            collection.CollectionChanged += (s, e) => Replay(mirror, e, collection);

            collection.AddRange(Enumerable.Range(0, 5).Select(i => new object()));
            Assert.Equal(collection, mirror);
            var items = collection.ToList();

            // The range is a lazy query over the collection being changed, so RemoveRange has to
            // read it fully before removing anything. Items 1 and 3 are not adjacent, so one
            // Remove event with a single start index could not describe them to Replay.
            collection.RemoveRange(collection.Where(o => o == items[1] || o == items[3]));
            Assert.Equal(new[] { items[0], items[2], items[4] }, collection);
            Assert.Equal(collection, mirror);

            // The fresh object is not in the collection; only items[4] may be removed, and the
            // unknown item must not shift the reported index.
            collection.RemoveRange(new[] { new object(), items[4] });
            Assert.Equal(new[] { items[0], items[2] }, collection);
            Assert.Equal(collection, mirror);
        }

        [Fact]
        public void ChangesFromAnotherThreadReachListenersOnTheContextInStep()
        {
            using (var context = new ThreadContext())
            {
                var collection = new SynchronizedObservableCollection<int>(context);
                var mirror = new List<int>();
                var inStep = new List<bool>();
                collection.CollectionChanged += (s, e) =>
                {
                    Replay(mirror, e, collection);
                    // Each entry is true only if the listener ran on the context's own thread and
                    // the copy matched the collection at that moment. Posted callbacks wait for
                    // the next Send, so if a change were posted, later changes would already be
                    // made and the copy would lag.
                    inStep.Add(Thread.CurrentThread == context.OwnThread && mirror.SequenceEqual(collection));
                };

                collection.Add(1);
                collection.Add(2);
                collection.Remove(1);
                collection.AddRange(new[] { 3, 4 });
                collection.Insert(0, 5);
                // An empty Send runs any callbacks still held and waits, so every listener has run
                // before the asserts.
                context.Send(s => { }, null);

                Assert.Equal(new[] { 5, 2, 3, 4 }, collection);
                // Five entries, one per change: two Adds, a Remove, one AddRange event and an
                // Insert.
                Assert.Equal(new[] { true, true, true, true, true }, inStep);
            }
        }

        /// <summary>
        /// Applies an event to a copy the way a list view does: by the indices and items it carries.
        /// </summary>
        private static void Replay<T>(List<T> mirror, NotifyCollectionChangedEventArgs e, IEnumerable<T> source)
        {
            // Add and Remove are applied by position. A Remove therefore has to describe one
            // adjacent block of OldItems.Count items starting at OldStartingIndex. Any other
            // action rebuilds the copy from the source.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    mirror.InsertRange(e.NewStartingIndex, e.NewItems.Cast<T>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    mirror.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                    break;
                default:
                    mirror.Clear();
                    mirror.AddRange(source);
                    break;
            }
        }

        /// <summary>
        /// A context with a thread of its own. Send runs the callback there and waits for it; Post holds the
        /// callback until the next Send, as a busy UI thread would.
        /// </summary>
        private class ThreadContext : SynchronizationContext, IDisposable
        {
            /// <summary>
            /// Work queued for the own thread. GetConsumingEnumerable ends once CompleteAdding is
            /// called, which lets Dispose join the thread.
            /// </summary>
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            private readonly List<Action> held = new List<Action>();

            public Thread OwnThread { get; private set; }

            public ThreadContext()
            {
                OwnThread = new Thread(() =>
                {
                    // Code running on this thread then finds this context as Current.
                    SetSynchronizationContext(this);
                    foreach (var action in queue.GetConsumingEnumerable())
                    {
                        action();
                    }
                });
                OwnThread.Start();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (held)
                {
                    held.Add(() => d(state));
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                // On its own thread, Send runs the callback at once. Queuing it would make the
                // thread wait on itself.
                if (Thread.CurrentThread == OwnThread)
                {
                    d(state);
                    return;
                }
                Action[] posted;
                // Held posts are taken out under the lock and run before the sent callback, so
                // earlier posts still happen before it.
                lock (held)
                {
                    posted = held.ToArray();
                    held.Clear();
                }
                Exception error = null;
                using (var done = new ManualResetEventSlim())
                {
                    queue.Add(() =>
                    {
                        try
                        {
                            foreach (var action in posted)
                            {
                                action();
                            }
                            d(state);
                        }
                        catch (Exception e)
                        {
                            error = e;
                        }
                        done.Set();
                    });
                    done.Wait();
                }
                if (error != null)
                {
                    throw error;
                }
            }

            public void Dispose()
            {
                queue.CompleteAdding();
                OwnThread.Join();
            }
        }
    }
}
