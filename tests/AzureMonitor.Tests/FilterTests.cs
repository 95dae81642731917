/*
 * Unit tests pin the sample filters: the ten-second window of MaxSizeFilter, the pairwise means of
 * AverageFilter, a FilterChain running both, and a FilteringDataSource that filters its source
 * again whenever a sample arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;
using Xunit;

namespace AzureMonitor.Tests
{
    public class FilterTests
    {
        static readonly DateTime Start = new DateTime(2026, 1, 1);

        /// <summary>
        /// Builds one sample per given second, timed that many seconds after Start and valued the
        /// same, so each value also gives its offset.
        /// </summary>
        static List<PerformanceInfo> Samples(params int[] seconds)
        {
            return seconds.Select(s => new PerformanceInfo { Time = Start.AddSeconds(s), Value = s }).ToList();
        }

        [Fact]
        public void MaxSizeFilterKeepsTheLastTenSeconds()
        {
            // The last sample is at 20, so 10 is exactly ten seconds back and stays, while 9 is
            // eleven back and is dropped.
            Assert.Equal(new[] { 10.0, 20.0 }, new MaxSizeFilter().Filter(Samples(0, 9, 10, 20)).Select(p => p.Value));
            Assert.Empty(new MaxSizeFilter().Filter(Samples()));
        }

        [Fact]
        public void AverageFilterAveragesEachWindow()
        {
            // With the default window of two, neighbours 1+2, 2+3 and 3+5 give 1.5, 2.5 and 4, and
            // each time is the mean of its pair as well.
            IList<PerformanceInfo> averaged = new AverageFilter().Filter(Samples(1, 2, 3, 5));
            Assert.Equal(new[] { 1.5, 2.5, 4.0 }, averaged.Select(p => p.Value));
            Assert.Equal(Start.AddSeconds(1.5), averaged[0].Time);

            IList<PerformanceInfo> tooFew = Samples(1, 2);
            Assert.Same(tooFew, new AverageFilter { Number = 3 }.Filter(tooFew));
        }

        [Fact]
        public void FilterChainAppliesFiltersInOrder()
        {
            // MaxSizeFilter keeps 12, 14 and 22, which are within ten seconds of 22, and then the
            // pairs average to 13 and 18.
            IList<PerformanceInfo> filtered = new FilterChain(new MaxSizeFilter(), new AverageFilter()).Filter(Samples(0, 12, 14, 22));
            Assert.Equal(new[] { 13.0, 18.0 }, filtered.Select(p => p.Value));
        }

        [Fact]
        public void FilteringDataSourceRefiltersAndResetsOnNewSample()
        {
            PerformanceData data = new PerformanceData(new PerfCounter(null, "Memory", "Available MBytes", ""));
            FilteringDataSource<PerformanceInfo> source = new FilteringDataSource<PerformanceInfo>(data, new MaxSizeFilter());
            List<NotifyCollectionChangedAction> events = new List<NotifyCollectionChangedAction>();
            source.CollectionChanged += (sender, e) => events.Add(e.Action);

            // Each sample raises one Reset, and the second sample, at 30, pushes the one at 0 out
            // of the ten-second window.
            data.UpdateDataRow(Samples(0)[0]);
            data.UpdateDataRow(Samples(30)[0]);

            Assert.Equal(new List<NotifyCollectionChangedAction> { NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Reset }, events);
            Assert.Equal(new[] { 30.0 }, source.Select(p => p.Value));
        }
    }
}
