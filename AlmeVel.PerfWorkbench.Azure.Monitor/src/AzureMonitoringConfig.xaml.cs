/*
 * A configuration window that shows a grid with one row per GridData entry and one check-box
 * column per configured counter set. Rows come from a static list shared by every instance, and
 * columns are added when the grid's Loaded event fires.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using AlmeVel.PerfWorkbench.Azure.Monitor.Core;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Interaction logic for AzureMonitoringConfig.xaml
    /// </summary>
    public partial class AzureMonitoringConfig : Window
    {

        /// <summary>
        /// Being static, the list keeps growing across windows: each constructor adds five rows, so
        /// a second window shows ten rows.
        /// </summary>
        public static List<GridData> data = new List<GridData>();

        public AzureMonitoringConfig()
        {
            InitializeComponent();
            //Add dummy data
            for (int i = 0; i < 5; i++)
            {
                GridData grid = new GridData();
                grid.Name = "Name - " + i;
                GridDataList.Add(grid);
            }
        }

        public static List<GridData> GridDataList
        {
            get { return data; }
            set { data = value; }
        }


        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Every column shares the template built here; each cell gets its own check box from
            // the factory, initially checked and not bound to any row data.
            FrameworkElementFactory cb = new FrameworkElementFactory(typeof(CheckBox));
            cb.SetValue(CheckBox.IsCheckedProperty, true);

            FrameworkElementFactory sp = new FrameworkElementFactory(typeof(StackPanel));
            sp.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            // The StackPanel holding the CheckBox is the template's visual tree, so each cell
            // shows a check box.
            sp.AppendChild(cb);

            DataTemplate cellTemplate = new DataTemplate();
            cellTemplate.VisualTree = sp;

            // Columns are added in the key order of CtrSets, each headed by its counter set's
            // Name.
            foreach (int CtrSetKey in AzureMonInstanceContext.ConfigCountersets.CtrSets.Keys)
            {
                GridViewColumn gvc = new GridViewColumn();
                gvc.Header = AzureMonInstanceContext.ConfigCountersets.CtrSets[CtrSetKey].Name;
                gvc.CellTemplate = cellTemplate;
                ConfigGridView.Columns.Add(gvc);
            }

            // Rows reach the grid through DynColumns' DataContext, which points at the shared
            // static list rather than a per-window copy.
            DynColumns.DataContext = GridDataList;

        }

    }
}
