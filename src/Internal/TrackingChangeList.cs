/*
 * A thread-safe list that raises a Changed event after each call that can modify it. Each
 * operation takes the private lock around the inner List<T>, releases it, and only then raises
 * Changed, so handlers run without the lock held. Subscriptions live in a delegate field updated
 * by compare-and-swap instead of the lock. Enumeration walks a copy taken under the lock, so
 * callers can iterate while other threads modify the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// Serialized as a plain sequence of items; the lock object and the event subscribers are not
    /// part of the serialized form.
    /// </summary>
    [CollectionDataContract]
    public sealed class TrackingChangeList<T> : IList<T>, ITrackingChangeList<T>
    {
        private readonly List<T> _items;
        private readonly object _lockObject;
        /// <summary>
        /// Backing delegate of Changed; each subscription change replaces it as a whole instead of
        /// mutating it in place.
        /// </summary>
        private Action _changed;

        public TrackingChangeList()
        {
            _items = new List<T>();
            _lockObject = new object();
        }

        public event Action Changed
        {
            add
            {
                Action oldValue;
                Action newValue;

                // Combine builds a new delegate from the value just read; if another thread
                // swapped _changed in between, CompareExchange returns a different value and the
                // loop retries with the fresh one, so no concurrent subscription is lost.
                do
                {
                    oldValue = _changed;
                    newValue = (Action) Delegate.Combine(oldValue, value);
                } while (Interlocked.CompareExchange(ref _changed, newValue, oldValue) != oldValue);
            }
            remove
            {
                Action oldValue;
                Action newValue;

                do
                {
                    oldValue = _changed;
                    // Delegate.Remove returns null once the last handler is gone, which leaves
                    // _changed null and turns OnChanged into a no-op.
                    newValue = (Action) Delegate.Remove(oldValue, value);
                } while (Interlocked.CompareExchange(ref _changed, newValue, oldValue) != oldValue);
            }
        }

        public void Add(T item)
        {
            lock (_lockObject)
            {
                _items.Add(item);
            }

            OnChanged();
        }

        public void AddRange(IEnumerable<T> items)
        {
            lock (_lockObject)
            {
                _items.AddRange(items);
            }

            OnChanged();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_lockObject)
            {
                _items.CopyTo(array, arrayIndex);
            }
        }

        bool ICollection<T>.Remove(T item)
        {
            bool result;
            lock (_lockObject)
            {
                result = _items.Remove(item);
            }

            // Raised even when the item was absent and result is false.
            OnChanged();

            return result;
        }

        public int Count
        {
            get
            {
                lock (_lockObject)
                {
                    return _items.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                lock (_lockObject)
                {
                    return ((IList<T>) _items).IsReadOnly;
                }
            }
        }

        public void Remove(T item)
        {
            lock (_lockObject)
            {
                _items.Remove(item);
            }

            OnChanged();
        }

        public int IndexOf(T item)
        {
            lock (_lockObject)
            {
                return _items.IndexOf(item);
            }
        }

        public void Insert(int index, T item)
        {
            lock (_lockObject)
            {
                _items.Insert(index, item);
            }

            OnChanged();
        }

        public void RemoveAt(int index)
        {
            lock (_lockObject)
            {
                _items.RemoveAt(index);
            }

            OnChanged();
        }

        public T this[int index]
        {
            get
            {
                lock (_lockObject)
                {
                    return _items[index];
                }
            }
            set
            {
                // An out-of-range index throws inside the lock, before OnChanged, so a failed
                // assignment raises no event.
                lock (_lockObject)
                {
                    _items[index] = value;
                }

                OnChanged();
            }
        }

        public void Clear()
        {
            lock (_lockObject)
            {
                _items.Clear();
            }

            OnChanged();
        }

        public bool Contains(T item)
        {
            lock (_lockObject)
            {
                return _items.Contains(item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_lockObject)
            {
                // ToList copies the items under the lock; the returned enumerator walks that
                // snapshot, so later changes neither appear in it nor invalidate it.
                return _items.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (_lockObject)
            {
                return _items.ToList().GetEnumerator();
            }
        }

        public void ReplaceItems(IEnumerable<T> items)
        {
            lock (_lockObject)
            {
                _items.Clear();
                // A null argument just empties the list; Changed is raised once for the whole
                // replacement, not once per item.
                if (items != null)
                    _items.AddRange(items);
            }

            OnChanged();
        }

        public void ReplaceOrAddItem(Predicate<T> match, T item)
        {
            lock (_lockObject)
            {
                var replaced = false;
                // Only the first match is replaced: for [a, b, a] with a predicate matching a,
                // index 0 becomes item and index 2 stays a. With no match the item is appended.
                // The predicate runs while the lock is held.
                for (var i = 0; i < _items.Count; i++)
                {
                    if (!match(_items[i])) continue;

                    _items[i] = item;
                    replaced = true;
                    break;
                }

                if (!replaced)
                    _items.Add(item);
            }

            OnChanged();
        }

        private void OnChanged()
        {
            // The null-conditional reads _changed once, so a handler removed concurrently between
            // the check and the call cannot cause a null invocation.
            _changed?.Invoke();
        }
    }
}
