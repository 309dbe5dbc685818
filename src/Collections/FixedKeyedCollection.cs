/*
 * Keyed form of the bounded collection: subclasses supply each key through GetKeyForItem, and
 * Capacity works as in FixedCollection, with -1 meaning no bound and the front item dropped first.
 * Items are dropped through RemoveAt, so the key lookup stays in step with the list.
 */
using System;
using System.Collections.ObjectModel;

namespace GALBERIX.Monitoring.Utility.Collections
{
    public abstract class FixedKeyedCollection<TKey, TValue> : KeyedCollection<TKey,TValue>, IFixedCollection<TValue>
    {
        private int m_Capacity;
        public int Capacity
        {
            get { return m_Capacity; }
            set
            {
                if (value < -1)
                {
                    throw new ArgumentOutOfRangeException("Capacity can not less than -1.");
                }

                if (value != -1 && this.Count > value)
                {
                    while (this.Count > value)
                    {
                        this.RemoveAt(0);
                    }
                }

                m_Capacity = value;
            }
        }

        protected override void InsertItem(int index, TValue item)
        {
            base.InsertItem(index, item);

            // One removal per insert is enough, because the Capacity setter has already trimmed
            // the collection to the bound before any insert.
            if (Capacity != -1 && this.Count > Capacity)
            {
                this.RemoveAt(0);
            }
        }
    }
}
