namespace GALBERIX.Monitoring.Utility.Collections
{
    /// <summary>
    /// A collection that keeps at most Capacity items; -1 means no limit.
    /// </summary>
    public interface IFixedCollection<T>
    {
        /// <summary>
        /// Gets or sets the most items kept.
        /// </summary>
        int Capacity { get; set; }

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the item at the index.
        /// </summary>
        T this[int index] { get; }

        /// <summary>
        /// Inserts the item at the index.
        /// </summary>
        void Insert(int index, T item);

        /// <summary>
        /// Removes the item.
        /// </summary>
        bool Remove(T item);
    }
}
