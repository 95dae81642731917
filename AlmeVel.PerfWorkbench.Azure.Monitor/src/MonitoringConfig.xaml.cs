/*
 * A configuration window exposing, as a static property, a new flat list of every instance of
 * every role in the shared application's first deployment, rebuilt on each read.
 */
using System.Collections.Generic;
using System.Windows;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Interaction logic for MonitoringConfig.xaml
    /// </summary>
    public partial class MonitoringConfig : Window
    {
        public MonitoringConfig()
        {
            InitializeComponent();
        }

        public static List<AzureRoleInstance> RoleInstances
        {
            get
            {
                List<AzureRoleInstance> roleInstanceList = new List<AzureRoleInstance>();

                foreach (AzureRole role in AzureMonInstanceContext.AzureApp.AppDeployment[0].Roles)
                {
                    foreach (AzureRoleInstance roleInstance in role.Instances)
                    {
                        roleInstanceList.Add(roleInstance);
                    }
                }
                return roleInstanceList;
            }
            // The empty setter accepts writes without storing them, so reads always come from the
            // shared context.
            set { }
        }
    }
}
