#pragma warning disable CA1710, CA1716, CA1711, CA1714, CA2227, CA2227, CS1591
using System;
using System.Collections.Generic;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// Provide tracking change list for the upper level
    /// </summary>
    /// <typeparam name="T">The type of the item.</typeparam>
    public interface ITrackingChangeList<T> : IList<T>
    {
        /// <summary>
        /// Replaces the items.
        /// </summary>
        /// <param name="items">Items to replace with.</param>
        void ReplaceItems(IEnumerable<T> items);

        /// <summary>
        /// Replace an item in the list with given item or add the item.
        /// </summary>
        /// <param name="match">The condition to search the item.</param>
        /// <param name="item">The replaced item.</param>
        void ReplaceOrAddItem(Predicate<T> match, T item);
    }
}
