/*
 * Extension methods on DependencyObject: a depth-first search for the first visual descendant of a
 * given type, and a wrapper over ToString.
 */
using System.Windows;
using System.Windows.Media;

namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    public static class DependencyObjectExtenders
    {
        /// <summary>
        /// Pre-order search: each child is tested before its own subtree, and a child's whole
        /// subtree is searched before its next sibling. obj itself is never tested, and null is
        /// returned if nothing matches.
        /// </summary>
        public static childItem FindVisualChild<childItem>(this DependencyObject obj)
            where childItem : DependencyObject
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

        public static string Print(this DependencyObject obj)
        {
            return obj.ToString();
        }
    }
}
