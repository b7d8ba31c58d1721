/*
 * Undoable reshape of a connector's point list. The constructor copies both the new and old point
 * lists and, if the connector has a hub, the hub's current center. Execute and Cancel each clear
 * the connector's points, refill them with fresh objects from one list, and move the hub. Each
 * then places the inversion shape, if any, on the last point and raises the handler.
 */
using System;
using System.Collections.Generic;
using Drawio.Res;
using Drawio.Shapes;

namespace Drawio.Commands {
	/// <summary>
	///  Connector resizing command
	/// </summary>
	public class ResizeConnCommand : Command {
		ConnShape conn;
		Page page;
		EventHandler<ConnShape> handler;
		_Point _center;
		List<_Point> newPoints = new List<_Point>();
		List<_Point> oldPoints = new List<_Point>();

		public ResizeConnCommand(DrawingEditor editor, ConnShape conn,
				List<_Point> newPoints, List<_Point> oldPoints, EventHandler<ConnShape> handler):base(editor) {
			this.conn = conn ?? throw new ArgumentNullException("conn");
			// Each point is wrapped in a new _Point, so these lists never share point objects with
			// the caller's lists.
			newPoints.ForEach(p => { this.newPoints.Add(new _Point(p)); });
			oldPoints.ForEach(p => { this.oldPoints.Add(new _Point(p)); });
			this.handler = handler;
			page = editor.ActivePage;
			if (conn.Hub != null) {
				_center = new _Point(conn.Hub.Center);
			}
		}

		#region ICommand
		public override string Title { get { return Resource.ResizeConnector; } }

		protected override void Cancel() {
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			conn.points.Clear();
			oldPoints.ForEach(p => { conn.points.Add(new _Point(p)); });
			if (conn.Hub != null) {
				conn.Hub.Center = _center;
			}

			if (conn.inversion != null) {
				if (conn.points == null) {
					throw new Exception();
				}
				conn.inversion.Center = conn.points[conn.points.Count - 1];
			}

			handler?.Invoke(editor, conn);
		}

		protected override void Execute() {
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			conn.points.Clear();
			newPoints.ForEach(p => { conn.points.Add(new _Point(p)); });
			if (conn.Hub != null) {
				// Redo takes the hub position from TempCenter, while undo uses the center saved at
				// construction.
				conn.Hub.Center = conn.Hub.TempCenter;
			}
			if (conn.inversion != null) {
				conn.inversion.Center = conn.points[conn.points.Count - 1];
			}

			handler?.Invoke(editor, conn);
		}
		#endregion
	}
}
