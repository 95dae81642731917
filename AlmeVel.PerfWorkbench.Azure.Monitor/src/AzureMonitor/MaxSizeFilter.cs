/*
 * Keeps only the samples within a ten-second window that ends at the last sample's time, dropping
 * the older leading samples of a time-ordered list.
 */
using System.Collections.Generic;
using System;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor
{
    public class MaxSizeFilter : IFilter<PerformanceInfo>
    {
        private TimeSpan length = TimeSpan.FromSeconds(10);

        #region IFilter<PerformanceInfo> Members

        public IList<PerformanceInfo> Filter(IList<PerformanceInfo> c)
        {
            if (c.Count == 0) return new List<PerformanceInfo>();

            var now = c[c.Count - 1].Time;

            int j = 0;
            // With times 0s, 5s, 12s, 20s, the reference is 20s; 0s and 5s are more than 10s back,
            // so j becomes 2 and 12s and 20s are kept. The last sample is always within its own
            // window, so at least one sample survives.
            for (int i = 0; i < c.Count; ++i)
            {
                if (now - c[i].Time <= length)
                {
                    j = i;
                    break;
                }
            }

            List<PerformanceInfo> result = new List<PerformanceInfo>(c.Count - j);
            for (int i = j; i < c.Count; ++i)
            {
                result.Add(c[i]);
            }

            return result;
        }

        #endregion
    }
}
