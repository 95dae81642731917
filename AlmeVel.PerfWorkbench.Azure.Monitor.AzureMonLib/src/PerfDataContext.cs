/*
 * Opens table-service access to the performance counter table from a table base address and
 * storage credentials. Each read of PerfDataTable creates a new query over that table, which
 * callers filter and extend with continuation options.
 */
using System.Data.Services.Client;

using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;


namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonLib
{
    /// <summary>
    /// Table service context for the performance counters table.
    /// </summary>
    class PerfDataContext:TableServiceContext
    {
        internal const string PerfTableName = "WADPerformanceCountersTable";

        internal PerfDataContext(string baseAddress, StorageCredentials cred)
            : base(baseAddress, cred)
        {
        }

        public DataServiceQuery<PerfDataRow> PerfDataTable
        {
            get
            {
                return this.CreateQuery<PerfDataRow>(PerfTableName);
            }
        }
        
    }
}
