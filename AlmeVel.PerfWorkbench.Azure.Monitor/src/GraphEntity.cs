/*
 * Holds one graph's series and feeds them new samples. Construction subscribes the entity to
 * PerfResultDataSource.Instance, and UpdateData copies matching rows from the source's MonData
 * into each counter's PerformanceData.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonLib;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor;
using AlmeVel.PerfWorkbench.Azure.Monitor.graphview;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Backing field for any graph that needs to display aggregated data.
    /// </summary>
    public class GraphEntity : PerfMonResultObserver
    {
        /// <summary>
        /// Maps each counter to its series; the configure handlers fill and trim it and remove each
        /// dropped line from the plotter.
        /// </summary>
        public Dictionary<PerfCounter, GraphSeries> GraphContext = new Dictionary<PerfCounter, GraphSeries>();
        
        public GraphEntity()
        {
            PerfResultDataSource.Instance.Subscribe(this);
        }

        public override void UpdateData()
        {
            foreach (var each in PerfResultDataSource.Instance.MonData)
            {
                foreach (var eachGraphView in this.GraphContext)
                {
                    // Builds a counter from the row's role instance and counter name and compares
                    // it with each key through Equals.
                    if (eachGraphView.Key.Equals(PerfCounter.GetCounterFromString(each.RoleInstance, each.CounterName)))
                    {
                        // EventTickCount is read as DateTime ticks, which are 100-nanosecond
                        // units.
                        var performanceInfo = new PerformanceInfo { Time = new DateTime(each.EventTickCount), Value = each.CounterValue };
                        eachGraphView.Value.PerfData.UpdateDataRow(performanceInfo);
                        // Stops at the first match, so each row feeds at most one series.
                        break;
                   }
                }
            }
        }

        ~GraphEntity()
        {
            
        }
    }
}
