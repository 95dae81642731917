/*
 * A dialog for editing a list of performance counters. It starts from new counters built from the
 * caller's list, then lets the user add a typed counter, import or export counter files, and
 * remove selected or all counters. Afterwards the caller reads IsOK to decide whether to keep
 * SelectedCounters; because the list is separate from the caller's, cancelling leaves the caller's
 * list unchanged. The list box is bound to a plain list that raises no change events, so every
 * change is followed by Items.Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;
using Microsoft.Win32;
using System.IO;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Interaction logic for ConfigureMonCounters.xaml
    /// </summary>

    public partial class ConfigureMonCounters : Window
    {

        /// <summary>
        /// Assigning a new list here does not rebind the list box, which keeps showing the list
        /// bound in the constructor.
        /// </summary>
        public IList<PerfCounter> SelectedCounters
        {
            get { return selectedCounters; }
            set { selectedCounters = value; }
        }
        /// <summary>
        /// Read after the window closes: true only after Save; after Cancel, or closing the window
        /// any other way, it stays false.
        /// </summary>
        public bool IsOK = false;
        private IList<PerfCounter> selectedCounters = new List<PerfCounter>();

        public ConfigureMonCounters(IList<PerfCounter> paramConfiguredCounters)
        {
            InitializeComponent();

            foreach (PerfCounter pc in paramConfiguredCounters)
            {
                // The list holds new PerfCounter objects built from the caller's, so adding or
                // removing counters here never changes the caller's list.
                SelectedCounters.Add(new PerfCounter(pc));
            }
            lstBoxSelectedCounters.ItemsSource = SelectedCounters;

        }

        #region EventHandlers
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            IsOK = true;

            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsOK = false;
            this.Close();

        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnRemoveSelectedCntrs_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnRemoveAllCntrs_Click(object sender, RoutedEventArgs e)
        {

        }

        private void imgClear_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show("Do you really want to delete all counters?", "Delete confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {

                SelectedCounters.Clear();
                // The plain list raises no change events, so the list box shows the cleared list
                // only after this Refresh.
                lstBoxSelectedCounters.Items.Refresh();
            }
        }

        private void imgRemoveSelected_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show("Do you really want to delete selected counters?", "Delete confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {

                var selectedItems = lstBoxSelectedCounters.SelectedItems;
                // Removal happens on the source list, which raises no change events, so the list
                // box and its SelectedItems stay untouched until the Refresh below.
                foreach (PerfCounter pc in selectedItems)
                {
                    SelectedCounters.Remove(pc);
                }
                lstBoxSelectedCounters.Items.Refresh();
            }
        }

        private void imgImport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.DefaultExt = ".csv";
            dlg.Filter = "Counter File (*.csv, *.ctr)|*.csv;*.ctr|All Files|*.*";
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // Get the selected file name 
            if (result == true)
            {
                // Open document 
                string filename = dlg.FileName;
                // The reader is closed even when a line fails to parse.
                using (StreamReader sr = new StreamReader(filename))
                {
                    string readline = sr.ReadLine();

                    // Reading stops at end of file or at the first empty line, so any lines after
                    // a blank line are ignored.
                    while (!String.IsNullOrEmpty(readline))
                    {
                        // Drops the quotes that export writes around each counter.
                        PerfCounter pc = PerfCounter.GetCounterFromString(null, readline.Trim('"'));
                        // Duplicate detection relies on PerfCounter's equality, so a counter is
                        // skipped only when that equality matches it with one already in the list.
                        if (!SelectedCounters.Contains(pc))
                        {
                            SelectedCounters.Add(pc);
                        }
                        readline = sr.ReadLine();
                    }
                }

                // The list box is refreshed once, after the whole file has been read.
                lstBoxSelectedCounters.Items.Refresh();
            }
        }

        private void imgExport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Create SaveFileDialog 
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension and default file extension 
            dlg.DefaultExt = ".csv";
            dlg.Filter = "Counter File (*.csv, *.ctr)|*.csv;*.ctr|All Files|*.*";
            // Display SaveFileDialog by calling ShowDialog method 

            Nullable<bool> result = dlg.ShowDialog();

            // Save document 
            if (result == true)
            {
                string filename = dlg.FileName;

                var csv = new StringBuilder();

                foreach (PerfCounter pc in SelectedCounters)
                {
                    // Each counter goes on its own line wrapped in quotes, which import strips.
                    csv.AppendLine("\"" + pc.ToString() + "\"");
                }

                // The writer replaces any existing file at the path, and the text is built in full
                // beforehand so it is written in a single call.
                StreamWriter sw = new StreamWriter(filename);
                sw.Write(csv.ToString());
                sw.Close();


            }
        }
        #endregion

        private void btnAddCounter_Click(object sender, RoutedEventArgs e)
        {
            // Empty input is ignored.
            if (String.IsNullOrEmpty(txtBoxCounterAdd.Text))
            {
                return;
            }

            PerfCounter pc = null;

            // Text that GetCounterFromString rejects with an exception is ignored silently, and
            // the text box keeps it so the user can correct it.
            try
            {
                pc = PerfCounter.GetCounterFromString(null, txtBoxCounterAdd.Text);
            }
            catch (Exception)
            {
                return;
            }

            // A counter already in the list is not added again, and the text box keeps its text in
            // that case.
            if (!SelectedCounters.Contains(pc))
            {
                SelectedCounters.Add(pc);
                lstBoxSelectedCounters.Items.Refresh();
                txtBoxCounterAdd.Clear();
            }
        }

    }
}
