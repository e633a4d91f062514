/*
 * Keeps a keyed store of multicast delegates behind one lock, so handlers can be added, removed
 * and fetched from several threads. Adding combines a delegate with any already stored under its
 * key, removing drops the key once nothing is left, and fetching returns the current delegate cast
 * to the caller's type.
 */
using System;
using System.Collections.Generic;

namespace Solmevel.Threading
{
    public sealed class ThreadSafeEventRaizer
    {
        private Dictionary<object, Delegate> prvDelegates;
        private object prvSync;

        public ThreadSafeEventRaizer(int capacity)
        {
            prvDelegates = new Dictionary<object, Delegate>(capacity);
            // The lock object is the dictionary's own SyncRoot, so every member locks the same
            // object.
            prvSync = ((System.Collections.ICollection)prvDelegates).SyncRoot;
        }

        public void AddHandler(object key, Delegate value)
        {
            lock (prvSync)
            {
                if (prvDelegates.ContainsKey(key))
                {
                    Delegate prevDelegate = prvDelegates[key];
                    prvDelegates[key] = Delegate.Combine(prevDelegate, value);
                }
                else
                {
                    prvDelegates.Add(key, value);
                }
            }
        }

        public void RemoveHandler(object key, Delegate value)
        {
            lock (prvSync)
            {
                if (prvDelegates.ContainsKey(key))
                {
                    Delegate prevDelegate = prvDelegates[key];
                    Delegate resDelegate = Delegate.Remove(prevDelegate, value);
                    if (resDelegate == null)
                    {
                        // Delegate.Remove returns null once the last handler is gone, so the key
                        // is dropped and ContainsHandler then reports false.
                        prvDelegates.Remove(key);
                    }
                    else
                    {
                        prvDelegates[key] = resDelegate;
                    }
                }
            }
        }

        public T GetHandler<T>(object key) where T : class
        {
            T @delegate = default(T);
            lock (prvSync)
            {
                if (prvDelegates.ContainsKey(key))
                {
                    // The as cast gives null when the stored delegate is not a T, the same result
                    // as a missing key.
                    @delegate = prvDelegates[key] as T;
                }
            }
            return @delegate;
        }
        public bool ContainsHandler(object key)
        {
            lock (prvSync)
            {
                return prvDelegates.ContainsKey(key);
            }
        }
    }
}
