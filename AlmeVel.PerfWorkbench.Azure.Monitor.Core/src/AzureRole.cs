/*
 * Represents a named role and its instances. The copy constructor clones each instance through
 * AzureRoleInstance's own copy constructor, giving the copy its own instance list.
 */
using System;
using System.Collections.Generic;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.Core
{
    public class AzureRole
    {
        #region "Properties"
        private string roleName;
        private List<AzureRoleInstance> instances = new List<AzureRoleInstance>();
        public Int32 CounterSetIndex;

        public string RoleName
        {
            get { return roleName; }
            set { roleName = value; }
        }

        public List<AzureRoleInstance> Instances
        {
            get { return instances; }
            set { instances = value; }
        }
        #endregion

        #region "Constructors"
        public AzureRole(string paramRoleName)
        {
            RoleName = paramRoleName;
        }
        /// <summary>
        /// Only RoleName and the instances are copied; the CounterSetIndex field keeps its default
        /// of zero.
        /// </summary>
        public AzureRole(AzureRole paramRole)
        {
            this.RoleName = paramRole.RoleName;
            foreach (AzureRoleInstance inst in paramRole.Instances)
            {
                this.Instances.Add(new AzureRoleInstance(inst));
            }
        }
        #endregion

        /// <summary>
        /// Returns RoleName, which is null if the role was built with a null name.
        /// </summary>
        public override string ToString()
        {
            return this.RoleName;
        }
    }
}
