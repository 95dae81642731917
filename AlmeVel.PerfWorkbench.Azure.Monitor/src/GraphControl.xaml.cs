/*
 * A self-contained graph panel. Each control owns a GraphView whose GraphEntity maps counters to
 * series drawn on this control's customgraph plotter. ConfigureGraphControl shows
 * GraphCounterConfig for this control and then brings the entity's series in line with the
 * counters chosen there, creating lines for new ones and removing lines for deselected ones. Its
 * bool result tells the caller whether the user confirmed, which the main window uses to decide
 * whether to add a new panel. Incoming data reaches the lines through the GraphEntity, which
 * subscribes to the result source when it is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonLib;
using WinInput = System.Windows.Input;
using System.Windows.Input;
using AlmeVel.PerfWorkbench.Azure.Monitor.CommandLib;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using AlmeVel.PerfWorkbench.Azure.Monitor.graphview;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Interaction logic for GraphControl.xaml
    /// </summary>
    public partial class GraphControl : UserControl
    {
        #region Public Properties

        public GraphView View
        {
            get { return view; }
            set { view = value; }
        }


        #endregion

        #region Member

        GraphView view;
        #endregion

        #region Constructor

        /// <summary>
        /// Builds a fresh GraphEntity, which subscribes itself to the result source, so each panel
        /// made this way receives updates on its own.
        /// </summary>
        public GraphControl()
        {
            InitializeComponent();
            View = new GraphView();
            View.GraphEnt = new GraphEntity();
            View.GraphEntMetaData = new GraphEntityMetaData();
        }

        /// <summary>
        /// Reuses the caller's entity, so its series map and subscription are shared with anyone
        /// else who holds it.
        /// </summary>
        public GraphControl(GraphEntity paramGraphEntity)
        {
            InitializeComponent();
            View = new GraphView();
            View.GraphEnt = paramGraphEntity;
        }
#endregion
        /// <summary>
        /// Plots the same way as the main window's version but draws on this control's customgraph;
        /// the returned GraphSeries keeps the line so it can be removed later.
        /// </summary>
        public GraphSeries CreatePerformanceGraph(PerfCounter paramCounter)
        {
            PerformanceData performanceData = new PerformanceData(paramCounter);

            FilteringDataSource<PerformanceInfo> filteringDataSource = new FilteringDataSource<PerformanceInfo>(performanceData, new MaxSizeFilter());
            EnumerableDataSource<PerformanceInfo> enumerableDataSource = new Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<PerformanceInfo>(performanceData);

            enumerableDataSource.SetXMapping(pi => dateAxis.ConvertToDouble(pi.Time));
            enumerableDataSource.SetYMapping(pi => pi.Value);
            LineGraph lineGraph = customgraph.AddLineGraph(enumerableDataSource, 2, string.Format("{0} - {1} - {2} ", paramCounter.MachineName, paramCounter.Category, paramCounter.CounterName));

            return new GraphSeries(performanceData,lineGraph);
        }

        #region EventHandler
        private void AddCounterToGraph(object sender, MouseButtonEventArgs e)
        {
            // Lets the user reopen counter selection on a panel already shown; the bool result is
            // not used here.
            ConfigureGraphControl();
        }

        private void RemoveCounterFromGraph(object sender, MouseButtonEventArgs e)
        {
        }

        private void DeleteCounterGraph(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Passes this control to the dialog, then reads the selection from GraphCounterConfig's
        /// static SelectedGraphCounters after ShowDialog returns. For example, a panel showing A
        /// that is confirmed with A and D keeps A's line and gains a line for D. Returns true only
        /// when the user confirmed.
        /// </summary>
        public bool ConfigureGraphControl()
        {

            GraphCounterConfig graphCounterConfig = new GraphCounterConfig(this);
            graphCounterConfig.ShowDialog();

            if (GraphCounterConfig.IsOK)
            {
                List<PerfCounter> removedItems = new List<PerfCounter>();
                // Removals are collected first, because removing from GraphContext during this
                // enumeration would throw.
                foreach (PerfCounter key in this.View.GraphEnt.GraphContext.Keys)
                {
                    if (!GraphCounterConfig.SelectedGraphCounters.Contains(key))
                    {
                        removedItems.Add(key);
                    }
                }

                foreach (PerfCounter each in GraphCounterConfig.SelectedGraphCounters)
                {
                    if (View.GraphEnt.GraphContext.Keys.Contains(each) == false)
                    {
                        GraphSeries newSeries = CreatePerformanceGraph(each);
                        View.GraphEnt.GraphContext.Add(each, newSeries);
                    }
                }

                foreach (PerfCounter removedItem in removedItems)
                {
                    // Chart is read from the entry before the entry is removed.
                    customgraph.Children.Remove(View.GraphEnt.GraphContext[removedItem].Chart);
                    this.View.GraphEnt.GraphContext.Remove(removedItem);
                }

                // Reset in both branches so the shared static selection does not carry over into
                // the next dialog.
                GraphCounterConfig.SelectedGraphCounters.Clear();
                GraphCounterConfig.IsOK = false;
                return true;
            }
            else
            {
                GraphCounterConfig.SelectedGraphCounters.Clear();
                GraphCounterConfig.IsOK = false;
                return false;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
#endregion
    }
}
