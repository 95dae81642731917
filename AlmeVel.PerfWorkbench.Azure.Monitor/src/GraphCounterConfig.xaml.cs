/*
 * Dialog for choosing which performance counters a graph plots. The user picks a role, then one or
 * more of its instances. The counters of those instances are merged into the available list, each
 * stamped with its instance id as MachineName. Counters can then be moved to the graph list, which
 * is prefilled from the GraphContext keys of the given GraphEntity. Results leave through the
 * static SelectedGraphCounters and IsOK, which every window of this type shares. Save appends to
 * that list, and a close that leaves IsOK false clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Interaction logic for GraphCounterConfig.xaml
    /// </summary>
    public partial class GraphCounterConfig : Window
    {       public static List<PerfCounter> SelectedGraphCounters = new List<PerfCounter>();
            /// <summary>
            /// Set to true by Save only when the graph list is non-empty. Being static, it keeps
            /// its value across windows of this type.
            /// </summary>
            public static bool IsOK = false;

            /// <summary>
            /// Merged counters of the selected instances, shown in the available list. The same
            /// list object is cleared and refilled, so the list box must be refreshed by hand.
            /// </summary>
            public List<PerfCounter> counters = new List<PerfCounter>();

            /// <summary>
            /// Stays null when the parameterless constructor is used, and then On_Load shows an
            /// empty graph list.
            /// </summary>
            GraphEntity graphentity = null;
            public GraphCounterConfig()
            {
                InitializeComponent();
            }

            public GraphCounterConfig(GraphControl paramGraph)
            {
                InitializeComponent();
                // Takes the entity from the graph control's view, so this window behaves the same
                // as the GraphEntity overload.
                this.graphentity = paramGraph.View.GraphEnt;
            }

            public GraphCounterConfig(GraphEntity paramEntity)
            {
                InitializeComponent();
                this.graphentity = paramEntity;
            }            

            private void RoleSelection_Changed(Object sender, SelectionChangedEventArgs e)
            {
                if (this.lstBoxRoles.SelectedIndex != -1)
                {
                    lstBoxInstances.ItemsSource = ((AzureRole)(lstBoxRoles.SelectedItem)).Instances;
                }
                // Changing role drops the aggregated counters; the instance list is swapped only
                // when a role is selected. The plain list sends no change notice, so the list box
                // is refreshed by hand.
                this.counters.Clear();
                lstBoxAvailableCntrs.Items.Refresh();
            }

            private void On_Load(Object sender, RoutedEventArgs e)
            {
                //Get Information                
                lstBoxRoles.ItemsSource = AzureMonInstanceContext.AzureApp.AppDeployment.ElementAt(0).Roles;

                if(null != this.graphentity)                
                {
                    // Each key of GraphContext is a counter already plotted, and it starts out in
                    // the graph list.
                    foreach (PerfCounter p in graphentity.GraphContext.Keys)
                    {
                        lstBoxGraphCntrs.Items.Add(p);
                    }
                }
            }


            /// <summary>
            /// Rebuilds the merged list only while a role is selected. A counter already in the
            /// list (by Contains) is skipped, so it keeps the MachineName of the first selected
            /// instance that contributed it.
            /// </summary>
            private void RoleInstanceSelection_Changed(Object sender, SelectionChangedEventArgs e)
            {
                if (lstBoxRoles.SelectedItems.Count > 0)
                {
                    counters.Clear();
                    foreach (Object item in lstBoxInstances.SelectedItems)
                    {
                        lstBoxAvailableCntrs.ItemsSource = ((AzureRoleInstance)item).GetCounters();
                        foreach (PerfCounter counter in ((AzureRoleInstance)item).GetCounters())
                        {
                            if (!counters.Contains(counter))
                            {
                                counter.MachineName = ((AzureRoleInstance)item).RoleInstanceId;
                                counters.Add(counter);
                            }
                        }
                    }
                    // The same list object is assigned again, so Refresh is needed for the list
                    // box to show the cleared and refilled contents.
                    lstBoxAvailableCntrs.ItemsSource = counters;
                    lstBoxAvailableCntrs.Items.Refresh();
                }
            }

            /// <summary>
            /// Counters already in the graph list are skipped, so each counter appears there at
            /// most once.
            /// </summary>
            private void btnAddGraphCntr_Click(Object sender, RoutedEventArgs e)
            {
                foreach (PerfCounter counter in lstBoxAvailableCntrs.SelectedItems)
                {
                    if (!this.lstBoxGraphCntrs.Items.Contains(counter))
                    {
                        this.lstBoxGraphCntrs.Items.Add(counter);
                    }
                }
            }

            private void btnRemGraphCntr_Click(Object sender, RoutedEventArgs e)
            {
                // The selection is copied first, because removing from Items while enumerating
                // SelectedItems would change the collection being enumerated.
                List<PerfCounter> remove = new List<PerfCounter>();
                foreach (Object item in lstBoxGraphCntrs.SelectedItems)
                {
                    remove.Add((PerfCounter)item);
                }
                foreach (PerfCounter counter in remove)
                {
                    lstBoxGraphCntrs.Items.Remove(counter);
                }
            }

            /// <summary>
            /// Appends to the static list without clearing it, so counters from an earlier Save
            /// remain unless a cancel has cleared them.
            /// </summary>
            private void btnSaveGraphCntrs_Click(Object sender, RoutedEventArgs e)
            {
                IsOK = true;
                // With an empty graph list, IsOK is set to false and the window closes. The Closed
                // handler then runs cancel and clears the static list.
                if (lstBoxGraphCntrs.Items == null || lstBoxGraphCntrs.Items.Count <= 0)
                {
                    IsOK = false;
                    this.Close();
                }
                foreach (PerfCounter p in lstBoxGraphCntrs.Items)
                {
                    GraphCounterConfig.SelectedGraphCounters.Add(p);
                }
                this.Close();
            }

            private void btnCancel_Click(Object sender, RoutedEventArgs e)
            {
                cancel();
                this.Close();
            }

            /// <summary>
            /// Resets both statics, so code that reads them after the window closes sees no
            /// selection.
            /// </summary>
            private void cancel()
            {
                GraphCounterConfig.IsOK = false;
                GraphCounterConfig.SelectedGraphCounters.Clear();
            }

            /// <summary>
            /// Any close that leaves the static IsOK false, including the title-bar button,
            /// discards the selection.
            /// </summary>
            private void Window_Closed(object sender, EventArgs e)
            {
                if (!IsOK)
                {
                    cancel();
                }
            }
        }
}
