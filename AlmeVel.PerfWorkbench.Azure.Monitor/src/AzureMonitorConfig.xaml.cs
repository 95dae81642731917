/*
 * A configuration window whose RoleInstances property builds a new flat list of every instance of
 * every role in the shared application's first deployment each time it is read.
 */
using System.Collections.Generic;
using System.Windows;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Interaction logic for AzureMonitorConfig.xaml
    /// </summary>
    public partial class AzureMonitorConfig : Window
    {
        public AzureMonitorConfig()
        {
            InitializeComponent();
        }

        public List<AzureRoleInstance> RoleInstances
        {
            get
            {
                List<AzureRoleInstance> roleInstanceList = new List<AzureRoleInstance>();

                // Only deployment index 0 is read; roles in any other deployment do not appear in
                // the list.
                foreach (AzureRole role in AzureMonInstanceContext.AzureApp.AppDeployment[0].Roles)
                {
                    foreach (AzureRoleInstance roleInstance in role.Instances)
                    {
                        roleInstanceList.Add(roleInstance);
                    }
                }
                return roleInstanceList;
            }
            // Assigned values are discarded, so reads always rebuild the list from the shared
            // context, whatever a binding writes.
            set { }
        }

    }
}
