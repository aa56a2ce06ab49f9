using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace AlbeLix.Tools.Collections
{
    /// <summary>
    /// A list that any thread may change. CollectionChanged is raised on the dispatcher given, so
    /// views bound to it are told on their own thread; without one, on the application's
    /// dispatcher, and where there is no application, on the thread that changed it.
    /// </summary>
    public class ConcurrentObservableList<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        private readonly List<T> _items = new List<T>();
        private readonly object _lock = new object();
        private readonly Dispatcher _dispatcher;

        public ConcurrentObservableList()
        {
        }

        public ConcurrentObservableList(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get { lock (_lock) return _items.Count; }
        }

        public void Add(T item)
        {
            int index;
            lock (_lock)
            {
                _items.Add(item);
                index = _items.Count - 1;
            }
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void Clear()
        {
            lock (_lock) _items.Clear();
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item)
        {
            lock (_lock) return _items.Contains(item);
        }

        /// <summary>
        /// Enumerates a copy, so other threads may change the list meanwhile.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            lock (_lock) return new List<T>(_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Raise(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged == null) return;
            var dispatcher = _dispatcher ?? (System.Windows.Application.Current == null ? null : System.Windows.Application.Current.Dispatcher);
            if (dispatcher == null)
            {
                CollectionChanged(this, e);
            }
            else
            {
                RaiseOnDispatcher(dispatcher, e);
            }
        }

        private void RaiseOnDispatcher(Dispatcher dispatcher, NotifyCollectionChangedEventArgs e)
        {
            dispatcher.Invoke(() =>
            {
                var handler = CollectionChanged;
                if (handler != null) handler(this, e);
            });
        }
    }
}
