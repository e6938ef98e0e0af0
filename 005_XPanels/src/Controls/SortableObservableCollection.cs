using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace XPanels.Controls
{
    /// <summary>
    /// Represents a dynamic data collection that fires NotifyCollectionChanged when items get added, 
    /// removed or when the entire list is refreshed and supports sorting (sorting swaps positions of elements in collection, 
    /// does not create a new collection).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the System.Collections.ObjectModel.ObservableCollection(Of T) class.
        /// </summary>
        public SortableObservableCollection() : base() { }
        /// <summary>
        /// Initializes a new instance of the System.Collections.ObjectModel.ObservableCollection class that contains elements copied from the specified list
        /// </summary>
        /// <param name="l">list Then the list from which the elements are copied.  The list parameter cannot be null.</param>
        /// <exception cref="System.ArgumentNullException">list is a null reference </exception>
        public SortableObservableCollection(List<T> l) : base(l) { }

        /// <summary>
        /// Initializes a new instance of the System.Collections.ObjectModel.ObservableCollection(Of T) class that contains elements copied from the specified collection and has sufficient capacity to accommodate the number of elements copied.
        /// </summary>
        /// <param name="l">collection The collection from which the elements are copied.</param>
        /// <exception cref="System.ArgumentNullException">The collection parameter cannot be null.</exception>
        public SortableObservableCollection(IEnumerable<T> l) : base(l) { }
        #endregion
        #region Public Methods
        /// <summary>
        /// Sort the List with the comparer
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="keySelector"></param>
        public void Sort<TKey>(Func<T, TKey> keySelector)
        {
            // OrderBy is stable, so items with equal keys keep their current relative order.
            InternalSort(this.Items.OrderBy(keySelector));
        }

        public void SortDescending<TKey>(Func<T, TKey> keySelector)
        {
            InternalSort(this.Items.OrderByDescending(keySelector));
        }

        /// <summary>
        /// Sort the list with the comparer
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="keySelector"></param>
        /// <param name="comparer"></param>
        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
        {
            // A null comparer falls back to the default comparer for TKey.
            InternalSort(this.Items.OrderBy(keySelector, comparer));
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// The sorted order is materialised first, so target positions stay fixed while Move
        /// reorders the collection. Items are placed in sorted order from index 0, so after each
        /// step the prefix is final. Example: [c,a,b] moves a 1→0 to give [a,c,b], then b 2→1 to
        /// give [a,b,c], and c stays at 2. Each item raises its own Move notification, even when it
        /// stays put, rather than a single reset.
        /// </summary>
        private void InternalSort(IEnumerable<T> sortedItems)
        {
            var sortedItemsList = sortedItems.ToList();

            for (int i = 0; i < sortedItemsList.Count; i++)
            {
                int j = i;
                while (!EqualityComparer<T>.Default.Equals(this[j], sortedItemsList[i])) j++;
                Move(j, i);
            }
        }
        #endregion Private Methods
    }
}
