/*
 * Centres a given item in a list's view. It finds the first ScrollViewer in the list's visual tree
 * and sets its vertical offset, counted in rows or in pixels depending on how that viewer scrolls.
 */
namespace elleFen
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public static class ItemsControlExtensions
    {
        /// <summary>
        /// Scrolls the list so that the item's row is in the middle of its view.
        /// </summary>
        public static void ScrollToCenterOfView(this ItemsControl itemsControl, object item)
        {
            int index = itemsControl.Items.IndexOf(item);
            ScrollViewer viewer = FindScrollViewer(itemsControl);
            // An item that is not in the list, or a list with no ScrollViewer in its visual tree
            // yet, leaves the view as it is.
            if (index < 0 || viewer == null) return;

            // Example: item 10 in a view 6 rows high gives 10 + 0.5 - 3 = 7.5, so the view spans
            // rows 7.5 to 13.5 and row 10's middle sits at its centre.
            if (viewer.CanContentScroll)
            {
                // Item scrolling: offsets count rows.
                viewer.ScrollToVerticalOffset(index + 0.5 - viewer.ViewportHeight / 2);
            }
            else
            {
                FrameworkElement row = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                // An item whose row has not been generated has no container, and then nothing is
                // scrolled.
                if (row == null) return;
                Point top = row.TranslatePoint(new Point(), viewer);
                // top.Y is the row's distance from the viewer's top edge; adding half the
                // difference between row height and view height brings the row's middle to the
                // view's middle.
                viewer.ScrollToVerticalOffset(viewer.VerticalOffset + top.Y + (row.ActualHeight - viewer.ViewportHeight) / 2);
            }
        }

        private static ScrollViewer FindScrollViewer(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // Searches depth first and returns the first ScrollViewer met in child order.
                ScrollViewer viewer = child as ScrollViewer ?? FindScrollViewer(child);
                if (viewer != null) return viewer;
            }
            return null;
        }
    }
}
