using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace CalvoMex.Collections
{
    public class SynchronizedObservableCollection<T> : BulkObservableCollection<T>, ISynchronizable
    {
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

        private readonly object _locker;
        private SynchronizationContext _synchronizationContext;

        public SynchronizedObservableCollection()
            : this(SynchronizationContext.Current)
        {
            //Empty
        }

        public SynchronizedObservableCollection(List<T> newItems)
            : base(newItems)
        {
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
                if (SynchronizationContext == value)
                {
                    return;
                }

                _synchronizationContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SynchronizationContext"));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (PostRequired)
            {
                SynchronizationContext.Post(a =>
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
