/*
 * Base class for editing tools run by Driver, caching the driver's marker canvas, render, marker
 * and editor. Move, Size and Rotate follow Start, Resume and Stop states: each state is passed to
 * child shapes through the tool that driver.ToolFor returns for each child. Resume redraws the
 * shape as a live preview, while Stop commits through the editor only for rotation. Subclasses
 * supply Draw, ShapeType and DrawTool.
 */
using Drawio.Stencils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Drawio
{
	public abstract class Tool
	{
		/// <summary>
		/// Rotation snap step in degrees, shared by all tools; 0 turns snapping off.
		/// </summary>
		public static int Multiple { get; set; } = 5;

		/// <summary>
		/// The driver must not be null; its parts are copied once into fields.
		/// </summary>
		protected Tool( Driver driver )
		{
			this.driver = driver ?? throw new ArgumentNullException( "driver" );
			this.canvas = this.driver.markCanvas;
			this.render = this.driver.render;
			this.marker = this.driver.marker;
			this.editor = this.driver.editor;
		}

		public bool IsControlChanging { get; protected set; }

		public abstract Type ShapeType { get; }

		public int BuildFromId = 0;

		public abstract DrawTool DrawTool { get; }

		public virtual Cursor Cursor { get { return null; } }

		public virtual void CursorOver( double x, double y )
		{
			driver.RaiseOnCursorPos( $"X: {(int)x}, Y: {(int)y}" );
		}

		public virtual void Activate()
		{
			marker.Select( editor.selected, null );
		}

		/// <summary>
		/// Finishes any pending operation at (0, 0) before the markers are cleared.
		/// </summary>
		public virtual void Deactivate()
		{
			Finish( 0, 0 );
			marker.UnselectAll();
		}

		public abstract void Draw( DrawState state, double x, double y );

		public virtual void Build( DrawState state, double x, double y )
		{ }

		/// <summary>
		/// A hit on a selectable shape selects its root; Ctrl adds it to the selection; a miss or a
		/// non-selectable shape clears the selection.
		/// </summary>
		public void MarkShapeUnderCursor( double x, double y )
		{
			var shape = render.GetShapeFromPoint( x, y );
			if( shape != null && shape.Selectable )
			{
				var root = shape.Root;
				if( driver.IsCtrlKeyPressed )
				{
					editor.SelectUpdate( root );
				}
				else
				{
					editor.SelectShape( root );
				}
			}
			else
			{
				editor.Unselect();
			}
		}

		public virtual bool Finish( double x, double y )
		{
			return false;
		}

		public virtual void Focus()
		{ }

		public virtual EditMode GetMode( double x, double y )
		{
			return EditMode.Draw;
		}

		#region Move
		/// <summary>
		/// Only Resume moves the shape's render and marker; Start passes zero offsets and Stop the
		/// final ones to children.
		/// </summary>
		public virtual void Move( DrawState state, Shape shape, double dx, double dy, double rawx, double rawy )
		{
			switch( state )
			{
				case DrawState.Start:
					shape.Childs?.ForEach( c => driver.ToolFor( c ).MoveFromParent( state, c, 0, 0 ) );
					break;

				case DrawState.Resume:
					shape.Childs?.ForEach( c => driver.ToolFor( c ).MoveFromParent( state, c, dx, dy ) );
					render.Move( shape, dx, dy );
					marker.Move( shape, dx, dy );
					break;

				case DrawState.Stop:
					shape.Childs?.ForEach( c => driver.ToolFor( c ).MoveFromParent( state, c, dx, dy ) );
					break;
			}
		}

		public virtual void MoveFromParent( DrawState state, Shape shape, double dx, double dy )
		{
			if( shape == null )
				throw new ArgumentNullException( "shape" );

			if( state == DrawState.Resume )
			{
				shape.Childs?.ForEach( c => driver.ToolFor( c ).MoveFromParent( state, c, dx, dy ) );
				render.Move( shape, dx, dy );
			}
		}

		/// <summary>
		/// Unlike Move, this applies the offset in every state.
		/// </summary>
		public virtual void MoveFromGroup( DrawState state, Shape shape, double dx, double dy, double rawx, double rawy )
		{
			if( shape == null )
				throw new ArgumentNullException( "shape" );

			shape.Childs?.ForEach( c => driver.ToolFor( c ).MoveFromParent( state, c, dx, dy ) );
			render.Move( shape, dx, dy );
			marker.Move( shape, dx, dy );
		}

		#endregion

		#region Size
		internal virtual void FinishSize( Shape shape, int id, double dx, double dy, double x, double y )
		{
			editor.SizeSelected( id, dx, dy );
		}

		/// <summary>
		/// The new rectangle is recalculated on each call from the handle id and offsets; only
		/// Resume redraws the shape itself.
		/// </summary>
		public virtual void Size( DrawState state, Shape shape, int id, double dx, double dy, double x, double y )
		{
			var rect = shape.CalculateSize( id, dx, dy, out _Point pin, out _Point offset, true );
			if( state == DrawState.Start )
			{
				shape.Childs?.ForEach( c => driver.ToolFor( c ).SizeFromParent( state, c, rect, id ) );
				return;
			}

			if( state == DrawState.Resume )
			{
				shape.Childs?.ForEach( c => driver.ToolFor( c ).SizeFromParent( state, c, rect, id ) );
				render.Size( shape, rect );
				return;
			}

			if( state == DrawState.Stop )
			{
				shape.Childs?.ForEach( c => driver.ToolFor( c ).SizeFromParent( state, c, rect, id ) );
			}
		}

		public virtual void SizeFromParent( DrawState state, Shape shape, Rect bound, int id )
		{ }

		/// <summary>
		/// Bounds act as a chain: this shape's rectangle is derived from the last entry and
		/// appended, then the whole list goes to the render.
		/// </summary>
		public virtual void SizeFromGroup( DrawState state, Shape shape, List<Rect> bounds, int id, _Point offset, Rect oldBound, _Point center, _Point org )
		{
			var mainRect = shape.CalculateSizeFromBound( bounds[bounds.Count - 1], id, oldBound, offset.x, offset.y, true );
			bounds.Add( mainRect );
			render.SizeFromGroup( shape, bounds );
			shape.Childs?.ForEach( c => driver.ToolFor( c ).SizeFromParent( state, c, mainRect, id ) );
		}
		#endregion

		/// <summary>
		/// Angle is measured from the vector (0, PinHeadY) to the vector from the pin to the
		/// pointer, made relative to the current angle, wrapped into 0 to 359 and snapped down.
		/// Example: 47 with Angle 0 and Multiple 5 gives 45.
		/// </summary>
		public virtual void Rotate( DrawState state, Shape shape, int id, double x, double y )
		{
			if( shape == null )
				throw new ArgumentNullException( "shape" );

			var dx = x - ( shape.X + shape.PinX );
			var dy = y - ( shape.Y + shape.PinY );
			var ang = (int)Vector.AngleBetween( new Vector( 0, shape.PinHeadY ), new Vector( dx, dy ) );
			ang = (int)( ang - shape.Angle );
			// Example: -30 becomes 330.
			if( ang < 0 ) ang = 360 + ang;
			if( Multiple != 0 )
				ang -= ang % Multiple;

			switch( state )
			{
				case DrawState.Start:
					shape.Childs?.ForEach( c => driver.ToolFor( c ).RotateFromParent( state, c, ang ) );
					break;

				case DrawState.Resume:
					shape.Childs?.ForEach( c => driver.ToolFor( c ).RotateFromParent( state, c, ang ) );
					render.Rotate( shape, ang );
					break;

				case DrawState.Stop:
					shape.Childs?.ForEach( c => driver.ToolFor( c ).RotateFromParent( state, c, ang ) );
					// Only Stop hands the angle to the editor; Start and Resume leave the shape's
					// stored angle unchanged.
					editor.RotateSelected( shape, ang );
					break;
			}
		}

		public virtual void RotateFromParent( DrawState state, Shape shape, int angle )
		{ }

		/// <summary>
		/// Group rotation only redraws during Resume; nothing is committed here.
		/// </summary>
		public virtual void RotateFromGroup( DrawState state, Shape shape, int angle )
		{
			if( state == DrawState.Resume )
				render.Rotate( shape, angle );
		}

		protected readonly int Arranged = 1;
		protected readonly Driver driver;
		protected readonly Canvas canvas;
		protected readonly Render render;
		protected readonly Marker marker;
		protected readonly DrawingEditor editor;
	}
}
