/*
 * A named subclass of the charting library's default plotter context menu that adds no behavior of
 * its own.
 */
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Navigation;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    public class PlotterContextMenu : DefaultContextMenu
    {
        public PlotterContextMenu()
        {
        }
    }
}
