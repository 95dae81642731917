/*
 * Wraps one role instance and its diagnostics manager, and tracks which counter sets are selected
 * for it by key in AzureMonInstanceContext.ConfigCountersets. GetCounters reads the counters
 * currently configured on the instance. ApplyModifiedConfig turns the selected sets into
 * performance counter data sources and writes them back through the manager.
 * CounterSet.SelectionChanged maintains CounterSetIndex, so selections are in place before
 * ApplyModifiedConfig runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.Diagnostics.Management;
using System.Windows;
using Microsoft.WindowsAzure.Diagnostics;
using Microsoft.WindowsAzure;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.Core
{
    public class AzureRoleInstance
    {
        private string roleInstanceId;
        private List<Boolean> ischecked = new List<Boolean>();
        /// <summary>
        /// Holds keys into AzureMonInstanceContext.ConfigCountersets.CtrSets, not positions in a
        /// list.
        /// </summary>
        private List<Int32> counterSetIndex = new List<Int32>();
        private RoleInstanceDiagnosticManager roleInstanceDiagMgr;
        private string roleName;
        private string appName;

        #region "Properties"
        public string RoleInstanceId
        {
            get { return roleInstanceId; }
            set { roleInstanceId = value; }
        }
        public string RoleName
        {
            get { return roleName; }
            set { roleName = value; }
        }
        public string AppName
        {
            get { return appName; }
            set { appName = value; }
        }
        public List<Boolean> IsChecked
        {
            get { return ischecked; }
            set { ischecked = value; }
        }
        public List<Int32> CounterSetIndex
        {
            get { return counterSetIndex; }
            set { counterSetIndex = value; }
        }
        public RoleInstanceDiagnosticManager RoleInstanceDiagMgr
        {
            get { return roleInstanceDiagMgr; }
            set { roleInstanceDiagMgr = value; }
        }
        #endregion

        

        public AzureRoleInstance(string paramRoleInstanceId, RoleInstanceDiagnosticManager paramDiagMgr)
        {
            this.RoleInstanceId = paramRoleInstanceId;
            this.RoleInstanceDiagMgr = paramDiagMgr;
            // The configuration read here is discarded. The call needs paramDiagMgr to be
            // non-null, since a null manager throws at this point.
            this.RoleInstanceDiagMgr.GetCurrentConfiguration();
        }

        /// <summary>
        /// CounterSetIndex gets a fresh list holding the same keys, but the diagnostics manager and
        /// the IsChecked list are shared with the source object by reference.
        /// </summary>
        public AzureRoleInstance(AzureRoleInstance paramInst)
        {
            this.RoleInstanceDiagMgr = paramInst.RoleInstanceDiagMgr;
            this.RoleInstanceId = paramInst.RoleInstanceId;
            this.AppName = paramInst.AppName;

            foreach (Int32 index in paramInst.counterSetIndex)
            {
                this.CounterSetIndex.Add(index);
            }
            this.IsChecked = paramInst.IsChecked;
            this.RoleName = paramInst.RoleName;
        }

        public IList<PerfCounter> GetCounters()
        {
            // Reads the live configuration on every call and maps each data source's specifier
            // string to a PerfCounter with no machine name.
            return CounterSets.GetCounters(this.RoleInstanceDiagMgr.GetCurrentConfiguration().PerformanceCounters.DataSources);
        }

        public override string ToString()
        {
            return this.RoleInstanceId;
        }
        public void SelectionChanged(Object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// This method applies all selected configurations for Counter sets associated with current Role instance
        /// It will create a new PerformanceCounterConfiguration data source list and set it as the role instance's current diagnostics configuration.
        /// </summary>
        public void ApplyModifiedConfig()
        {
            IList<PerformanceCounterConfiguration> dataSource = new List<PerformanceCounterConfiguration>();
            // Each index must be a key in the shared counter-set registry. A missing key makes the
            // dictionary lookup throw before anything is written to the manager.
            foreach (Int32 index in this.CounterSetIndex)
            {
                foreach (PerfCounter counter in AzureMonInstanceContext.ConfigCountersets.CtrSets[index].Counters)
                {
                    PerformanceCounterConfiguration specifier = new PerformanceCounterConfiguration();
                    specifier.CounterSpecifier = counter.ToString();
                    // Every counter gets the same sample rate; for example, a MonitoringInterval
                    // of 5 yields a TimeSpan of 5 seconds.
                    specifier.SampleRate = TimeSpan.FromSeconds(AzureAppDeployment.MonitoringInterval);
                    if (!dataSource.Contains(specifier))
                    {
                        dataSource.Add(specifier);
                    }
                }
            }

            DiagnosticMonitorConfiguration currentConfig = this.RoleInstanceDiagMgr.GetCurrentConfiguration();
            // The data sources are replaced wholesale. Counters outside the selected sets are
            // dropped, and an empty CounterSetIndex leaves the instance with no performance
            // counters.
            currentConfig.PerformanceCounters.DataSources.Clear();
            foreach (PerformanceCounterConfiguration addConfig in dataSource)
            {
                currentConfig.PerformanceCounters.DataSources.Add(addConfig);
            }
            this.RoleInstanceDiagMgr.SetCurrentConfiguration(currentConfig);
        }
    }
}
