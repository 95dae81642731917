using System.Windows;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
