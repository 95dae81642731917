/*
 * A WPF user control showing the application's deployment as a tree; whenever any node is expanded
 * or collapsed, that node becomes the selected item. SetContext binds the tree to the deployment
 * held in the shared AzureMonInstanceContext, so it must be called once that context has been
 * filled.
 */
using System.Windows;
using System.Windows.Controls;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Interaction logic for AzureAppTreeViewControl.xaml
    /// </summary>
    public partial class AzureAppTreeViewControl : System.Windows.Controls.UserControl
    {
        public AzureAppTreeViewControl()
        {
            InitializeComponent();
        }

        void RolesView_Expanded(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the item actually toggled, which can be a nested item rather than
            // the tree itself, so the node the user clicked is the one that gets selected.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            item.IsSelected = true;
        }

        void RolesView_Collapsed(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            item.IsSelected = true;
        }

        public void SetContext()
        {
            // The current AppDeployment reference is read at call time, so if the context later
            // gets a different deployment object, SetContext has to be called again.
            RolesView.DataContext = AzureMonInstanceContext.AzureApp.AppDeployment;
        }
    }
}
