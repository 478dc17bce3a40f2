/*
 * A list that rejects duplicates and lets only one thread at a time change or query it. Items
 * implementing IHasKey are deduplicated by UniqueKey through KeyedItems, which is kept alongside
 * the list; all other items are compared with List.Contains. Every method takes the AutoResetEvent
 * before touching the collections and sets it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DeRail_2D.Utils.Collections
{
    public class NoDupeCollection<T>
    {
        public List<T> Items { get; protected set; }
        public Dictionary<int, T> KeyedItems { get; protected set; }

        /// <summary>
        /// Starts signalled, so the first WaitOne passes. Each WaitOne lets one caller in and
        /// resets the event until Set is called, so it acts as a lock.
        /// </summary>
        protected AutoResetEvent CollectionMutex = new AutoResetEvent(true);

        public NoDupeCollection()
        {
            Items = new List<T>();
            KeyedItems = new Dictionary<int, T>();
        }

        public virtual bool Add(T item)
        {
            bool returnValue = false;

            CollectionMutex.WaitOne();

            if (item is IHasKey)
            {
                // Keys alone decide duplicates: adding a second object with UniqueKey 5 after the
                // first returns false even if the two objects differ.
                if (KeyedItems.ContainsKey(((IHasKey)item).UniqueKey)) returnValue = false;
                else
                {
                    KeyedItems.Add(((IHasKey)item).UniqueKey, item);
                    Items.Add(item);
                    returnValue = true;
                } //if
            }
            else
            {
                if (Items.Contains(item)) returnValue = false;
                else
                {
                    Items.Add(item);
                    returnValue = true;
                } //if
            } //if

            CollectionMutex.Set();

            return returnValue;
        }

        /// <summary>
        /// Each item takes and releases the lock on its own, so other threads may act between
        /// items; duplicates within the list are dropped.
        /// </summary>
        public virtual void AddList(List<T> items)
        {
            foreach (T item in items) Add(item);
        }

        public virtual void Remove(T item)
        {
            CollectionMutex.WaitOne();

            if (item is IHasKey)
            {
                if (KeyedItems.ContainsKey(((IHasKey)item).UniqueKey))
                {
                    // The item stored under the key is the one taken out of the list.
                    Items.Remove(KeyedItems[((IHasKey)item).UniqueKey]);
                    KeyedItems.Remove(((IHasKey)item).UniqueKey);
                } //if
            }
            else
            {
                if (Items.Contains(item))
                {
                    Items.Remove(item);
                } //if
            } //if

            CollectionMutex.Set();
        }

        public virtual bool Contains(T item)
        {
            bool returnValue = false;
            CollectionMutex.WaitOne();

            if (item is IHasKey)
            {
                // For keyed items only the key is checked, so any object with an equal key counts
                // as contained.
                if (KeyedItems.ContainsKey(((IHasKey)item).UniqueKey)) returnValue = true;
            }
            else
            {
                if (Items.Contains(item)) returnValue = true;
            }

            CollectionMutex.Set();

            return returnValue;
        }

        public virtual void Clear()
        {
            CollectionMutex.WaitOne();
            Items.Clear();
            KeyedItems.Clear();
            CollectionMutex.Set();
        }
    }
}
