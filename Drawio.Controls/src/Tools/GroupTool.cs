/*
 * Moves, resizes and rotates group shapes by passing each gesture step down the hierarchy. Items
 * inside the group go through their own tool's FromGroup methods, and shapes in Childs through the
 * FromParent methods; each tool is found with driver.ToolFor. Groups cannot be drawn by hand.
 * Resizing passes a growing list of bounds into nested groups, so each level computes its new
 * bound from its enclosing group's latest one. Rotation turns the cursor position into an angle,
 * snaps it to Multiple, shows it while dragging and commits it at Stop through
 * editor.RotateSelected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawio.Shapes;
using static System.Math;

namespace Drawio.Tools {
    public class GroupTool : Tool {
        readonly Rectangle charact;


        public GroupTool(Driver driver) : base(driver) {
            charact = new Rectangle {Stroke = Brushes.Black};
        }

        public override Cursor Cursor    => Resource.crGroup;
        public override Type   ShapeType => typeof(GroupShape);
        public override DrawTool DrawTool => DrawTool.Group;

        public override void Draw(DrawState state, double x, double y) {
            throw new NotImplementedException("группа не рисуется вручную!");
        }

        /// <summary>
        /// The base class moves the group itself in every state, but offsets are passed on to items
        /// and children only in Resume, so members get no Start or Stop from here.
        /// </summary>
        public override void Move(DrawState state, Shape shape, double dx, double dy, double rawx, double rawy) {
            switch (state) {
                case DrawState.Start:
                    base.Move(state, shape, dx, dy, rawx, rawy);
                    break;

                case DrawState.Resume:
                    base.Move(state, shape, dx, dy, rawx, rawy);
                    if (!(shape is GroupShape group))
                        throw new ArgumentException("shape");

                    /* перемещаем все элементы группы в группе */
                    group.items.ForEach(delegate(Shape item) { driver.ToolFor(item).MoveFromGroup(state, item, dx, dy, rawx, rawy); });
                    /* перемещаем все дочерние группы применительно к самой группе */
                    group.Childs?.ForEach(child => driver.ToolFor(child).MoveFromParent(state, child, dx, dy));
                    break;

                case DrawState.Stop:
                    base.Move(state, shape, dx, dy, rawx, rawy);
                    break;
            }
        }

        /// <summary>
        /// For a nested group: the base call moves the group itself, then its items are moved;
        /// Childs are not visited here, unlike in Move.
        /// </summary>
        public override void MoveFromGroup(DrawState state, Shape shape, double dx, double dy, double rawx, double rawy) {
            base.MoveFromGroup(state, shape, dx, dy, rawx, rawy);
            if (!(shape is GroupShape group)) throw new ArgumentException("shape");

            /* перемещаем элементы членов группы в группе - могут быть в иерархии любой вложенности
            внутренние группы тоже перемещают свои внутренние элементы, если это группа */

            group.items.ForEach(delegate(Shape item) { driver.ToolFor(item).MoveFromGroup(state, item, dx, dy, rawx, rawy); });
        }

        public override void Size(DrawState state, Shape shape, int id, double dx, double dy, double x, double y) {
            if (!(shape is GroupShape group)) throw new ArgumentException("shape");

            _Point offset;
            _Point center;
            _Point org;

            Rect oldBound = group.Bound;
            // The new bound and the offset, center and org values are computed once per call,
            // before the switch, and the same values go to every item and child.
            Rect bound = group.CalculateSizeGroup(id, dx, dy, out offset, out center, out org);

            switch (state) {
                case DrawState.Start:
                    /* масштабируем дочерние блоки, для которых группа - родитель */
                    group.Childs?.ForEach(child => driver.ToolFor(child).SizeFromParent(state, child, bound, id));

                    /* масштабируем элементы внутри группы */
                    group.items.ForEach(delegate(Shape item) {
                        // Each item gets its own one-element bounds list, so nested groups can
                        // append to it without affecting their siblings.
                        driver.ToolFor(item).SizeFromGroup(state, item, new List<Rect> {bound}, id, offset, oldBound, center, org);
                    });
                    break;

                case DrawState.Resume:
                    /* изменяем размер самого блока группы */
                    render.Size(group, bound);

                    /* изменяем размер дочерних блоков, для которых группа - родитель */
                    group.Childs?.ForEach(child => driver.ToolFor(child).SizeFromParent(state, child, bound, id));

                    /* изменяем размер внутри группы */
                    group.items.ForEach(delegate(Shape item) {
                       driver.ToolFor(item).SizeFromGroup(state, item, new List<Rect> {bound}, id, offset, oldBound, center, org);
                    });

                    break;

                case DrawState.Stop:
                    /* масштабируем дочерние блоки, для которых группа - родитель */
                    group.Childs?.ForEach(child => driver.ToolFor(child).SizeFromParent(state, child, bound, id));

                    /* масштабируем элементы */
                    group.items.ForEach(delegate(Shape item) {
                        driver.ToolFor(item).SizeFromGroup(state, item, new List<Rect> {bound}, id, offset, oldBound, center, org);
                    });

                    break;
            }
        }

        /// <summary>
        /// Resizes a group nested in a group: the last entry of bounds is the enclosing group's new
        /// bound, from which this group computes its own.
        /// </summary>
        public override void SizeFromGroup(DrawState state, Shape shape, List<Rect> bounds, int id, _Point offset, Rect oldBound, _Point center, _Point org) {
            Rect myOldBound = shape.Bound;

            Rect bound = shape.CalculateSizeFromBound(bounds[bounds.Count - 1], id, oldBound, offset.x, offset.y, Policy.Shape.IsScaleGroupInGroup);

            // The bound chain from the outer group down to this one is passed to
            // render.SizeFromGroup.
            bounds.Add(bound);

            render.SizeFromGroup(shape, bounds);

            shape.Childs?.ForEach(child => driver.ToolFor(child).SizeFromParent(state, child, bound, id));

            /* смещение для членов группы */
            offset = new _Point(bound.X - myOldBound.X, bound.Y - myOldBound.Y);

            (shape as GroupShape).items.ForEach(delegate(Shape i) {
                // Each member gets a copy of the chain, so bounds appended by one member's
                // recursion are not seen by the next member.
                driver.ToolFor(i).SizeFromGroup(state, i, new List<Rect>(bounds), id, offset, myOldBound, center, org);
            });
        }

        public override void Rotate(DrawState state, Shape shape, int id, double x, double y) {
            if (shape == null) throw new ArgumentNullException("shape");

            if (!(shape is GroupShape group))
                throw new Exception("GroupTool.Rotate() -> shape as GroupShape");

            // The angle is measured between a vector from the pin along PinHeadY and the vector
            // from the pin point to the cursor; AngleBetween gives signed degrees, which are
            // truncated to int.
            int ang;
            {
                int x1 = 0;
                double y1 = shape.PinHeadY;
                double x2 = x - (shape.X + shape.PinX);
                double y2 = y - (shape.Y + shape.PinY);
                Vector v1 = new Vector(x1,y1);
                Vector v2 = new Vector(x2,y2);
                ang = (int) Vector.AngleBetween(v1, v2);
            }
            // The current angle is subtracted and negatives are wrapped into the positive range: a
            // raw 100 with Angle 30 gives 70, and with Multiple 15 it snaps down to 60; a raw -50
            // with Angle 20 gives -70, which becomes 290.
            ang = (int) (ang - shape.Angle);
            if (ang < 0) ang = 360 + ang;
            if (Multiple != 0) ang -= ang % Multiple;

            // Start does nothing; Resume only shows the rotation, and Stop commits it through the
            // editor.
            switch (state) {
                case DrawState.Resume:

                    /* вращаем дочерние фигуры во всей иерархии */
                    shape.Childs?.ForEach(child => driver.ToolFor(child).RotateFromParent(state, child, ang));

                    /* вращаем все элементы группы в группе */
                    group.items.ForEach(item => driver.ToolFor(item).RotateFromGroup(state, item, ang));

                    render.Rotate(shape, ang);
                        break;

                case DrawState.Stop:

                    /* вращаем дочерние фигуры во всей иерархии */
                    shape.Childs?.ForEach(child => driver.ToolFor(child).RotateFromParent(state, child, ang));

                    /* вращаем все элементы группы в группе */
                    group.items.ForEach(item => driver.ToolFor(item).RotateFromGroup(state, item, ang));

                    editor.RotateSelected(shape, ang);

                    break;
            }
        }

        /// <summary>
        /// Only Resume does anything: items are rotated first, then the group's own rendering.
        /// </summary>
        public override void RotateFromGroup(DrawState state, Shape shape, int angle) {
            if (state == DrawState.Resume) {
                /* вращаем все элементы группы в группе */
                (shape as GroupShape).items.ForEach(child => driver.ToolFor(child).RotateFromGroup(state, child, angle));
                render.Rotate(shape, angle);
            }
        }
    }
}
