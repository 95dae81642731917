/*
 * Presents a source list through a filter as an enumerable that charts can bind to. Each
 * enumeration runs the filter over the whole current list again, so no filtered copy is kept
 * between reads. If the source raises change notifications, they are passed on as a single Reset,
 * which tells listeners to re-enumerate everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor
{
    public sealed class FilteringDataSource<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        readonly IList<T> collection;
        readonly IFilter<T> filter;

        public FilteringDataSource(IList<T> collection, IFilter<T> filter)
        {
            if (collection == null) throw new ArgumentNullException("collection");
            if (filter == null) throw new ArgumentNullException("filter");

            this.collection = collection;

            // Lists without change notification are still accepted, but then this wrapper never
            // raises CollectionChanged.
            INotifyCollectionChanged changed = collection as INotifyCollectionChanged;
            if (changed != null)
            {
                // The handler is never unsubscribed in this class, so the source keeps a reference
                // to this wrapper for as long as the source exists.
                changed.CollectionChanged += new NotifyCollectionChangedEventHandler(collection_CollectionChanged);
            }

            this.filter = filter;
        }

        void collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseCollectionChanged();
        }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return filter.Filter(collection).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void RaiseCollectionChanged()
        {
            if (CollectionChanged != null)
            {
                // Reset is raised instead of the source's own action because the filtered output
                // can differ from the source at any position, so the source's item indices do not
                // apply to it.
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        #endregion
    }
}
