// Stand-in for the DynamicDataDisplay charting library (Microsoft.Research.DynamicDataDisplay), which no
// package registry serves. It is a renderer, so nothing is drawn: the plotter only keeps its line graphs.
// RingArray does the real work, since the graphs' samples live in it. LineGraph and RingArray use no WPF
// base types, so the graph data path loads where WPF does not run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.Charts")]

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// Keeps chart state without drawing anything. AddLineGraph puts a new LineGraph into the
    /// plotter's Children and returns it. RingArray keeps samples and drops the oldest once it
    /// holds Capacity items. It raises a Reset change after each Add, RemoveAt, Remove, Clear or
    /// indexed set.
    /// </summary>
    public class ChartPlotter : Control
    {
        public HorizontalDateTimeAxis HorizontalAxis { get; set; }

        public IList<object> Children { get; } = new List<object>();
    }

    public class LineGraph
    {
    }

    public static class Plotter2DExtensions
    {
        /// <summary>
        /// This stub ignores dataSource, thickness and description. In the library, the returned
        /// graph plots that data source with that line width and legend text.
        /// </summary>
        public static LineGraph AddLineGraph(this ChartPlotter plotter, object dataSource, double thickness, string description)
        {
            LineGraph line = new LineGraph();
            plotter.Children.Add(line);
            return line;
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class HorizontalDateTimeAxis : Control
    {
        public double ConvertToDouble(DateTime time)
        {
            return time.Ticks;
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class EnumerableDataSource<T>
    {
        private readonly IEnumerable<T> data;
        private Func<T, double> xMapping;
        private Func<T, double> yMapping;

        public EnumerableDataSource(IEnumerable<T> data)
        {
            this.data = data;
        }

        /// <summary>
        /// The mappings are only stored here and nothing reads them, whereas the library uses them
        /// to turn each item into a plotted point.
        /// </summary>
        public void SetXMapping(Func<T, double> mapping)
        {
            xMapping = mapping;
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            yMapping = mapping;
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Navigation
{
    public class DefaultContextMenu
    {
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Common
{
    /// <summary>
    /// Keeps the newest Capacity items: adding to a full array drops the oldest one.
    /// </summary>
    public class RingArray<T> : IList<T>, INotifyCollectionChanged
    {
        private readonly List<T> items;

        public RingArray(int capacity)
        {
            Capacity = capacity;
            items = new List<T>(capacity);
        }

        public int Capacity { get; }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void Add(T item)
        {
            if (items.Count == Capacity)
            {
                items.RemoveAt(0);
            }
            items.Add(item);
            Changed();
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            Changed();
        }

        public bool Remove(T item)
        {
            bool removed = items.Remove(item);
            Changed();
            return removed;
        }

        public void Clear()
        {
            items.Clear();
            Changed();
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; Changed(); }
        }

        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public int IndexOf(T item) { return items.IndexOf(item); }
        public bool Contains(T item) { return items.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        private void Changed()
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
