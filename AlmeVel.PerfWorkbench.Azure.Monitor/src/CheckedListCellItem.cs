/*
 * Represents one grid cell that pairs a role instance with a counter set and records whether that
 * pairing is checked. IsChecked starts false with either constructor; the parameterless one also
 * leaves the instance and the counter set null.
 */
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    public class CheckedListCellItem
    {
        public CheckedListCellItem() { }

        public CheckedListCellItem(AzureRoleInstance paramInstance, CounterSet paramCntrSet)
        {
            CntrSet = paramCntrSet;
            Instance = paramInstance;
        }

        private AzureRoleInstance instance;

        public AzureRoleInstance Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        private CounterSet cntrSet;

        public CounterSet CntrSet
        {
            get { return cntrSet; }
            set { cntrSet = value; }
        }

        private bool ischecked;

        public bool IsChecked
        {
            get { return ischecked; }
            set { ischecked = value; }
        }

    }
}
