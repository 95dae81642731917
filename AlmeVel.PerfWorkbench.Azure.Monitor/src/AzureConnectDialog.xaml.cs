/*
 * Collects the account name, account key and deployment id. Connect requires all three to be
 * non-empty, writes them trimmed into the shared
 * AzureMonInstanceContext.AzureApp.AppConnectionConfig, sets the static IsOK and closes. Cancel
 * clears IsOK and closes. Callers read IsOK after ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonLib;
using WinInput = System.Windows.Input;
using AlmeVel.PerfWorkbench.Azure.Monitor.CommandLib;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Interaction logic for AzureConnectDialog.xaml
    /// </summary>
    public partial class AzureConnectDialog : Window
    {

        /// <summary>
        /// Static, so one flag serves every dialog instance and stays readable after the window is
        /// gone.
        /// </summary>
        public static bool IsOK = false;

        public AzureConnectDialog()
        {
            InitializeComponent();
            // A dialog closed without a valid Connect, by any means, reports false.
            IsOK = false;
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // If any field is empty, a message is shown and the dialog stays open.
            if (string.IsNullOrEmpty(txtAccountName.Text) || string.IsNullOrEmpty(txtAccountKey.Text) || string.IsNullOrEmpty(txtDeploymentID.Text))
            {
                MessageBox.Show("Specify All Required Fields");
            }
            else
            {
                AzureMonInstanceContext.AzureApp.AppConnectionConfig.AccountName = txtAccountName.Text.Trim();
                AzureMonInstanceContext.AzureApp.AppConnectionConfig.AccountKey = txtAccountKey.Text.Trim();
                AzureMonInstanceContext.AzureApp.AppConnectionConfig.AppDeploymentId = txtDeploymentID.Text.Trim();
                
                // Set only after all three values are stored, so a true result means the
                // connection config has been filled in.
                IsOK = true;
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsOK = false;
            this.Close();
        }
    }
}
