/*
 * Pairs one counter's sample history with the line graph that draws it, so code updating the data
 * can find the matching chart. The private parameterless constructor leaves the two-argument one
 * as the only way to create it, though both properties can be replaced later.
 */
using Microsoft.Research.DynamicDataDisplay;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    public class GraphSeries
    {
        private GraphSeries() { }

        public GraphSeries(AzureMonitor.PerformanceData paramPerfData, LineGraph paramChart)
        {
            PerfData = paramPerfData;
            Chart = paramChart;
        }

        private AzureMonitor.PerformanceData perfData;

        public AzureMonitor.PerformanceData PerfData
        {
            get { return perfData; }
            set { perfData = value; }
        }

        private LineGraph chart;

        public LineGraph Chart
        {
            get { return chart; }
            set { chart = value; }
        }
    }
}
