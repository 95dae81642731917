/*
 * Lets the user assign Azure role instances to counter sets in a grid. The grid has one row per
 * role instance of the first deployment and one checkbox column per counter set in
 * AzureMonInstanceContext. Each counter-set column header carries an icon that opens a counter
 * editor for that set. Image_MouseDown appends a new empty counter set and gives it its own
 * column. Counter edits and added sets change the shared configuration straight away, and each
 * row's IsChecked flags are bound to the checkboxes. The originals and the added sets are recorded
 * so that Window_Closed can undo them unless Save has set IsOK first. Save copies each row's
 * CounterSetIndex back into the deployment and rebuilds the IsChecked flags from it.
 */
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Interaction logic for AzMonConfig.xaml
    /// </summary>
    public partial class AzMonConfig : Window
    {
        /// <summary>
        /// Set to true only by Save, and read by Window_Closed to decide whether to roll back.
        /// Being public, it can be read by the code that opened the window after the window has
        /// closed.
        /// </summary>
        public bool IsOK = false;

        public IList<PerfCounter> modifiedCounters = new List<PerfCounter>();

        /// <summary>
        /// Counter sets added by Image_MouseDown, in the order they were created. Window_Closed
        /// removes them from the shared dictionary by Index, and uses their count to trim the same
        /// number of trailing IsChecked flags from every instance.
        /// </summary>
        public IList<CounterSet> newCounterSetList = new List<CounterSet>();
        /// <summary>
        /// Each set whose counters were edited here, with the counters it had before.
        /// </summary>
        Dictionary<CounterSet, IList<PerfCounter>> originalCounters = new Dictionary<CounterSet, IList<PerfCounter>>();
        bool isModified = false;

        /// <summary>
        /// The grid is built right after InitializeComponent because it uses configGrid,
        /// ConfigurationList and the RoleHeaderTemplate resource, all of which come from the
        /// markup.
        /// </summary>
        public AzMonConfig()
        {
            InitializeComponent();
            GenerateConfigurationGridView();
        }

        /// <summary>
        /// Depth-first, pre-order search. Each child is tested before its own subtree, and a
        /// child's whole subtree is searched before its next sibling. obj itself is never tested,
        /// and the method returns null if no descendant has the requested type.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Search immediate children
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the columns first: a text column showing RoleInstanceId, then one checkbox column
        /// per counter set. It then fills the rows with every instance of every role of the first
        /// deployment.
        /// </summary>
        private void GenerateConfigurationGridView()
        {

            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            Binding roleInstanceIdBinding = new Binding("RoleInstanceId");
            textBlockFactory.SetBinding(TextBlock.TextProperty, roleInstanceIdBinding);

            DataTemplate cellTemplate = new DataTemplate();
            cellTemplate.VisualTree = textBlockFactory;

            GridViewColumn gridViewColumn = new GridViewColumn();
            gridViewColumn.Header = "Azure Roles";
            gridViewColumn.HeaderTemplate = (DataTemplate)this.FindResource("RoleHeaderTemplate");
            gridViewColumn.CellTemplate = cellTemplate;
            configGrid.Columns.Add(gridViewColumn);

            // This is the column's position among the counter-set columns, not the dictionary key.
            // Each column therefore binds to the flag at that position in the row's IsChecked
            // list, in the order Keys is enumerated. For example, keys enumerated as 0, 1, 2 bind
            // to IsChecked[0], [1] and [2].
            int counter = 0;

            foreach (int counterSetKey in AzureMonInstanceContext.ConfigCountersets.CtrSets.Keys)
            {
                gridViewColumn = new GridViewColumn();
                gridViewColumn.Header = "Counter Set - " + counterSetKey;
                FrameworkElementFactory checkBoxFactory = new FrameworkElementFactory(typeof(CheckBox));
                String bindPath = "IsChecked[" + counter + "]";
                Binding isCheckedBinding = new Binding(bindPath);
                counter++;
                checkBoxFactory.SetBinding(CheckBox.IsCheckedProperty, isCheckedBinding);
                // Ticking and unticking both go to the same SelectionChanged method of this
                // column's set, so that method sees every toggle in the column.
                RoutedEventHandler checkSelHandler = new RoutedEventHandler(AzureMonInstanceContext.ConfigCountersets.CtrSets[counterSetKey].SelectionChanged);
                RoutedEventHandler uncheckSelHandler = new RoutedEventHandler(AzureMonInstanceContext.ConfigCountersets.CtrSets[counterSetKey].SelectionChanged);
                checkBoxFactory.AddHandler(CheckBox.CheckedEvent, checkSelHandler);
                checkBoxFactory.AddHandler(CheckBox.UncheckedEvent, uncheckSelHandler);
                DataTemplate _cellTemplate = new DataTemplate();
                _cellTemplate.VisualTree = checkBoxFactory;
                gridViewColumn.CellTemplate = _cellTemplate;

                // A separate header is built for each set so that the edit icon in it carries that
                // set in its Tag.
                FrameworkElementFactory gridViewHeader = GetColumnHeaderTemplate(AzureMonInstanceContext.ConfigCountersets.CtrSets[counterSetKey]);
                DataTemplate headertemplate = new DataTemplate();
                headertemplate.VisualTree = gridViewHeader;
                gridViewColumn.HeaderTemplate = headertemplate;

                configGrid.Columns.Add(gridViewColumn);
            }

            ConfigurationList.View = configGrid;
            ConfigurationList.IsSynchronizedWithCurrentItem = true;
            // WPF throws InvalidOperationException when ItemsSource is set while Items still holds
            // entries, so Items is emptied first. ElementAt(0) also throws if the application has
            // no deployments.
            ConfigurationList.Items.Clear();
            AzureAppDeployment appDeployment = new AzureAppDeployment(AzureMonInstanceContext.AzureApp.AppDeployment.ElementAt(0));
         
            // Flattens roles into their instances in order. For example, role A with two instances
            // and role B with one instance give three rows: A's two rows first, then B's.
            ConfigurationList.ItemsSource =
                appDeployment.Roles.SelectMany(roles => roles.Instances, (roles, instances) => instances);
        }

        /// <summary>
        /// Returns the factory tree StackPanel &gt; (TextBlock, ToolBar &gt; Button &gt; Image). A
        /// Binding with a Source and no path yields the source itself, so the image's Tag is
        /// paramCntrSet, which imgEditCounters_MouseDown reads back.
        /// </summary>
        public FrameworkElementFactory GetColumnHeaderTemplate(CounterSet paramCntrSet)
        {
            FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            FrameworkElementFactory toolBarFactory = new FrameworkElementFactory(typeof(ToolBar));
            FrameworkElementFactory buttonFactory = new FrameworkElementFactory(typeof(Button));
            FrameworkElementFactory imgFactory = new FrameworkElementFactory(typeof(Image));
            imgFactory.SetValue(Image.NameProperty, "imgEditCounters");
            ImageSourceConverter c = new ImageSourceConverter();
            // If the icon cannot be loaded, the image is left without a source and the header is
            // still built.
            try
            {
                imgFactory.SetValue(Image.SourceProperty, c.ConvertFromString("icons\\globe_32.png"));
            }
            catch (Exception)
            {
            }

            imgFactory.SetValue(Image.HeightProperty, 15.0);
            imgFactory.SetValue(Image.WidthProperty, 22.0);
            imgFactory.SetValue(Image.ToolTipProperty, "View Counters");
            // Passing true makes imgEditCounters_MouseDown run even for MouseDown events already
            // marked handled.
            imgFactory.AddHandler(Image.MouseDownEvent, new MouseButtonEventHandler(imgEditCounters_MouseDown), true);
            Binding tagBinding = new Binding();
            tagBinding.Source = paramCntrSet;
            imgFactory.SetBinding(Image.TagProperty, tagBinding);

            buttonFactory.SetValue(Button.WidthProperty, 22.0);
            buttonFactory.SetValue(Image.HeightProperty, 15.0);

            toolBarFactory.SetValue(ToolBar.HeightProperty, 18.0);
            toolBarFactory.SetValue(ToolBar.WidthProperty, 100.0);
            toolBarFactory.SetValue(ToolBar.NameProperty, "AzureMonToolBar");
            toolBarFactory.SetValue(ToolBar.MarginProperty, new Thickness(6, 2.5, 5, 0));
            textBlockFactory.SetValue(TextBlock.TextProperty, "CounterSet - " + paramCntrSet.Index);
            textBlockFactory.SetValue(TextBlock.NameProperty, "columnName");
            textBlockFactory.SetValue(TextBlock.HeightProperty, 15.0);
            textBlockFactory.SetValue(TextBlock.WidthProperty, 60.0);

            buttonFactory.AppendChild(imgFactory);
            toolBarFactory.AppendChild(buttonFactory);
            stackPanelFactory.AppendChild(textBlockFactory);
            stackPanelFactory.AppendChild(toolBarFactory);
            return stackPanelFactory;
        }

        /// <summary>
        /// Appends a new empty counter set and its column. For example, with keys 0, 1 and 2 the
        /// new set gets Index 3 and is stored under key 3. Every instance gains a fourth flag, set
        /// to false. The new column binds to IsChecked[3], and its Header is "Counter Set - 4"
        /// because it uses the count. Keys.Max() throws if the dictionary is empty.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CounterSet newCounterSet = new CounterSet(new List<PerfCounter>());
            newCounterSet.Index = AzureMonInstanceContext.ConfigCountersets.CtrSets.Keys.Max() + 1;
            // Max is recomputed before the Add, so the key equals the Index just assigned.
            // Window_Closed relies on this when it removes the set by Index.
            AzureMonInstanceContext.ConfigCountersets.CtrSets.Add(AzureMonInstanceContext.ConfigCountersets.CtrSets.Keys.Max() + 1, newCounterSet);
            newCounterSetList.Add(newCounterSet);
            foreach (AzureRole role in AzureMonInstanceContext.AzureApp.AppDeployment.ElementAt(0).Roles)
            {
                foreach (AzureRoleInstance roleInstance in role.Instances)
                {
                    // Each instance gets a false flag, so its IsChecked list has an entry at the
                    // new column's index and the new column starts unticked.
                    roleInstance.IsChecked.Add(false);
                }
            }
            GridViewColumn gridViewColumn = new GridViewColumn();
            gridViewColumn.Header = "Counter Set - " + AzureMonInstanceContext.ConfigCountersets.CtrSets.Count;
            FrameworkElementFactory checkBoxFactory = new FrameworkElementFactory(typeof(CheckBox));
            // After the Add, Keys.Max() is the new set's key. The same value is used for the
            // binding, the handlers and the header below.
            String bindPath = "IsChecked[" + AzureMonInstanceContext.ConfigCountersets.CtrSets.Keys.Max() + "]";
            Binding isCheckedBinding = new Binding(bindPath);
            checkBoxFactory.SetBinding(CheckBox.IsCheckedProperty, isCheckedBinding);

            RoutedEventHandler checkSelHandler = new RoutedEventHandler(AzureMonInstanceContext.ConfigCountersets.CtrSets[AzureMonInstanceContext.ConfigCountersets.CtrSets.Keys.Max()].SelectionChanged);
            RoutedEventHandler uncheckSelHandler = new RoutedEventHandler(AzureMonInstanceContext.ConfigCountersets.CtrSets[AzureMonInstanceContext.ConfigCountersets.CtrSets.Keys.Max()].SelectionChanged);
            checkBoxFactory.AddHandler(CheckBox.CheckedEvent, checkSelHandler);
            checkBoxFactory.AddHandler(CheckBox.UncheckedEvent, uncheckSelHandler);
            DataTemplate cellTemplate = new DataTemplate();
            cellTemplate.VisualTree = checkBoxFactory;
            gridViewColumn.CellTemplate = cellTemplate;

            FrameworkElementFactory gridViewHeader = GetColumnHeaderTemplate(AzureMonInstanceContext.ConfigCountersets.CtrSets[AzureMonInstanceContext.ConfigCountersets.CtrSets.Keys.Max()]);
            DataTemplate headertemplate = new DataTemplate();
            headertemplate.VisualTree = gridViewHeader;
            gridViewColumn.HeaderTemplate = headertemplate;

            configGrid.Columns.Add(gridViewColumn);            
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The interval changes only when the box is non-blank and holds a valid integer.
            // Otherwise the static MonitoringInterval keeps its previous value.
            if (!String.IsNullOrEmpty(this.cmbBoxInterval.Text.Trim()))
            {
                try
                {
                    AzureAppDeployment.MonitoringInterval = int.Parse(this.cmbBoxInterval.Text.Trim());
                }
                catch (Exception)
                {
                }
            }
            // For each row, finds the deployment's instance with the same RoleInstanceId, copies
            // its CounterSetIndex, and sets each flag to whether its index is in that collection.
            // For example, CounterSetIndex {0, 2} with three flags gives true, false, true.
            foreach (AzureRoleInstance roleInstance in ConfigurationList.Items)
            {
                AzureRoleInstance _roleInstance = AzureMonInstanceContext.AzureApp.AppDeployment.ElementAt(0).GetRoleInstanceByInstanceId(roleInstance.RoleInstanceId);
                _roleInstance.CounterSetIndex = roleInstance.CounterSetIndex;
                for (int i = 0; i < _roleInstance.IsChecked.Count; i++)
                {
                    if (_roleInstance.CounterSetIndex.Contains(i))
                    {
                        _roleInstance.IsChecked[i] = true;
                    }
                    else
                    {
                        _roleInstance.IsChecked[i] = false;
                    }
                }
            }

            // IsOK must be set before Close, because Close raises Closed and Window_Closed reads
            // IsOK to decide on the rollback.
            IsOK = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaving IsOK false makes Window_Closed undo this window's changes.
            IsOK = false;
            this.Close();
        }

        /// <summary>
        /// Any close without Save, including the title-bar button, undoes what this window changed
        /// in the shared configuration: edited counters, added counter sets and ticked flags.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (!IsOK)
            {
                foreach (KeyValuePair<CounterSet, IList<PerfCounter>> edited in originalCounters)
                {
                    // Puts back the counter list each edited set had before its first edit in this
                    // window.
                    edited.Key.Counters = edited.Value;
                }
                foreach (CounterSet added in newCounterSetList)
                {
                    AzureMonInstanceContext.ConfigCountersets.CtrSets.Remove(added.Index);
                }
                foreach (AzureRole role in AzureMonInstanceContext.AzureApp.AppDeployment.ElementAt(0).Roles)
                {
                    foreach (AzureRoleInstance roleInstance in role.Instances)
                    {
                        // Added sets' flags were appended at the end, so the last
                        // newCounterSetList.Count flags are dropped. For example, 3 original sets
                        // plus 2 added give 5 flags, and indices 3 and 4 are removed.
                        roleInstance.IsChecked.RemoveRange(roleInstance.IsChecked.Count - newCounterSetList.Count, newCounterSetList.Count);
                        for (int i = 0; i < roleInstance.IsChecked.Count; i++)
                        {
                            // The remaining flags are rebuilt from CounterSetIndex, which discards
                            // any ticks made in this window.
                            roleInstance.IsChecked[i] = roleInstance.CounterSetIndex.Contains(i);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// The sender's Tag is the counter set bound in GetColumnHeaderTemplate. The editor opens
        /// modally, and its result replaces the set's counters only when it returns IsOK. Only the
        /// list from before the first edit is recorded, so after several edits a rollback still
        /// returns to the state before this window opened.
        /// </summary>
        private void imgEditCounters_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;

            ConfigureMonCounters configCounters = new ConfigureMonCounters(((CounterSet)img.Tag).Counters);
            configCounters.ShowDialog();
            if (configCounters.IsOK)
            {                
                isModified = true;
                if (!originalCounters.ContainsKey((CounterSet)img.Tag))
                {
                    originalCounters.Add((CounterSet)img.Tag, ((CounterSet)img.Tag).Counters);
                }
                ((CounterSet)img.Tag).Counters = configCounters.SelectedCounters;
            }
        }
    }
}
