/*
 * Keeps a Collection<T> within Capacity items by dropping items from the front, index 0 first; a
 * Capacity of -1 means no bound. Lowering Capacity trims the surplus at once. Each insert that
 * goes past the bound then removes one item at index 0.
 */
using System;
using System.Collections.ObjectModel;

namespace GALBERIX.Monitoring.Utility.Collections
{
    public sealed class FixedCollection<T> : Collection<T>, IFixedCollection<T>
    {
        public FixedCollection(int capacity)
        {
            Capacity = capacity;
        }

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

                // Example: with 5 items, setting Capacity to 3 removes the items at index 0 twice,
                // which keeps the last three.
                if (value != -1 && Count > value)
                {
                    while (Count > value)
                    {
                        RemoveAt(0);
                    }
                }

                m_Capacity = value; 
            }
        }

        protected override void InsertItem(int index, T item)
        {
            // The insert happens before the trim, so inserting at index 0 into a full collection
            // removes the item that was just inserted.
            base.InsertItem(index, item);

            if (Capacity != -1 && Count > Capacity)
            {
                RemoveAt(0);
            }
        }
    }
}
