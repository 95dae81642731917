/*
 * Holds the GraphView it works on and exposes AddCounter and RemoveCounter with the standard
 * (object, EventArgs) handler signature, so both can be subscribed directly to UI events.
 */
using System;

using System.Windows.Media.Animation;

using System.Windows;
using System.Windows.Controls;

using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Navigation;
using Microsoft.Research.DynamicDataDisplay.Charts;
using System.Windows.Media.Effects;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;
using System.Windows.Threading;
using System.Threading;


namespace AlmeVel.PerfWorkbench.Azure.Monitor.graphview
{
    public class GraphUI
    {
        /// <summary>
        /// Starts null until assigned through View.
        /// </summary>
        private GraphView view;

        public GraphView View
        {
            get { return view; }
            set { view = value; }
        }

        #region Event Handlers
        public void AddCounter(object sender, EventArgs args)
        {

        }
        #endregion

        #region Event Handlers
        public void RemoveCounter(object sender, EventArgs args)
        {

        }
        #endregion
    }
}
