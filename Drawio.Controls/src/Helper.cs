/*
 * WPF helpers: one hides a toolbar's overflow part and zeroes its main panel margin, and two
 * convert colours between Drawio's Media.Color and WPF's Color channel by channel.
 */
using System.Windows.Controls;


namespace Drawio
{
	public static class Helper
	{
		/// <summary>
		/// Meant as a handler; it does nothing if the sender is not a ToolBar or a template part is
		/// not found.
		/// </summary>
		public static void HideArrowsToolbar( object sender, System.Windows.RoutedEventArgs e )
		{
			if( sender is ToolBar toolBar )
			{
				if( toolBar.Template.FindName( "OverflowGrid", toolBar ) is System.Windows.FrameworkElement overflowGrid )
				{
					overflowGrid.Visibility = System.Windows.Visibility.Collapsed;
				}
				if( toolBar.Template.FindName( "MainPanelBorder", toolBar ) is System.Windows.FrameworkElement mainPanelBorder )
				{
					mainPanelBorder.Margin = new System.Windows.Thickness( 0 );
				}
			}
		}

		public static System.Windows.Media.Color ToSys( this Media.Color c )
		{
			return new System.Windows.Media.Color() { A = c.A, R = c.R, G = c.G, B = c.B };
		}

		public static Media.Color ToDrawio( this System.Windows.Media.Color c )
		{
			return new Media.Color( c.A, c.R, c.G, c.B );
		}
	}

}
