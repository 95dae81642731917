/*
 * Holds process-wide static references to chart plotters: one plotter for the performance-monitor
 * view and a list for custom views, reachable from anywhere without passing instances around.
 */
using System.Collections.Generic;
using Microsoft.Research.DynamicDataDisplay;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    public class AzureMonGraphContext
    {
        static ChartPlotter perfMonViewChartPlotter;

        public static ChartPlotter PerfMonViewChartPlotter
        {
            get { return perfMonViewChartPlotter; }
            set { perfMonViewChartPlotter = value; }
        }

        /// <summary>
        /// Starts as an empty, non-null list, while the single plotter above stays null until
        /// assigned.
        /// </summary>
        static IList<ChartPlotter> customViewChartPlotters = new List<ChartPlotter>();

        public static IList<ChartPlotter> CustomViewChartPlotters
        {
            get { return customViewChartPlotters; }
            set { customViewChartPlotters = value; }
        }

    }
}
