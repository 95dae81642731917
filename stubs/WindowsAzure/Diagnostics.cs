// Stand-in for the diagnostics SDK (Microsoft.WindowsAzure.Diagnostics and .Management), which no package
// registry serves: only the members the program calls. A role instance's diagnostics configuration is the
// blob <deploymentId>/<role>/<instance> in the account's wad-control-container, read and written through
// the storage stand-in; in this stand-in it holds one line per performance counter:
// "<sample rate in seconds> <counter specifier>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.WindowsAzure.Diagnostics
{
    /// <summary>
    /// Holds a role instance's diagnostics configuration only as a list of performance counters,
    /// which round-trips through the instance's control blob. The role and instance lists are taken
    /// from the second and third path segments of the blob names listed under the deployment's
    /// prefix. GetCurrentConfiguration parses the blob into a new object. SetCurrentConfiguration
    /// overwrites the blob with one line per counter, with the sample rate in invariant-culture
    /// seconds.
    /// </summary>
    public class PerformanceCounterConfiguration
    {
        public string CounterSpecifier { get; set; }
        public TimeSpan SampleRate { get; set; }
    }

    public class PerformanceCountersBufferConfiguration
    {
        public IList<PerformanceCounterConfiguration> DataSources { get; } = new List<PerformanceCounterConfiguration>();
    }

    public class DiagnosticMonitorConfiguration
    {
        public PerformanceCountersBufferConfiguration PerformanceCounters { get; } = new PerformanceCountersBufferConfiguration();
    }
}

namespace Microsoft.WindowsAzure.Diagnostics.Management
{
    public static class CloudAccountDiagnosticMonitorExtensions
    {
        public static DeploymentDiagnosticManager CreateDeploymentDiagnosticManager(this CloudStorageAccount storageAccount, string deploymentId)
        {
            return new DeploymentDiagnosticManager(storageAccount, deploymentId);
        }
    }

    public class DeploymentDiagnosticManager
    {
        internal const string ControlContainer = "wad-control-container";
        private readonly CloudStorageAccount account;
        private readonly string deploymentId;

        public DeploymentDiagnosticManager(CloudStorageAccount storageAccount, string deploymentId)
        {
            account = storageAccount;
            this.deploymentId = deploymentId;
        }

        public IEnumerable<string> GetRoleNames()
        {
            return account.ListBlobs(ControlContainer, deploymentId + "/").Select(name => name.Split('/')[1]).Distinct().ToList();
        }

        public IEnumerable<string> GetRoleInstanceIdsForRole(string roleName)
        {
            return account.ListBlobs(ControlContainer, deploymentId + "/" + roleName + "/").Select(name => name.Split('/')[2]).ToList();
        }

        public RoleInstanceDiagnosticManager GetRoleInstanceDiagnosticManager(string roleName, string roleInstanceId)
        {
            return new RoleInstanceDiagnosticManager(account, ControlContainer + "/" + deploymentId + "/" + roleName + "/" + roleInstanceId);
        }
    }

    public class RoleInstanceDiagnosticManager
    {
        private readonly CloudStorageAccount account;
        private readonly string blobPath;

        internal RoleInstanceDiagnosticManager(CloudStorageAccount account, string blobPath)
        {
            this.account = account;
            this.blobPath = blobPath;
        }

        /// <summary>
        /// Reads the instance's configuration blob into a new configuration object.
        /// </summary>
        public DiagnosticMonitorConfiguration GetCurrentConfiguration()
        {
            DiagnosticMonitorConfiguration config = new DiagnosticMonitorConfiguration();
            StringReader reader = new StringReader(account.SendBlobRequest("GET", blobPath, null));
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                // A line with no space, or one that starts with a space, is skipped rather than
                // rejected.
                int space = line.IndexOf(' ');
                if (space > 0)
                {
                    config.PerformanceCounters.DataSources.Add(new PerformanceCounterConfiguration
                    {
                        SampleRate = TimeSpan.FromSeconds(double.Parse(line.Substring(0, space), CultureInfo.InvariantCulture)),
                        CounterSpecifier = line.Substring(space + 1)
                    });
                }
            }
            return config;
        }

        public void SetCurrentConfiguration(DiagnosticMonitorConfiguration config)
        {
            StringBuilder blob = new StringBuilder();
            foreach (PerformanceCounterConfiguration counter in config.PerformanceCounters.DataSources)
            {
                blob.Append(counter.SampleRate.TotalSeconds.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(counter.CounterSpecifier).Append('\n');
            }
            account.SendBlobRequest("PUT", blobPath, blob.ToString());
        }
    }
}
