/*
 * Process-wide static state shared by the monitor: the current application and the registry of
 * counter sets whose keys AzureRoleInstance.CounterSetIndex refers to.
 */
using System;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.Core
{
    public class AzureMonInstanceContext
    {
        private static AzureApp azureApp = new AzureApp();
        public static Boolean IsExportChecked = false;
        public static String ExportFileLocation;
        
        private static CounterSets configCountersets = new CounterSets();
        
        public static AzureApp AzureApp
        {
            get { return azureApp; }
            set { azureApp = value; }
        }

        public static CounterSets ConfigCountersets
        {
            get { return configCountersets; }
            set { configCountersets = value; }
        }
    }
}
