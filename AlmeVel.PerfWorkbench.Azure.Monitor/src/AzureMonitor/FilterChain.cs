/*
 * Combines several sample filters into one, passing each filter's output list to the next in
 * constructor order and returning the last result; with no filters, the input list comes back as
 * is.
 */
using System.Collections.Generic;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor
{
    public class FilterChain : IFilter<PerformanceInfo>
    {
        private readonly IFilter<PerformanceInfo>[] filters;

        public FilterChain(params IFilter<PerformanceInfo>[] filters)
        {
            this.filters = filters;
        }

        #region IFilter<PerformanceInfo> Members

        public IList<PerformanceInfo> Filter(IList<PerformanceInfo> c)
        {
            foreach (var filter in filters)
            {
                c = filter.Filter(c);
            }

            return c;
        }

        #endregion
    }
}
