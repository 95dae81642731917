using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.Diagnostics.Management;
using Microsoft.WindowsAzure.Diagnostics;
using Microsoft.WindowsAzure.StorageClient;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.CommandLib
{
    public class AzureCommandMgr
    {
        /// <summary>
        /// Builds the local role and instance list for the first deployment entry, recording each
        /// instance's counterset index and its checked flags. AppDeployment must already hold at
        /// least one entry.
        /// </summary>
        public static void LoadAzureDeploymentConfig()
        {
            DeploymentDiagnosticManager ddm = null;
            try
            {
                ddm = GetAzDeploymentMgr();
            }
            catch (Exception )
            {
                throw;
            }
            IEnumerable<string> Roles = ddm.GetRoleNames();
            // A deployment that reports no roles is treated as an error and nothing is added to
            // the local list.
            if (Roles.Count() > 0)
            {
                // The roles of an earlier load are replaced, so connecting again lists each role
                // once.
                AzureMonInstanceContext.AzureApp.AppDeployment[0].Roles.Clear();
                foreach (string role in Roles)
                {
                    AzureRole r = new AzureRole(role);
                    IEnumerable<string> Instances = ddm.GetRoleInstanceIdsForRole(role);
                    foreach (string instance in Instances)
                    {
                        var rdm = ddm.GetRoleInstanceDiagnosticManager(role, instance);
                        // GetCurrentConfiguration reads the instance's diagnostics configuration
                        // from storage, so this costs one storage read per instance.
                        var counters = rdm.GetCurrentConfiguration().PerformanceCounters.DataSources;
                        AzureRoleInstance ri = new AzureRoleInstance(instance, rdm);
                        ri.AppName = "Application";
                        ri.RoleName = role;
                        r.Instances.Add(ri);
                        // The instance's current diagnostics counters are mapped to a configured
                        // counterset index; an instance records only one index per distinct
                        // counterset.
                        var counterset = AzureMonInstanceContext.ConfigCountersets.GetCountersetIndex(counters); //Find index of counterset matching for this instance with used countersets.
                        if (!ri.CounterSetIndex.Contains(counterset))
                        {
                            ri.CounterSetIndex.Add(counterset);
                        }
                    }
                    AzureMonInstanceContext.AzureApp.AppDeployment[0].Roles.Add(r);
                }

                // This pass runs over every role in the first deployment, giving each instance
                // one full set of IsChecked flags.
                foreach (var role in AzureMonInstanceContext.AzureApp.AppDeployment[0].Roles)
                {
                    foreach(var inst in role.Instances)
                    {
                        // IsChecked gets one flag per key of CtrSets, in that dictionary's
                        // enumeration order, so an instance's flags line up positionally with the
                        // configured countersets.
                        foreach(int i in AzureMonInstanceContext.ConfigCountersets.CtrSets.Keys)
                        {
                            if (inst.CounterSetIndex.Contains(i))
                            {
                                inst.IsChecked.Add(true);
                            }
                            else
                            {
                                inst.IsChecked.Add(false);
                            }
                        }    
                    }
                }
            
            }
            else
            {
                throw new Exception("Error");
            }
        }

        /// <summary>
        /// This method compares the Azure with local configuration
        /// and adds roles missing from the local AzureMonContext.
        /// It should be invoked on periodic manner
        /// roles list checks.
        /// </summary>
        public static void ReloadAzureDeploymentConfig()
        {

            DeploymentDiagnosticManager ddm = GetAzDeploymentMgr();
            
            IEnumerable<string> rolesAll = ddm.GetRoleNames(); 

            IEnumerable<AzureRole> matchingRoles;
            
            foreach(string role in rolesAll){
               // A role is matched to the local list by RoleName only; a role whose name is
               // already present is left unchanged, even if its instances have changed.
               matchingRoles = from rl in AzureMonInstanceContext.AzureApp.AppDeployment[0].Roles where (rl.RoleName == role) select rl;
            if (matchingRoles.Count() > 0)
            
                {

                } 
                // New role added case
                else if (matchingRoles.Count()==0)
                {
                    // Instances of a newly found role get AppName, RoleName and counterset index
                    // as LoadAzureDeploymentConfig gives them; their IsChecked flags follow below.
                    AzureRole newRole = new AzureRole(role);
                    IEnumerable<string> Instances = ddm.GetRoleInstanceIdsForRole(role);
                    foreach (string instance in Instances)
                    {
                        var rdm = ddm.GetRoleInstanceDiagnosticManager(role, instance);
                        AzureRoleInstance ri = new AzureRoleInstance(instance, rdm);
                        ri.AppName = "Application";
                        ri.RoleName = role;
                        ri.CounterSetIndex.Add(AzureMonInstanceContext.ConfigCountersets.GetCountersetIndex(rdm.GetCurrentConfiguration().PerformanceCounters.DataSources));
                        newRole.Instances.Add(ri);
                    }
                    AzureMonInstanceContext.AzureApp.AppDeployment[0].Roles.Add(newRole);
                }
                
            }

            // Every instance gets the flags it lacks, one per counterset in key order, so new
            // instances and countersets added for them line up with the grid's columns.
            foreach (var rl in AzureMonInstanceContext.AzureApp.AppDeployment[0].Roles)
            {
                foreach (var inst in rl.Instances)
                {
                    foreach (int i in AzureMonInstanceContext.ConfigCountersets.CtrSets.Keys.Skip(inst.IsChecked.Count))
                    {
                        inst.IsChecked.Add(inst.CounterSetIndex.Contains(i));
                    }
                }
            }
        }

        /// <summary>
        /// Creating management object for Azure DeploymentDiagnosticmanager to retrive 
        /// deployment configuration of roles and instances for role.
        /// </summary>
        public static DeploymentDiagnosticManager GetAzDeploymentMgr()
        {
            // Parse throws if the account name or key makes the connection string malformed.
            var storageAccount = CloudStorageAccount.Parse(GetAzAppDeploymentString());
            DeploymentDiagnosticManager DDM = null;
            try
            {
                storageAccount.CreateDeploymentDiagnosticManager(AzureMonInstanceContext.AzureApp.AppConnectionConfig.AppDeploymentId);
                DDM = new DeploymentDiagnosticManager(storageAccount, AzureMonInstanceContext.AzureApp.AppConnectionConfig.AppDeploymentId);
            }
            catch (Exception )
            {
                throw;
            }
            return DDM;
        }

        /// <summary>
        /// Constructs the Azure storage connection string
        /// from the configured account name and account key.
        /// </summary>
        public static string GetAzAppDeploymentString()
        {
            // The account key is placed into the string as it stands, so a value containing ';'
            // would be read as a separate setting.
            return "DefaultEndpointsProtocol=https;AccountName=" + AzureMonInstanceContext.AzureApp.AppConnectionConfig.AccountName +
                                      ";AccountKey=" + AzureMonInstanceContext.AzureApp.AppConnectionConfig.AccountKey;
        }
    }

    public class ScheduledUploadMgr
    {
        public static void GetScheduledUploadConfiguration()
        {

        }
    }
    public class AzureMonUploadMgrProvider
    {
    }
    public class OnDemandUploadMgr
    {
        public static void GetOnDemandUploadConfiguration()
        { 
        }
        public static void SetOnDemandUploadConfiguration()
        {
        }
    }
}
