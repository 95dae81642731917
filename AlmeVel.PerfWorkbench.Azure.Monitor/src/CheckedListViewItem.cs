/*
 * A ListViewItem that carries a list of cell items and offers a PropertyChanged event for binding.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// This is the item in the listview, it holds a list of cells.
    /// </summary>
    public class CheckedListViewItem : ListViewItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty list; the setter replaces the list without raising PropertyChanged.
        /// </summary>
        private List<CheckedListCellItem> cells = new List<CheckedListCellItem>();
        public List<CheckedListCellItem> Cells
        {
            get { return cells; }
            set { cells = value; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes PropertyChanged only when a handler is attached; with none attached it does
        /// nothing.
        /// </summary>
        private void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

    }
}
