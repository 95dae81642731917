/*
 * Holds storage account settings for the monitored application, and derives TableBaseAddress from
 * the account name whenever one is set.
 */
namespace AlmeVel.PerfWorkbench.Azure.Monitor.Core
{
    public class AzureAppConnectionConfig
    {
        #region Properties
        private string accountName;
        private string accountKey;
        private string tableBaseAddress;
        private string appDeploymentId;

        public string AccountName
        {
            get { return accountName; }
            set { accountName = value; }
        }
        public string AccountKey
        {
            get { return accountKey; }
            set { accountKey = value; }
        }
        public string TableBaseAddress
        {
            get
            {
                // While AccountName is non-empty, every read rebuilds the table endpoint from it
                // and overwrites the stored field. A value given through the setter therefore only
                // survives while AccountName is null or empty.
                if (!string.IsNullOrEmpty(AccountName))
                {
                    tableBaseAddress = "http://" + AccountName + ".table.core.windows.net/";
                }
                return tableBaseAddress;
            }
            set { tableBaseAddress = value; }
        }
        public string AppDeploymentId
        {
            get { return appDeploymentId; }
            set { appDeploymentId = value; }
        }
        #endregion
    }
}
