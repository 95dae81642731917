/*
 * Declares a generic filter that takes a list of items and returns a list.
 */
using System.Collections.Generic;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor
{
    public interface IFilter<T>
    {
        IList<T> Filter (IList<T> c);
    }
}
