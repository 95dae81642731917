/*
 * Keeps a rolling history of samples for one performance counter in a charting-library RingArray
 * built with capacity 200. New rows are added through UpdateDataRow.
 */
using System;
using Microsoft.Research.DynamicDataDisplay.Common;
using System.Xml.Serialization;
using System.Threading;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor
{
    public class PerformanceData : RingArray<PerformanceInfo>
    {
        public PerformanceData(string machineName, string categoryName, string counterName, string instance) : this(new PerfCounter(machineName, categoryName, counterName, instance)) { }

        public PerformanceData(PerfCounter counter)
            : base(200)
        {
            // A counter is required; the string constructor builds one from machine, category,
            // counter and instance names.
            if (counter == null) throw new ArgumentNullException("counter");
            this.counter = counter;
        }

        readonly PerfCounter counter;

        public void UpdateDataRow(PerformanceInfo paramRowInfo)
        {
            // A new PerformanceInfo is stored instead of the caller's object, so later changes to
            // the caller's object do not alter the stored history.
            var item = new PerformanceInfo() { Time = paramRowInfo.Time, Value = paramRowInfo.Value };
            this.Add(item);
        }
    }
}
