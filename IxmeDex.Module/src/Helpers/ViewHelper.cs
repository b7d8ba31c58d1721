/*
 * Used as a ToolBar event handler, it hides the overflow arrow area and removes the main border's
 * margin in the applied template.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxmeDex.Helpers
{
    public static class ViewHelper
    {
        public static void HideArrowsToolbar(Object sender, RoutedEventArgs e)
        {
            // The sender must be a ToolBar whose template is already applied; named parts that are
            // not found are skipped.
            ToolBar toolBar = sender as ToolBar;
            FrameworkElement overflowGrid;
            if ((overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement) != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
            FrameworkElement mainPanelBorder;
            if ((mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement) != null)
            {
                mainPanelBorder.Margin = new Thickness(0);
            }
        }
    }
}
