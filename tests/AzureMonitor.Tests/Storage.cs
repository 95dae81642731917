using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonLib;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;
using StorageStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AzureMonitor.Tests
{
    /// <summary>
    /// The storage stand-in server on a temporary folder, with every request of the tests sent to it.
    /// </summary>
    static class Storage
    {
        public const string Key = "c3RhbmQtaW4ga2V5IGZvciB0ZXN0cw==";
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "azmon-tests-" + Guid.NewGuid().ToString("N"));
        private static readonly StorageServer server = new StorageServer(Folder, 0);
        private static int accounts;

        static Storage()
        {
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.Port);
        }

        /// <summary>
        /// A new storage account, and the program's context connected to it as AzureConnectDialog leaves it.
        /// </summary>
        public static string Connect(string deploymentId)
        {
            string account = "acct" + ++accounts;
            Directory.CreateDirectory(Path.Combine(Folder, account, "tables"));
            File.WriteAllText(Path.Combine(Folder, account, "key"), Key);
            AzureMonInstanceContext.AzureApp = new AzureApp();
            AzureMonInstanceContext.ConfigCountersets = new CounterSets();
            AzureMonInstanceContext.AzureApp.AppConnectionConfig.AccountName = account;
            AzureMonInstanceContext.AzureApp.AppConnectionConfig.AccountKey = Key;
            AzureMonInstanceContext.AzureApp.AppConnectionConfig.AppDeploymentId = deploymentId;
            // As at the program's start: no data source and nothing subscribed to it yet.
            typeof(PerfResultDataSource).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ((List<PerfMonResultObserver>)typeof(PerfResultService).GetField("GraphEntityObservers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            PerfResultDataSource.IsInitialized = false;
            return account;
        }

        /// <summary>
        /// Writes a role instance's diagnostics configuration blob with the given counters.
        /// </summary>
        public static void WriteInstance(string account, string deploymentId, string role, string instance, params string[] counters)
        {
            string file = Path.Combine(Folder, account, "blobs", "wad-control-container", deploymentId, role, instance);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, counters.Select(c => "5 " + c));
        }

        /// <summary>
        /// Writes the performance counters table: for each minute, each instance, each sample and each counter
        /// one row; rows of one sample come in counter order, as the table's row keys order them.
        /// </summary>
        public static void WriteCounterRows(string account, IEnumerable<DateTime> minutes, string[] instances, int samples, params string[] counters)
        {
            List<string> lines = new List<string> { "PartitionKey\tRowKey\tEventTickCount:Edm.Int64\tDeploymentId\tRole\tRoleInstance\tCounterName\tCounterValue:Edm.Double" };
            foreach (DateTime minute in minutes)
            {
                for (int sample = 0; sample < samples; sample++)
                {
                    long ticks = minute.Ticks + sample * TimeSpan.TicksPerSecond / 100;
                    foreach (string instance in instances)
                    {
                        for (int c = 0; c < counters.Length; c++)
                        {
                            lines.Add(string.Join("\t", "0" + minute.Ticks, ticks.ToString("D19") + "___" + instance + "___" + c, ticks, "dep", "WebRole", instance, counters[c],
                                Value(sample, c).ToString(CultureInfo.InvariantCulture)));
                        }
                    }
                }
            }
            File.WriteAllLines(Path.Combine(Folder, account, "tables", "WADPerformanceCountersTable.txt"), lines);
        }

        public static double Value(int sample, int counter)
        {
            return sample + counter / 10.0;
        }

        /// <summary>
        /// The current whole minute, minus the given number of minutes.
        /// </summary>
        public static DateTime MinutesAgo(int minutes)
        {
            DateTime now = DateTime.UtcNow;
            return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(-minutes);
        }
    }
}
