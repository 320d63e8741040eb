using System.Collections.Generic;

namespace CalvoMex.Collections
{
    /// <summary>
    /// Custom collection allowing adding/removing multiple items at same time in a performing manner (limits UI calls to one interaction).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IBulkCollection<T>
    {
        /// <summary>
        /// Adds a collection of items in a performing manner.
        /// </summary>
        /// <param name="items"></param>
        void AddRange(IEnumerable<T> items);

        /// <summary>
        /// Removes a collection of items in a performing manner.
        /// </summary>
        /// <param name="items"></param>
        void RemoveRange(IEnumerable<T> items);
    }
}
