/*
 * Models one monitored application as a connection configuration plus a list of deployments. Both
 * constructors leave the configuration non-null and seed the list with one empty
 * AzureAppDeployment, so AppDeployment[0] exists straight after construction.
 */
using System.Collections.Generic;
using Microsoft.WindowsAzure.Diagnostics.Management;
using Microsoft.WindowsAzure.Diagnostics;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.Core
{
    public class AzureApp
    {
        private List<AzureAppDeployment> appDeployment = new List<AzureAppDeployment>();
        private AzureAppConnectionConfig appConnectionConfig;

        public List<AzureAppDeployment> AppDeployment
        {
            get { return appDeployment; }
            set { appDeployment = value; }
        }

        public AzureAppConnectionConfig AppConnectionConfig
        {
            get { return appConnectionConfig; }
            set { appConnectionConfig = value; }
        }

        public AzureApp(AzureAppConnectionConfig paramConnConfig)
        {
            // A null argument falls back to a fresh default configuration, so AppConnectionConfig
            // is never left null by this constructor.
            this.AppConnectionConfig = paramConnConfig ?? new AzureAppConnectionConfig();
            this.AppDeployment.Add(new AzureAppDeployment());
        }
        public AzureApp()
        {
            this.AppConnectionConfig = new AzureAppConnectionConfig();
            this.AppDeployment.Add(new AzureAppDeployment());
        }
        public void ReloadDeploymentConfig()
        {
        }
    }
}
