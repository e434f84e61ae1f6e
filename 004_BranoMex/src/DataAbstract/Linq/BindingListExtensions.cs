using System.Collections.Generic;
using System.Linq;
using BranoMex.DataAbstract;

namespace BranoMex.DataAbstract.Linq
{
    /// <summary>
    /// A static class used to extend IEnumerable<> with new methods
    /// </summary>
    public static class BindingListExtensions
    {
        /// <summary>
        /// Converts a query to a binding list
        /// </summary>
        public static DABindingList<T> ToDABindingList<T>(this System.Collections.Generic.IEnumerable<T> data) where T : class, new()
        {
            // Null if the source is not an IRemoteTableQuery or its enumerable is not a
            // DABindingList<T>. Both cases end in the exception below.
            var dataList = (data as IRemoteTableQuery)?.GetEnumerable() as DABindingList<T>;
            if (dataList == null)
                throw new DAException("ToDABindingList only works on RDA queries with UseBindableClass set to true");
            return dataList;
        }

        /// <summary>
        /// Adds items returned from a query to a binding list
        /// </summary>
        public static void FillDABindingList<T>(this System.Collections.Generic.IEnumerable<T> data, IDABindingList bindingList) where T : class, new()
        {
            // Same check as ToDABindingList, so a non-bindable query throws before anything is
            // added.
            var dataList = (data as IRemoteTableQuery)?.GetEnumerable() as DABindingList<T>;
            if (dataList == null)
                throw new DAException("ToDABindingList only works on RDA queries with UseBindableClass set to true");
            if (dataList != null)
                using (var item = dataList.GetEnumerator())
                    while (item.MoveNext())
                    {
                        var itemToAdd = item.Current;
                        // Items are appended one at a time, so items already in the target list
                        // stay.
                        bindingList.Add(itemToAdd);
                    }
        }
    }
}
