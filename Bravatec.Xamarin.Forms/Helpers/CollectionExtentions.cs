using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Extension methods on collections that the screens use.
    /// </summary>
    public static class CollectionExtentions
    {
        #region Lists

        /// <summary>
        /// The items in the order of their keys in the given key list; items whose key is not in
        /// the list follow, in the order they came.
        /// </summary>
        public static IEnumerable<T> SortBy<T, TKey>(this IEnumerable<T> source, IList<TKey> order, Func<T, TKey> keySelector)
        {
            return source.OrderBy(item =>
            {
                int i_Index = order.IndexOf(keySelector(item));
                return i_Index < 0 ? int.MaxValue : i_Index;
            });
        }

        /// <summary>
        /// True when the dictionary has the key.
        /// </summary>
        public static bool Contains<TKey, TValue>(this Dictionary<TKey, TValue>.KeyCollection keys, TKey key)
        {
            return ((ICollection<TKey>)keys).Contains(key);
        }

        #endregion

        #region Grid definitions

        /// <summary>
        /// Adds the rows to the grid's rows.
        /// </summary>
        public static void AddRange(this RowDefinitionCollection rows, IEnumerable<RowDefinition> items)
        {
            foreach (RowDefinition rd_Row in items)
            {
                rows.Add(rd_Row);
            }
        }

        /// <summary>
        /// Adds the columns to the grid's columns.
        /// </summary>
        public static void AddRange(this ColumnDefinitionCollection columns, IEnumerable<ColumnDefinition> items)
        {
            foreach (ColumnDefinition cd_Column in items)
            {
                columns.Add(cd_Column);
            }
        }

        #endregion
    }
}
