/*
 * Undoable ungrouping. The constructor records the position, angle and, for lines, point
 * coordinates of the items, descending into nested groups. Execute removes the group, turns each
 * item by the group's angle about the group center, shifts line points and nested members, clears
 * Group and selects the items. Cancel reinserts the group before its first item, relinks the items
 * and writes every recorded value back.
 */
using System;
using System.Collections.Generic;
using Drawio.Res;

namespace Drawio.Commands {
	class ShapeItemPos{
		public Shape shape;
		public double x;
		public double y;
		public double angle;
		public List<_Point> points;
	}

	class UngroupCommand : Command {
		Shapes.GroupShape group;
		Page page;
		EventHandler<ShapeEventArgs> handler;
		bool executed;

		//保存Shape位置
		ShapeItemPos SaveShapePosition(Shape saved_shape) {
			ShapeItemPos shape_pos = new ShapeItemPos {
				shape = saved_shape,
				x = saved_shape.X,
				y = saved_shape.Y,
				angle = saved_shape.Angle
			};
			// Points are stored as new _Point objects built from x and y, so later edits to the
			// line leave the snapshot unchanged.
			if (saved_shape is Shapes.LineShape) {  //Line比较特殊 需保存points
				shape_pos.points = new List<_Point>();
				(saved_shape as Shapes.LineShape).points.ForEach(a => {
					shape_pos.points.Add(new _Point(a.x, a.y));
				});
			}
			return shape_pos;
		}

		/// <summary>
		/// Saves the group itself and then each member, recursing so that every nesting level is
		/// captured depth-first.
		/// </summary>
		void SaveGroupShapesPosition(Shapes.GroupShape group, List<ShapeItemPos> listShapePos) {
			listShapePos.Add(SaveShapePosition(group));
			group.items?.ForEach(s => {
				if (s is Shapes.GroupShape) {
					SaveGroupShapesPosition(s as Shapes.GroupShape, listShapePos);
				} else {
					listShapePos.Add(SaveShapePosition(s));
				}
			});
		}

		List<ShapeItemPos> oldShapePos = new List<ShapeItemPos>();
		public UngroupCommand(DrawingEditor editor, Shapes.GroupShape group, EventHandler<ShapeEventArgs> handler):base(editor) {
			this.group = group ?? throw new ArgumentNullException("group");
			this.handler = handler;
			page = editor.ActivePage;
			group.items.ForEach(item => {
				oldShapePos.Add(SaveShapePosition(item));
				if (item is Shapes.GroupShape) { //group内含group 递归处理
					SaveGroupShapesPosition(item as Shapes.GroupShape, oldShapePos);
				}
			});
		}

		#region ICommand
		public override string Title { get { return Resource.UnGroup; } }
		protected override void Cancel() {
			executed = false;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			editor.selected.Clear();
			editor.selected.Add(group);
			int index = page.Shapes.IndexOf(group.items[0]);
			page.Shapes.Insert(index, group);
			group.items.ForEach(item => { item.Group = group; });

			//恢复Shape位置及points、角度 
			oldShapePos.ForEach(item => {
				item.shape.X = item.x;
				item.shape.Y = item.y;
				item.shape.Angle = item.angle;
				if (item.shape is Shapes.LineShape) {
					List<_Point> current_points = (item.shape as Shapes.LineShape).points;
					// Points are written back by index into the existing point objects, so the
					// line needs as many points as it had when saved.
					for (int i = 0; i < current_points.Count; i++) {
						current_points[i].x = item.points[i].x;
						current_points[i].y = item.points[i].y;
					}
				}
			});

			handler?.Invoke(editor, new ShapeEventArgs(group, group.items, executed));
		}

		/// <summary>
		/// Shifts each member by the group's pin point minus new_group_center, for example pin
		/// (50,50) and center (40,40) give a shift of (+10,+10), and recurses with each member's
		/// center from before its shift.
		/// </summary>
		void CalcGropShapeNewPositon(Shapes.GroupShape group, _Point new_group_center) {
			_Point group_center = new _Point(group.X + group.PinX, group.Y + group.PinY);
			group.items?.ForEach(s => {
				_Point current_shape_center = new _Point(s.X + s.PinX, s.Y + s.PinY);
				double dx_center = group_center.x - new_group_center.x;
				double dy_center = group_center.y - new_group_center.y;
				s.X += dx_center;
				s.Y += dy_center;
				if (s is Shapes.LineShape) {
					(s as Shapes.LineShape).points.ForEach(a => {
						a.x += dx_center;
						a.y += dy_center;
					});
				}

				if (s is Shapes.GroupShape) {   //group内含group 递归处理
					CalcGropShapeNewPositon(s as Shapes.GroupShape, current_shape_center);
				}
			});
		}

		protected override void Execute() {
			executed = true;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			editor.selected.Clear();
			page.Shapes.Remove (group);
			// Pivot is top-left plus the pin offset; for example, X=100 and PinX=20 give x=120.
			_Point group_center = new _Point(group.X + group.PinX, group.Y + group.PinY);
			group.items?.ForEach(s => {
				s.Angle += group.Angle;
				_Point current_shape_center = new _Point(s.X + s.PinX, s.Y + s.PinY);
				var new_shape_center = Shape.RotatePoint(current_shape_center, group_center, group.Angle);
				s.X = new_shape_center.x - s.PinX;
				s.Y = new_shape_center.y - s.PinY;
				if (s is Shapes.LineShape) {
					(s as Shapes.LineShape).points.ForEach(a => {
						// The two rotations cancel each other's turning, so each point moves
						// exactly by the shift of the line's center, while the line's turn is
						// carried by its Angle.
						var new_pt = Shape.RotatePoint(new _Point(a.x, a.y), group_center, group.Angle);
						new_pt = Shape.RotatePoint(new_pt, new_shape_center, -group.Angle);
						a.x = new_pt.x;
						a.y = new_pt.y;
					});
				}

				if (s is Shapes.GroupShape) {   //group内含group 递归处理
					CalcGropShapeNewPositon(s as Shapes.GroupShape, current_shape_center);
				}
			});
			group.items.ForEach(item => { item.Group = null;
				editor.selected.Add(item); });
			handler?.Invoke(editor, new ShapeEventArgs(group, group.items, executed));
		}
		#endregion
	}

}
