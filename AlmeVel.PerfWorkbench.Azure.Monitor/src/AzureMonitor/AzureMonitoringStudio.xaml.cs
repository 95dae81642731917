/*
 * Main monitoring window. Connect runs the connection dialog and loads the deployment; after that
 * the roles tree is bound and a shared GraphEntity is created. Start polls the result source on a
 * DispatcherTimer. Configure and the add-counter handlers bring the main plotter's lines in line
 * with the counters picked in GraphCounterConfig, while the Add handlers stack separate
 * GraphControl panels. The IsConnected field gates Start, Configure and role-instance graphs.
 * Dialog results come back through static flags (AzureConnectDialog.IsOK, GraphCounterConfig.IsOK
 * and SelectedGraphCounters), which this window reads after ShowDialog and then resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using AlmeVel.PerfWorkbench.Azure.Monitor.CommandLib;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonLib;
using System.Windows.Threading;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.ComponentModel;
using AlmeVel.PerfWorkbench.Azure.Monitor.graphview;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor
{
    /// <summary>
    /// Interaction logic for AzureMonitoringStudio.xaml
    /// </summary>
    public partial class AzureMonStudio : Window
    {
        /// <summary>
        /// Static, so the timer belongs to the class rather than to one window and outlives any
        /// single instance.
        /// </summary>
        private static DispatcherTimer timer;
        /// <summary>
        /// Set only after a successful deployment load in Connect_MouseDown and never cleared in
        /// this class.
        /// </summary>
        bool IsConnected = false;
        /// <summary>
        /// Shared graph for the main plotter; it stays null until the first successful Connect.
        /// </summary>
        GraphEntity graph = null;

        /// <summary>
        /// Forwards to the static flag in AzureMonInstanceContext, so the export choice is held
        /// outside this window.
        /// </summary>
        public bool IsExportChecked
        {
            get { return AzureMonInstanceContext.IsExportChecked; }
            set { AzureMonInstanceContext.IsExportChecked = value; }
        }
        /// <summary>
        /// Constructor 
        /// </summary>
        public AzureMonStudio()
        {
            InitializeComponent();
            Focus();
        }

        /// <summary>
        /// Wraps the counter in a PerformanceData collection and plots it on the main plotter. X is
        /// the sample time converted through dateAxis, Y is the value, and the line width is 2. The
        /// legend reads, for example, "web01 - Processor - % Processor Time " with a trailing
        /// space. The returned GraphSeries keeps the LineGraph so that ConfigureGraphControl can
        /// later remove it from plotter.
        /// </summary>
        private GraphSeries CreatePerformanceGraph(PerfCounter paramCounter)
        {
            PerformanceData performanceData = new PerformanceData(paramCounter);

            FilteringDataSource<PerformanceInfo> filteringDataSource = new FilteringDataSource<PerformanceInfo>(performanceData, new MaxSizeFilter());
            EnumerableDataSource<PerformanceInfo> enumerableDataSource = new Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<PerformanceInfo>(performanceData);

            enumerableDataSource.SetXMapping(pi => dateAxis.ConvertToDouble(pi.Time));
            enumerableDataSource.SetYMapping(pi => pi.Value);
            LineGraph lineGraph = plotter.AddLineGraph(enumerableDataSource, 2, string.Format("{0} - {1} - {2} ", paramCounter.MachineName, paramCounter.Category, paramCounter.CounterName));

            return new GraphSeries(performanceData, lineGraph);
        }

        public void chart_DataChanged(object sender, EventArgs args)
        {

        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Queues PerfResultDataSource.Instance.GetNext on this window's dispatcher with
        /// BeginInvoke, so the call runs later on the UI thread instead of inside the tick. args
        /// may be null, as Start passes.
        /// </summary>
        private void Refresh(object sender, EventArgs args)
        {
            PerfResultDataSource.AsyncMethodCaller amc = new PerfResultDataSource.AsyncMethodCaller(PerfResultDataSource.Instance.GetNext);
            Dispatcher.BeginInvoke(amc, null);    
        }

        private void test_Selected(object sender, RoutedEventArgs e)
        {

        }

        private void RolesView_Expanded(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the node actually expanded, not the tree that handles the bubbled
            // event, so expanding or collapsing a node also selects it.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            item.IsSelected = true;
        }

        private void RolesView_Collapsed(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            item.IsSelected = true;
        }

        #region EventHandler
        private void CMSMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// The dialog reports its result through the static AzureConnectDialog.IsOK. If loading the
        /// deployment fails, the user is told and IsConnected keeps its old value. graph is created
        /// after the first successful load, and its constructor subscribes it to incoming results;
        /// a later Connect keeps it, so its lines stay on the plotter and can still be removed.
        /// </summary>
        private void Connect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, so the static flag is final when it is
            // read below.
            AzureConnectDialog cd = new AzureConnectDialog();
            cd.ShowDialog();

            if (AzureConnectDialog.IsOK)
            {
                try
                {
                    AzureCommandMgr.LoadAzureDeploymentConfig();
                }
                catch (System.Exception)
                {
                    MessageBox.Show("Provide valid deployment id and storage credentials");
                    return;
                }

                // Binds the roles tree to the deployment just loaded into the shared context.
                RolesViewControl.DataContext = AzureMonInstanceContext.AzureApp.AppDeployment;
                IsConnected = true;
            }
            else
            {
                return;
            }

            if (null == graph)
            {
                graph = new GraphEntity();
            }
        }

        /// <summary>
        /// Polls every 60 seconds. Refresh is also called once immediately so the first data does
        /// not wait a full interval. A timer from an earlier Start is stopped, so one timer polls.
        /// </summary>
        private void Start_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsConnected)
            {
                MessageBox.Show("Connect to any azure application deployment in order to start monitoring");
            }
            else
            {
                if (null != timer)
                {
                    timer.Stop();
                }
                // DispatcherTimer raises Tick on the dispatcher that created it, here the UI
                // thread, so Refresh runs there.
                timer = new DispatcherTimer();
                timer.Tick += new EventHandler(Refresh);
                timer.Interval = TimeSpan.FromSeconds(60);
                timer.IsEnabled = true;
                timer.Start();
                Refresh(this, null);
            }
        }

        private void Configure_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsConnected)
            {
                MessageBox.Show("Connect to any azure application deployment in order to configure monitoring");
            }
            else
            {
                // AzMonConfig reports its result through an instance IsOK, unlike the static flags
                // of the other dialogs.
                AzMonConfig amc = new AzMonConfig();
                amc.ShowDialog();

                if (amc.IsOK)
                {
                    // Only the first deployment entry applies the modified configuration.
                    AzureMonInstanceContext.AzureApp.AppDeployment[0].ApplyModifiedConfig();
                }
            }
        }

        /// <summary>
        /// Adds an empty graph panel without checking IsConnected; counters are added later through
        /// the panel's own handlers.
        /// </summary>
        private void Add_Grpaph_Click(object sender, MouseButtonEventArgs e)
        {
            CustomViewStackPanel.Children.Add(new GraphControl());
        }
        

        private void Add_RoleInstance_Graph_Click(object sender, MouseButtonEventArgs e)
        {
            if (!IsConnected)
            {
                MessageBox.Show("Connect to any azure application deployment in order to configure monitoring");
            }
            else
            {
                GraphControl graphControl = new GraphControl();
                // The new control is added only when the user confirms counters in its dialog; on
                // cancel it is dropped.
                if (graphControl.ConfigureGraphControl())
                {
                    CustomViewStackPanel.Children.Add(graphControl);
                }
            }
        }

        private void Add_Role_Graph_Click(object sender, MouseButtonEventArgs e)
        {
            GraphControl graphControl = new GraphControl();
            CustomViewStackPanel.Children.Add(graphControl);
        }

        private void RolesViewControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void AddCounterToGraph(object sender, MouseButtonEventArgs e)
        {
            // The mouse and menu entry points both run the same update, with no command arguments.
            ConfigureGraphControl(null, null);
        }

        #region Customview Menu

        private void AddCounterToGraph1(object sender, RoutedEventArgs e)
        {
            ConfigureGraphControl(null, null);
        }        
        #endregion

        /// <summary>
        /// Makes the shared graph match the dialog's selection in three passes. Example: the graph
        /// holds A and B and the user picks B and C. Pass one lists A as removed, pass two creates
        /// and plots C, and pass three removes A's line from the plotter and then its entry. That
        /// leaves B and C, with B's line untouched.
        /// </summary>
        private void ConfigureGraphControl(object target, ExecutedRoutedEventArgs e)
        {

            GraphCounterConfig graphCounterConfig = new GraphCounterConfig(graph);
            graphCounterConfig.ShowDialog();

            if (GraphCounterConfig.IsOK)
            { 
               if (null == graph)
                {
                    return;
                }

                List<PerfCounter> removedItems = new List<PerfCounter>();
                // Removals are only collected here, because changing GraphContext while
                // enumerating its Keys would throw InvalidOperationException.
                foreach(PerfCounter key in graph.GraphContext.Keys)
                {
                    if (!GraphCounterConfig.SelectedGraphCounters.Contains(key))
                    {
                        removedItems.Add(key);
                    }
                }

                foreach(PerfCounter each in GraphCounterConfig.SelectedGraphCounters)
                {
                    // Counters already present keep their series and history; only new ones get a
                    // fresh line.
                    if (graph.GraphContext.Keys.Contains(each) == false)
                    {
                        GraphSeries newSeries = CreatePerformanceGraph(each);
                        graph.GraphContext.Add(each, newSeries);
                    }
                }

                foreach(PerfCounter removedItem in removedItems)
                {
                    // The line is taken from the entry and removed from the plotter before the
                    // entry itself is dropped.
                    plotter.Children.Remove(graph.GraphContext[removedItem].Chart);
                     graph.GraphContext.Remove(removedItem);
                }

                // The static selection and flag are reset in both branches, so the next dialog
                // starts empty and unconfirmed.
                GraphCounterConfig.SelectedGraphCounters.Clear();
                GraphCounterConfig.IsOK = false;
            }
            else
            {
                GraphCounterConfig.SelectedGraphCounters.Clear();
                GraphCounterConfig.IsOK = false;
            }
       }

        private void ConfigureGraphControlCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            // Keeps the configure command always enabled, and marks the query handled so it stops
            // routing.
            e.CanExecute = true;
            e.Handled = true;
        }

        #endregion

        #region Export Handlers

        private void chkExport_Checked(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
            saveFileDialog.DefaultExt = "*.csv";

            // ShowDialog returns bool?, and GetValueOrDefault turns a null result into false,
            // treating it like Cancel.
            if (saveFileDialog.ShowDialog().GetValueOrDefault())
            {
                // The path is stored before the flag is raised, so the flag is only set once a
                // file location exists.
                AzureMonInstanceContext.ExportFileLocation = saveFileDialog.FileName;
                IsExportChecked = true;
            }
            else
            {
                IsExportChecked = false;
                // Unchecks the box when the user cancels, so it matches the stored flag.
                chkExport.IsChecked = false;
                
            }
        }

        private void chkExport_UnChecked(object sender, RoutedEventArgs e)
        {
            // Clears the shared flag; ExportFileLocation keeps its last path.
            IsExportChecked = false;
            chkExport.IsChecked = false;
        }

        #endregion        
        private void About_MouseDown(object sender, RoutedEventArgs e)
        {
            About aboutDlg = new About();
            aboutDlg.ShowDialog();
        }

    }

    public static class CMSCommands
    { 
        /// <summary>
        /// Each read builds a new RoutedUICommand whose text and name are both "Configure", with
        /// CMSCommands as the owner type.
        /// </summary>
        public static RoutedUICommand Configure
        {
            get { return CreateCommand("Configure"); }
        }
    
        public static RoutedUICommand CreateCommand(string name)
        {
            return new RoutedUICommand(name, name, typeof(CMSCommands));
        }
    }
}
