/*
 * A mutable sample that pairs a timestamp with a numeric value; the filters and sample history
 * pass it around by reference.
 */
using System;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor
{
    public class PerformanceInfo
    {

        private DateTime sampleTime;

        public DateTime Time
        {
            get { return sampleTime; }
            set { sampleTime = value; }
        }
        private double sampleValue;

        public double Value
        {
            get { return sampleValue; }
            set { sampleValue = value; }
        }
    }
}
