/*
 * Handles jacks, which cannot be drawn or resized on their own and only follow the user or their
 * parent shape. Whenever a jack moves or its parent is resized, each connector attached to it is
 * passed to the connector tool's JackMoving or JackSizing with the same gesture state, so
 * connector routes track the jack. Rotation from a parent leaves jacks alone here.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Drawio.Shapes;
using static System.Math;

namespace Drawio.Tools {
    internal sealed class JackTool : Tool {
        public JackTool(Driver driver) : base(driver) { }

        public override Cursor Cursor    => Resource.crJack;
        public override Type   ShapeType => typeof(JackShape);
        public override DrawTool DrawTool => DrawTool.Jack;

        public override void Draw(DrawState state, double x, double y) {
            throw new NotImplementedException("джек не рисуется вручную!");
        }

        public override void Move(DrawState state, Shape shape, double dx, double dy, double rawx, double rawy) {
            if (shape == null) throw new ArgumentNullException("shape");
            if (!(shape is JackShape js)) throw new ArgumentException("shape != JackShape");

            switch (state) {
                case DrawState.Start:
                    base.Move(state, shape, dx, dy, rawx, rawy);
                    js.conns?.ForEach(delegate(ConnShape c) {
                        // Connectors that are themselves selected are skipped, because the
                        // selection move handles them; all others are rerouted to follow this
                        // jack.
                        if (editor.Selected.Where(s => s == c).Count() > 0) {} else driver.connTool.JackMoving(state, c, js, dx, dy);
                    });
                    break;

                case DrawState.Resume:
                    base.Move(state, js, dx, dy, rawx, rawy);
                    js.conns?.ForEach(delegate(ConnShape c) {
                        if (editor.Selected.Where(s => s == c).Count() > 0) {} else driver.connTool.JackMoving(state, c, js, dx, dy);
                    });
                    break;

                case DrawState.Stop:
                    // Stop does nothing here, so connectors get no Stop call from this path.
                    break;
            }
        }

        public override void MoveFromParent(DrawState state, Shape shape, double dx, double dy) {
            if (shape == null) throw new ArgumentNullException("shape");
            if (!(shape is JackShape js)) throw new ArgumentException("shape != JackShape");

            switch (state) {
                case DrawState.Start:
                    // Start prepares every attached connector with a zero offset, whether it is
                    // selected or not.
                    js.conns?.ForEach(delegate(ConnShape c) { driver.connTool.JackMoving(state, c, js, 0, 0); });
                    break;

                case DrawState.Resume:
                    base.MoveFromParent(state, shape, dx, dy);
                     js.conns?.ForEach(delegate(ConnShape c) {
                        // An unselected connector is rerouted only when its root differs from the
                        // root of the jack's parent.
                        if (!editor.Selected.Contains(c)) {
                            /* перемещаем только те коннекторы, конец которых в другой схеме */
                            if (js.Parent.Root != c.Root) driver.connTool.JackMoving(state, c, js, dx, dy);
                        } else { /* пропускаем, пока конец не выбран для переноса */

                            // A selected connector is rerouted only when the owner of its other
                            // end is not selected; otherwise the whole connector moves with the
                            // selection.
                            JackShape opponent = c.srcJack == js ? c.dstJack : c.srcJack;
                            if (!editor.Selected.Contains(opponent.Parent)) driver.connTool.JackMoving(state, c, js, dx, dy);
                        }
                    });
                    break;

                case DrawState.Stop: /* перемещение родительского шейпа на окончание - фиксируем новые координаты */
                    // Stop commits the new routes of every attached connector.
                    js.conns?.ForEach(delegate(ConnShape c) { driver.connTool.JackMoving(state, c, js, dx, dy); });
                    break;
            }
        }

        public override void Size(DrawState state, Shape shape, int id, double dx, double dy, double x, double y) {
            throw new Exception("Jack не может менять размер");
        }

        public override void SizeFromParent(DrawState state, Shape shape, Rect bound, int id) {
            if (shape == null) throw new ArgumentNullException("shape");
            if (bound == Rect.NullRect) throw new ArgumentNullException("bound");

            if (!(shape is JackShape js)) throw new ArgumentException("shape != JackShape");

            // The jack's new bound is derived once from the parent's new bound and used for its
            // children, its own box and its connectors.
            Rect jackSize = js.GetSizeFromParent(bound);

            switch (state) {
                case DrawState.Start:
                    js.conns?.ForEach(delegate(ConnShape c) { driver.connTool.JackSizing(state, c, js, jackSize); });
                    break;

                case DrawState.Resume:
                    /* дочерние шейпы должны масштабироваться раньше своих родительских */
                    js.Childs?.ForEach(child => driver.ToolFor(child).SizeFromParent(state, child, jackSize, id));

                    /*  изменяется размер бокса шейпа ditto от его размера */
                    render.Size(js, jackSize);
                    js.conns?.ForEach(delegate(ConnShape c) { driver.connTool.JackSizing(state, c, js, jackSize); });
                    break;

                case DrawState.Stop:
                    js.conns?.ForEach(delegate(ConnShape c) { driver.connTool.JackSizing(state, c, js, jackSize); });
                    break;
            }
        }

        /// <summary>
        /// Jacks do nothing when their parent rotates.
        /// </summary>
        public override void RotateFromParent(DrawState state, Shape shape, int angle) { }
    }
}
