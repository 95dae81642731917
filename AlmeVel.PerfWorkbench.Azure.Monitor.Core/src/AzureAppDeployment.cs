/*
 * Groups the roles of one deployment and fans work out over them. Instance lookup by id searches
 * each role in turn, and ApplyModifiedConfig pushes each instance's selected counter sets to its
 * diagnostics manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.Core
{
    public class AzureAppDeployment
    {
        /// <summary>
        /// Shared by every deployment and used as each counter's sample rate, so 5 gives a
        /// five-second sample.
        /// </summary>
        public static Int32 MonitoringInterval = 5; //In seconds

        private List<AzureRole> roles = new List<AzureRole>();
        public Int32 CounterSetIndex;

        public List<AzureRole> Roles
        {
            get { return roles; }
            set { roles = value; }
        }
        public AzureAppDeployment()
        { }
        /// <summary>
        /// Copies each role through the AzureRole copy constructor, so the copy gets its own role
        /// list.
        /// </summary>
        public AzureAppDeployment(AzureAppDeployment paramApp)
        {
            foreach (AzureRole role in paramApp.Roles)
            {
                Roles.Add(new AzureRole(role));
            }
        }
        public AzureRoleInstance GetRoleInstanceByInstanceId(String paramInstId)
        {
            foreach (AzureRole role in this.Roles)
            {
                var matchingInstances = from r in role.Instances where r.RoleInstanceId.Equals(paramInstId) select r;
                Int32 count = (from r in role.Instances where r.RoleInstanceId.Equals(paramInstId) select r).Count();
                // A role counts as a hit only when exactly one of its instances has the id. A role
                // holding the id twice is skipped and the search moves on, ending in null if no
                // role qualifies.
                if (count == 1)
                {
                    return matchingInstances.FirstOrDefault();
                }
            }
            return null;
        }

        public void ApplyModifiedConfig()
        {
            foreach (AzureRole role in this.Roles)
            {
                foreach (AzureRoleInstance roleInstance in role.Instances)
                {
                    roleInstance.ApplyModifiedConfig();
                }
            }
        }
    }
}
