/*
 * Hosts a drawing surface made of three stacked canvases (grid, render, marker) and routes mouse
 * input from the marker canvas to the drawing driver or, once a debugger is set, to the debug
 * driver. The Editor setter must run first: it creates the driver that the grid, snap and render
 * properties and the drop handler use. A mouse-down takes capture, and StopOperation releases it,
 * whether it is called on button-up, on context-menu opening or after the window is reactivated.
 * Ctrl+wheel zooms all three canvases together through one layout transform.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Drawio.Stencils;
using Drawio.Shapes;
using Drawio.Media;

namespace Drawio
{
	public partial class Drawbox : UserControl
	{
		/// <summary>
		/// Zoom factor shared by all three canvases, kept between 0.25 and 5 in steps of 0.25 by
		/// the wheel handler.
		/// </summary>
		public double Scale { get; private set; } = 1;

		public event EventHandler<MouseButtonEventArgs> OnDoubleClick = default;
		public event StencilFromDragData OnStencilFromDragData = default;
		/// <summary>
		/// Carries the new scale as a whole percentage, for example 1.25 becomes 125.
		/// </summary>
		public event EventHandler<int> OnScaleChanged = default;


		public Drawbox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Write-only and accepted once; a second assignment throws because a driver already
		/// exists. It wires the editor's text measuring and position callbacks to the driver, so
		/// these answers come from the on-screen render.
		/// </summary>
		public DrawingEditor Editor
		{
			set
			{
				if( _drawDriver != null )
					throw new Exception( "попытка повторно установить редактор" );

				var render = new Render( RenderCanvas );
				value.drawing.TextMeter = new TextMeter( render.GetTextSize );
				_drawDriver = new Driver( value, render, GridCanvas, RenderCanvas, MarkerCanvas );
				value.TextMeter = _drawDriver.GetTextSize;
				value.ActialBoundPosition = _drawDriver.GetActialBoundPosition;
				value.ActialCenterPosition = _drawDriver.GetActialCenterPosition;
			}
		}

		/// <summary>
		/// These pass-throughs throw a NullReferenceException if read or written before Editor is
		/// set.
		/// </summary>
		public bool GridVisible
		{
			get => _drawDriver.GridVisible; 
			set => _drawDriver.GridVisible = value;
		}

		public GridStyle GridStyle
		{
			get => _drawDriver.GridStyle; 
			set => _drawDriver.GridStyle = value;
		}

		public bool SnapToGrid
		{
			get => _drawDriver.SnapToGrid;
			set => _drawDriver.SnapToGrid = value;
		}

		public Driver Driver { get { return _drawDriver; } }
		public DebugRender DebugRender { get { return _debugDriver.Render; } }
		public Render Render { get { return _drawDriver.render; } }
		public Canvas ImageCanvas { get { return RenderCanvas; } }

		/// <summary>
		/// Null closes and drops the debug driver. A non-null debugger while one is already active
		/// keeps the existing debug driver, and the new hint options are ignored.
		/// </summary>
		public void SetDebuger( DrawingDebuger deb, HintDriver hintDriver, HintOptions options )
		{
			if( deb == null )
			{
				if( _debugDriver != null )
				{
					_debugDriver.Close();
					_debugDriver = null;
				}
			}
			else if( _debugDriver == null )
			{
				_drawDriver.PrepareDebug();
				toolTipBorder.BorderBrush = options.BorderBrush;
				toolTipBorder.BorderThickness = new System.Windows.Thickness( options.BorderThickness );
				toolTipBorder.Background = options.BorderBackground;
				toolTipBorder.Padding = new System.Windows.Thickness( options.Padding );
				toolTipText.Foreground = options.TextForeground;
				toolTipText.FontSize = options.TextSize;
				toolTipText.FontWeight = options.TextWeight;
				_debugDriver = new DebugDriver( deb, GridCanvas, RenderCanvas, MarkerCanvas, canvasToolTip, hintDriver, this.Dispatcher );
			}

			// Set on every call, so input routing follows the latest call even when no driver was
			// created or closed.
			_isDebuging = deb != null;
		}

		private void MarkerCanvas_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// A double-click only raises OnDoubleClick; it takes no capture and starts no drag.
			if( e.ChangedButton == MouseButton.Left && e.ClickCount == 2 )
			{
				OnDoubleClick?.Invoke( sender, e );
				return;
			}

			// Capture keeps move and up events arriving while the pointer is outside the canvas;
			// the flag lets StopOperation release it once.
			MarkerCanvas.CaptureMouse();
			captured = true;
			var p = e.GetPosition( MarkerCanvas );
			if( _isDebuging )
				_debugDriver.MouseDown( p.X, p.Y );
			else
				_drawDriver?.MouseDown( p.X, p.Y );
		}

		private void MarkerCanvas_MouseMove( object sender, MouseEventArgs e )
		{
			var p = e.GetPosition( MarkerCanvas );
			if( _isDebuging )
				_debugDriver.MouseMove( p.X, p.Y );
			else
				_drawDriver?.MouseMove( p.X, p.Y );
		}

		private void MarkerCanvas_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			StopOperation( e.GetPosition( MarkerCanvas ) );
		}

		/// <summary>
		/// Opening the context menu is handled as a button-up at the current pointer position,
		/// ending any drag in progress.
		/// </summary>
		public void ContextMenu_Opened( object sender, RoutedEventArgs e )
		{
			StopOperation( Mouse.GetPosition( MarkerCanvas ) );
		}

		private void StopOperation( Point p )
		{
			if( captured )
			{
				MarkerCanvas.ReleaseMouseCapture();
				captured = false;
			}

			if( _isDebuging )
				_debugDriver.MouseUp( p.X, p.Y );
			else
				_drawDriver?.MouseUp( p.X, p.Y );
		}

		private void ScrollViewer_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			if( _isDebuging )
			{
				if( _debugDriver != null )
					e.Handled = _debugDriver.KeyDown( sender, e );
			}
			else
				e.Handled = false;
		}

		/// <summary>
		/// Ctrl+wheel zooms and marks the event handled so the viewer does not scroll; without Ctrl
		/// the wheel scrolls normally. Example: Scale 1 with a positive delta becomes 1.25 and 125
		/// is reported; at 5 a further zoom-in returns early with no change.
		/// </summary>
		private void ScrollViewer_PreviewMouseWheel( object sender, MouseWheelEventArgs e )
		{
			if( _isDebuging ) return;
			if( ( Keyboard.Modifiers & ModifierKeys.Control ) > 0 )
			{
				e.Handled = true;
				if( e.Delta > 0 )
				{
					if( Scale >= 5 )
						return;
					Scale += 0.25;
				}

				if( e.Delta < 0 )
				{
					if( Scale <= 0.25 )
						return;
					Scale -= 0.25;
				}

				GridCanvas.LayoutTransform = RenderCanvas.LayoutTransform = MarkerCanvas.LayoutTransform = new ScaleTransform( Scale, Scale );
				OnScaleChanged?.Invoke( this, (int)( Scale * 100 ) );
			}
		}

		/// <summary>
		/// A stencil comes from OnStencilFromDragData if subscribed, otherwise straight from the
		/// data, and is placed at the drop point. Anything else is taken as a JumpSrcShape, which
		/// can be null, and becomes a jump destination.
		/// </summary>
		private void DragDrop( object sender, DragEventArgs e )
		{
			if( _isDebuging ) return;

			Stencil stencil = null;
			if( OnStencilFromDragData == null )
				stencil = e.Data.GetData( typeof( Stencil ) ) as Stencil;
			else
				stencil = OnStencilFromDragData( e.Data );

			if( stencil != null )
			{
				var p = e.GetPosition( MarkerCanvas );
				_drawDriver.AddStencil( stencil, new _Point( p.X, p.Y ) );
				return;
			}

			var shape = e.Data.GetData( typeof( JumpSrcShape ) ) as JumpSrcShape;
			var pp = e.GetPosition( MarkerCanvas );
			_drawDriver.editor.AddJumpDestination( pp.X, pp.Y, shape );
		}

		private void UserControl_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			_drawDriver?.Keybrd( e );
		}

		/// <summary>
		/// Deactivated stores the pointer position; if capture is still held but the left button is
		/// up on return, the drag is finished at that stored point.
		/// </summary>
		public void Activated()
		{
			if( captured && !( Mouse.LeftButton == MouseButtonState.Pressed ) )
			{
				StopOperation( lastPos );
			}
		}

		public void Deactivated()
		{
			lastPos = Mouse.GetPosition( MarkerCanvas );
		}

		/// <summary>
		/// Setting the margin to 20, forcing layout and restoring the old margin makes the scroll
		/// viewer measure its content again.
		/// </summary>
		public void ScrollViewerMargin()
		{
			var m = ScrollViewer.Margin;
			ScrollViewer.Margin = new System.Windows.Thickness( 20 );
			ScrollViewer.UpdateLayout();
			ScrollViewer.Margin = m;

		}

		private void MarkerCanvas_MouseLeave( object sender, MouseEventArgs e )
		{
			if( _isDebuging )
				_debugDriver.CloseHint();
		}

		private bool captured = false;
		internal Driver _drawDriver;
		public DebugDriver _debugDriver;
		bool _isDebuging = false;
		Point lastPos;
	}
}
