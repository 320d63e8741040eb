/*
 * Keeps an observable list whose changes and notifications run on one SynchronizationContext, so
 * code on another thread can change items while handlers on that context see them on its thread.
 * Each mutating override hands the base operation to OnContext, which runs it inline when no
 * context is set or the caller is already on it. Otherwise OnContext blocks the caller with Send
 * until the operation has run there. Collection-changed events follow the same rule, while
 * property-changed events are queued with Post, and both take _locker when dispatched.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace CalvoMex.Collections
{
    public class SynchronizedObservableCollection<T> : BulkObservableCollection<T>, ISynchronizable
    {
        /// <summary>
        /// False when no context is set or the calling thread's current context is the same
        /// instance, so work is dispatched only from other threads.
        /// </summary>
        protected bool PostRequired
        {
            get
            {
                var postRequired = true;

                if (SynchronizationContext == null)
                {
                    postRequired = false;
                }
                else if (SynchronizationContext == SynchronizationContext.Current)
                {
                    postRequired = false;
                }

                return postRequired;
            }
        }

        /// <summary>
        /// Guards context replacement and the raising of dispatched events.
        /// </summary>
        private readonly object _locker;
        private SynchronizationContext _synchronizationContext;

        public SynchronizedObservableCollection()
            : this(SynchronizationContext.Current)
        {
            //Empty
        }

        /// <summary>
        /// The base constructor runs before any context is set, so anything it triggers runs inline
        /// on the calling thread.
        /// </summary>
        public SynchronizedObservableCollection(List<T> newItems)
            : base(newItems)
        {
            // _locker must exist before the SynchronizationContext setter runs, because
            // SetSynchronizationContext locks on it.
            _locker = new object();
            SynchronizationContext = SynchronizationContext.Current;
        }

        public SynchronizedObservableCollection(SynchronizationContext synchronizationContext)
        {
            _locker = new object();
            SynchronizationContext = synchronizationContext;
        }

        public SynchronizationContext SynchronizationContext { get { return _synchronizationContext; } set { SetSynchronizationContext(value); } }

        public bool UseSynchronizationContext
        {
            get { return true; }
        }

        private void SetSynchronizationContext(SynchronizationContext value)
        {
            lock (_locker)
            {
                // Assigning the same context again returns early, so no PropertyChanged event is
                // raised.
                if (SynchronizationContext == value)
                {
                    return;
                }

                _synchronizationContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SynchronizationContext"));
            }
        }

        /// <summary>
        /// Changes made off the context's thread run there, so a reader on that thread never sees the list
        /// mid-change and every event carries the indices of the list as it stands.
        /// </summary>
        private void OnContext(Action change)
        {
            if (PostRequired)
            {
                // Send runs change on the context and waits, so the caller continues only after
                // the base operation and the events it raised there have finished.
                SynchronizationContext.Send(a => change(), null);
            }
            else
            {
                change();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            OnContext(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            OnContext(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            OnContext(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            OnContext(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            OnContext(() => base.ClearItems());
        }

        public override void AddRange(IEnumerable<T> items)
        {
            OnContext(() => base.AddRange(items));
        }

        public override void RemoveRange(IEnumerable<T> items)
        {
            OnContext(() => base.RemoveRange(items));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (PostRequired)
            {
                SynchronizationContext.Send(a =>
                {
                    lock (_locker)
                    {
                        base.OnCollectionChanged(e);
                    }
                }, null);
            }
            else
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PostRequired)
            {
                // Post queues the notification and returns at once, so the calling thread does not
                // wait for property handlers, unlike the Send used for collection changes.
                SynchronizationContext.Post(a =>
                {
                    lock (_locker)
                    {
                        base.OnPropertyChanged(e);
                    }
                }, null);
            }
            else
            {
                base.OnPropertyChanged(e);
            }
        }
    }
}
