/*
 * A numbered group of performance counters that also serves as a WPF event handler. Toggling a
 * checkbox in a grid view row adds or removes this set's Index in the selection of the row's
 * AzureRoleInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.Core
{
    public class CounterSet
    {
        private IList<PerfCounter> counters = new List<PerfCounter>();
        private string name;
        private int index;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public IList<PerfCounter> Counters
        {
            get { return counters; }
            set { counters = value; }
        }
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public void IsChecked(object sender, RoutedEventArgs args)
        { 
        }

        public CounterSet(IList<PerfCounter> paramCntrs)
        {
            // Keeps the caller's list reference rather than building a new list.
            Counters = paramCntrs;
        }

        public void SelectionChanged(Object sender, RoutedEventArgs args)
        {
            // Climbs from the checkbox through its templated ContentPresenter to the
            // GridViewRowPresenter, whose Content must be an AzureRoleInstance; any other visual
            // shape throws.
            CheckBox cb = sender as CheckBox;
            ContentPresenter cp = cb.TemplatedParent as ContentPresenter;
            GridViewRowPresenter grvp = cp.Parent as GridViewRowPresenter;
            // A null IsChecked counts as unchecked, and the Contains checks keep each index in the
            // list at most once.
            if (cb.IsChecked.GetValueOrDefault())
            {
                if (!((AzureRoleInstance)grvp.Content).CounterSetIndex.Contains(Index))
                {
                    ((AzureRoleInstance)grvp.Content).CounterSetIndex.Add(Index);
                }
            }
            else
            {
                if (((AzureRoleInstance)grvp.Content).CounterSetIndex.Contains(Index))
                {
                    ((AzureRoleInstance)grvp.Content).CounterSetIndex.Remove(Index);
                }
            }
        }
    }
}
