/*
 * Smooths a series of performance samples with a moving average over Number consecutive samples,
 * averaging both the values and the timestamps of each window.
 */
using System.Collections.Generic;
using System;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor
{
    public class AverageFilter : IFilter<PerformanceInfo>
    {
        private int number = 2;

        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        #region IFilter<PerformanceInfo> Members

        public IList<PerformanceInfo> Filter(IList<PerformanceInfo> c)
        {
            int nmb = number - 1;

            // Fewer samples than Number means there is no full window, so the input list itself is
            // returned unchanged.
            if (c.Count - nmb <= 0) return c;

            var res = new List<PerformanceInfo>(c.Count - nmb);

            // With Number 2 and values 1, 3, 5, there are two windows, giving 2 and 4, each timed
            // midway between its pair.
            for (int j = 0; j < c.Count - nmb; ++j)
            {
                double value = 0;
                long dt = 0;

                for (int i = j; i < j + number; ++i)
                {
                    value += c[i].Value;
                    // Each tick count is divided before it is added, which keeps the running sum
                    // near the range of one DateTime; integer division can cut up to number-1
                    // ticks from the mean.
                    dt += c[i].Time.Ticks / number;
                }

                value /= number;

                res.Add(new PerformanceInfo() { Time = new DateTime(dt), Value = value });
            }

            return res;
        }

        #endregion
    }
}
