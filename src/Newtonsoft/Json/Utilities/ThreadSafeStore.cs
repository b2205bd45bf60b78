/*
 * Caches the values a creator function makes for each key, for concurrent readers. Get reads the
 * dictionary without locking, and misses go to AddValue, which builds a new dictionary under the
 * lock and swaps it in, so a reader never sees one being changed.
 */
using System;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    internal class ThreadSafeStore<TKey, TValue>
    {
        private Dictionary<TKey, TValue> _store;
        private readonly Func<TKey, TValue> _creator;
        private readonly object _lock = new object();

        public ThreadSafeStore(Func<TKey, TValue> creator)
        {
            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }

            _creator = creator;
        }

        public TValue Get(TKey key)
        {
            if (_store == null)
            {
                return AddValue(key);
            }

            TValue value;
            if (!_store.TryGetValue(key, out value))
            {
                return AddValue(key);
            }

            return value;
        }

        private TValue AddValue(TKey key)
        {
            // The creator runs outside the lock, so two threads missing the same key may both call
            // it, and the value stored first wins.
            var value = _creator(key);
            lock (_lock)
            {
                if (_store == null)
                {
                    _store = new Dictionary<TKey, TValue>();
                    _store[key] = value;
                }
                else
                {
                    TValue checkValue;
                    if (_store.TryGetValue(key, out checkValue))
                    {
                        return checkValue;
                    }

                    // The published dictionary is never changed once stored; each addition copies
                    // it and swaps the reference.
                    var storeCopy = new Dictionary<TKey, TValue>(_store);
                    storeCopy[key] = value;
                    _store = storeCopy;
                }

                return value;
            }
        }
    }
}
