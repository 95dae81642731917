/*
 * Code-behind for a window whose only logic is loading its markup and closing itself when its
 * button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About ()
        {
            InitializeComponent();
        }

        private void button1_Click (object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
