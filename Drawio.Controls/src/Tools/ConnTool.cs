/*
 * Lets the user drag a connector out of a jack. While the cursor hovers, a small square aim marks
 * the jack under it. Pressing on a jack starts a rubber-band line from its connection point, and
 * dragging retargets it to another jack or to a spot on an existing connector. Releasing asks the
 * editor to draw the connector or, over empty canvas from an output jack, to add a jump source.
 * The same tool redraws connectors while they move with a selection, while their jacks move or
 * resize, and while one segment of a single selected connector is dragged. These redraws use a
 * temporary point list pts that Start creates, Resume rebuilds from the committed points and Stop
 * clears, so Start must come first. All these gestures share the captured flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawio.Shapes;

namespace Drawio.Tools {
    internal class ConnTool : Tool {
        /// <summary>
        /// The aim is drawn green when the editor allows the connection and red when it refuses.
        /// </summary>
        readonly SolidColorBrush aimEnabledBrush  = Brushes.Green;
        readonly SolidColorBrush aimDisabledBrush = Brushes.Red;

        /// <summary>
        /// Rubber-band line from the start jack's connection point to the cursor or snapped target;
        /// it is on the canvas only while a connect drag is captured.
        /// </summary>
        readonly Line charact;
        /// <summary>
        /// Set both by hover in CursorOver and by the press in Draw Start; it is the fixed end of
        /// the connector being drawn.
        /// </summary>
        JackShape beginJack;
        /// <summary>
        /// The jack currently targeted during a drag; Stop draws jack-to-jack only when this is set
        /// and canConnect is true.
        /// </summary>
        JackShape endJack;
        /// <summary>
        /// Square aim, 15 by 15 (s = 10 times 1.5) with stroke 2, added to and removed from the
        /// canvas on demand.
        /// </summary>
        readonly Rectangle aim;

        /// <summary>
        /// Tracked only by CursorOver, so the aim is hidden once when the cursor leaves a jack
        /// rather than on every mouse move.
        /// </summary>
        bool aimVisible;
        /// <summary>
        /// Result of the last editor.CanConnect check made during Resume; Stop creates a connector
        /// only when it is true.
        /// </summary>
        bool canConnect;
        /// <summary>
        /// Recomputed on every Resume, so at Stop it reflects the last cursor position, not the
        /// press.
        /// </summary>
        bool canCreateJump;
        /// <summary>
        /// Shared by the connect drag, the selection move, the jack moves and the segment drag;
        /// each Start sets it and Resume bails out when it is false.
        /// </summary>
        bool captured;
        /// <summary>
        /// Index of the connector segment dragged by Size; a value below zero means no segment was
        /// hit, and the gesture is then ignored.
        /// </summary>
        int  iSegment;

        /// <summary>
        /// Position found on an existing connector under the cursor; it is copied into endConn only
        /// while it is a valid drop target, and Stop passes endConn to DrawConnector.
        /// </summary>
        TargetConnector targetConn;
        TargetConnector endConn;


        public ConnTool(Driver driver) : base(driver) {
            charact = new Line {Stroke = Brushes.Black};
            int s = 10;
            aim = new Rectangle {Width = s * 1.5, Height = s * 1.5, StrokeThickness = 2};
        }

        public override Cursor Cursor    => Resource.crConnect;
        public override Type   ShapeType => typeof(ConnShape);
        public override DrawTool DrawTool => DrawTool.Connect;

        /// <summary>
        /// Hover feedback only: it shows whether a connector may start at the jack under the cursor
        /// and remembers that jack as beginJack.
        /// </summary>
        public override void CursorOver(double x, double y) {
            Shape shape = render.GetShapeFromPoint(x, y, typeof(JackShape));
            if (shape != null) {
                if (shape is JackShape jack) {
                    ShowAim(jack, editor.CanBeginConnect(jack));
                    aimVisible = true;
                    beginJack  = jack;
                    return;
                }

                // A hit that is not a jack hides the aim but leaves aimVisible and beginJack as
                // they were.
                HideAim();
            } else {
                if (aimVisible) {
                    aimVisible = false;
                    HideAim();
                }

                beginJack = null;
            }
        }

        public override void Draw(DrawState state, double x, double y) {
            switch (state) {
                case DrawState.Start:
                    HideAim();
                    // The press hit-tests again instead of trusting the hovered jack, so a press
                    // off any jack leaves captured false, and Stop then only marks the shape under
                    // the cursor.
                    beginJack = render.GetShapeFromPoint(x, y, typeof(JackShape)) as JackShape;
                    captured  = beginJack != null;
                    endConn   = null;
                    if (captured) {
                        // The line starts collapsed at the jack's connection point, so nothing
                        // shows until Resume moves its far end.
                        var p = beginJack.GetConnectionPoint();
                        charact.X1 = p.x;
                        charact.Y1 = p.y;
                        charact.X2 = p.x;
                        charact.Y2 = p.y;
                        canvas.Children.Add(charact);
                    }

                    break;

                case DrawState.Resume:
                    if (!captured) return;

                    {
                        // A null type filter lets any shape be hit, so existing connectors as well
                        // as jacks can be targets.
                        Shape shape = render.GetShapeFromPoint(x, y, null);

                        /* проверка на создание jump-tunnel */

                        bool hasJumpTunnel = false;

                        // Looks for a connector from this jack that already ends at a
                        // JumpSrcShape; such a jack may not get a second jump source.
                        if (beginJack.conns != null) {
                            foreach (ConnShape c in beginJack.conns) {
                                if (c.dstJack.Parent is JumpSrcShape) {
                                    hasJumpTunnel = true;
                                    break;
                                }
                            }
                        }

                        // A jump source is possible only over empty canvas, when this jack has no
                        // jump source yet and its owner is not a JumpDstShape.
                        canCreateJump = shape == null && !hasJumpTunnel && !(beginJack.Parent is JumpDstShape);

                        /* конец проверки */

                        if (shape != null) {
                            var jack = shape as JackShape;
                            // Hovering back over the start jack fails this test and falls through
                            // to the branch for other shapes, where canConnect becomes false.
                            if (jack != null && jack != beginJack) {
                                endConn = null;
                                endJack = jack;
                                canConnect = editor.CanConnect(beginJack, endJack);
                                if (!canConnect)
                                    HideAim();
                                else {
                                    // When the target is valid, the line end snaps to the target
                                    // jack's connection point instead of following the raw cursor.
                                    ShowAim(endJack, canConnect);
                                    var p = endJack.GetConnectionPoint();
                                    x = p.x;
                                    y = p.y;
                                }
                            } else {
                                if (shape is ConnShape connShape) {
                                    endJack    = null;
                                    // Compatibility is checked against the existing connector's
                                    // source jack, because Stop connects to that source jack.
                                    canConnect = editor.CanConnect(beginJack, connShape.srcJack);
                                    if (!canConnect)
                                        HideAim();
                                    else {
                                        // FindPosition gives the spot on the connector near the
                                        // cursor; null means no usable spot, so the drop target is
                                        // cleared and the aim hidden.
                                        targetConn = connShape.FindPosition(x, y);
                                        if (targetConn != null) {
                                            targetConn.Conn = connShape;
                                            targetConn.X    = x;
                                            targetConn.Y    = y;
                                            endConn         = targetConn;
                                            // With the extra offset of 5 inside ShowAim, the 15
                                            // pixel aim's left edge lands at x minus 7 and its top
                                            // at y minus 6, roughly centred on the cursor.
                                            ShowAim(x - 2, y - 1, canConnect);
                                        } else {
                                            endConn = null;
                                            HideAim();
                                        }
                                    }
                                } else {
                                    endConn    = null;
                                    canConnect = false;
                                    HideAim();
                                }
                            }
                        } else {
                            // Over empty canvas no connection is possible, but canCreateJump
                            // computed above may still allow a jump source on release.
                            canConnect = false;
                            HideAim();
                        }

                        // The line end follows the cursor, or the snapped jack point when x and y
                        // were replaced above.
                        charact.X2 = x;
                        charact.Y2 = y;
                    }
                    break;

                case DrawState.Stop:
                    if (captured) {
                        canvas.Children.Remove(charact);
                        // Stop acts on the target chosen at the last Resume; the release point is
                        // not hit-tested again, except as the place for a jump source.
                        if (canConnect) {
                            if (beginJack != null) {
                                if (endJack != null)
                                    editor.DrawConnector(beginJack, endJack, null);
                                else if (endConn != null) {
                                    // For an input begin jack the new connector runs from the
                                    // existing connector's source to it; otherwise the begin jack
                                    // comes first, and nothing is drawn when it already is that
                                    // source.
                                    if (beginJack.side == JackSide.Input) {
                                        editor.DrawConnector(endConn.Conn.srcJack, beginJack, endConn);
                                    } else if (beginJack != endConn.Conn.srcJack) {
                                        editor.DrawConnector(beginJack, endConn.Conn.srcJack, endConn);
                                    }
                                }
                            } else {
                                MarkShapeUnderCursor(x, y);
                            }
                        } else if (canCreateJump) {
                            canCreateJump = false;
                            // Only output jacks produce a jump source, placed at the release
                            // point.
                            if (beginJack.side == JackSide.Output) {
                                editor.AddJumpSource(x, y, beginJack);
                            }
                        }

                        // Clears both ends so the next hover or press starts fresh.
                        beginJack = endJack = null;
                    } else {
                        // A press that did not start on a jack acts as a click that marks the
                        // shape under the cursor.
                        MarkShapeUnderCursor(x, y);
                    }

                    endConn = null;
                    break;
            }
        }

        /// <summary>
        /// Moves a connector only as part of a selection of more than one shape that includes it;
        /// otherwise this does nothing and the connector follows its jacks through JackMoving.
        /// </summary>
        public override void Move(DrawState state, Shape shape, double dx, double dy, double rawx, double rawy) {
            if (!(shape is ConnShape conn))
                throw new ArgumentException("shape");

            /* временные поинты до фиксирования перемещения */

            if (editor.Selected.Count() > 1 && editor.Selected.Contains(shape)) {
                Shape srcOwner = conn.srcJack.Parent, dstOwner = conn.dstJack.Parent;

                switch (state) {
                    case DrawState.Start:
                        // The connector moves as a whole only when the owners of both its jacks
                        // are selected too; otherwise it stays attached and is rerouted through
                        // its jacks.
                        captured = editor.Selected.Contains(srcOwner) && editor.Selected.Contains(dstOwner);
                        if (!captured) return;
                        conn.pts = new List<_Point>();
                        break;

                    case DrawState.Resume:
                        if (!captured || conn.pts == null) return;

                        conn.pts.Clear();
                        // dx and dy are applied to the committed points on every Resume, so they
                        // are offsets from where the gesture began; a point at (100, 50) with dx
                        // 20 and dy -10 is drawn at (120, 40).
                        conn.points.ForEach(p => conn.pts.Add(new _Point(p.x + dx, p.y + dy)));

                        if (conn.Hub != null)
                            conn.Hub.TempCenter = new _Point(conn.Hub.Center.x + dx, conn.Hub.Center.y + dy);

                        render.Update(conn);

                        if (conn.Hub != null)
                            render.HubUpdate(conn.Hub, conn.Hub.tempx, conn.Hub.tempy);

                        if (conn.inversion != null) {
                            // The inversion marker sits at the connector's last temporary point,
                            // shifted by 3 on both axes.
                            var p       = conn.pts[conn.pts.Count - 1];
                            render.InversionUpdate(conn.inversion, p.x - 3, p.y - 3);
                        }

                        marker.Move(shape, dx, dy);
                        break;

                    case DrawState.Stop:
                        captured = false;
                        // Only the temporary points are dropped here; the committed points are not
                        // changed by this method.
                        conn.pts = null;
                        break;
                }
            }
        }

        public override void MoveFromGroup(DrawState state, Shape shape, double dx, double dy, double rawx, double rawy) {
            if (!(shape is ConnShape conn))
                throw new ArgumentException("shape");

            // Appends offset copies of the committed points to pts and redraws the connector from
            // them.
            conn.points.ForEach(p => conn.pts.Add(new _Point(p.x + dx, p.y + dy)));
            render.Update(conn);
        }

        /// <summary>
        /// Reroutes one connector while one of its jacks moves; org is read from the jack at each
        /// call, and the route is calculated with that jack's end shifted by dx and dy.
        /// </summary>
        public void JackMoving(DrawState state, ConnShape conn, JackShape jack, double dx, double dy) {
            var org = jack.GetConnectionPoint();
            switch (state) {
                case DrawState.Start:
                    captured = true;
                    conn.CalculateStart(jack);
                    break;

                case DrawState.Resume:
                    conn.Calculate(jack, org.x + dx, org.y + dy);
                    // Hubs on the source jack are repositioned before the connector and hubs are
                    // redrawn, so the redraw uses the new hub positions.
                    ShapeTools.SetHubsPositions(conn.srcJack, captured);
                    render.Update(conn);
                    render.HubsUpdate(conn.srcJack, captured);
                    if (conn.inversion != null && conn.pts != null) {
                        var p = conn.pts[conn.pts.Count - 1];
                        render.InversionUpdate(conn.inversion, p.x - 3, p.y - 3);
                    }
                    break;

                case DrawState.Stop:
                    captured = false;
                    // CalculateStop commits the route, and the inversion marker is then moved onto
                    // the last committed point.
                    conn.CalculateStop();
                    if (conn.inversion != null) {
                        conn.inversion.Center = conn.points[conn.points.Count - 1];
                    }
                    break;
            }
        }

        public override void Size(DrawState state, Shape shape, int id, double dx, double dy, double x, double y) {
            if (!(shape is ConnShape conn)) throw new ArgumentException("shape");
            // Segment dragging works only when this connector is the single selected shape; with
            // any other selection the call is ignored.
            if (editor.Selected.Count() != 1 || editor.Selected.First() != conn) return;

            /* корректируем dx, dy в соответствии с сеткой (arranged) */

            driver.Arrange(ref dx);
            driver.Arrange(ref dy);

            switch (state) {
                case DrawState.Start:
                    iSegment = id;
                    captured = iSegment > -1;
                    conn.pts = new List<_Point>();
                    break;

                case DrawState.Resume:
                    if (!captured) return;

                    /* корректируем dx, dy в соответствии с привязкой к узлам (snap) */

                    if (editor.SnapToGrid) {
                        // With snapping on, the segment offset is rounded to the nearest grid line
                        // using the remainder from GetSizePort; with GridStep 10 a remainder of 3
                        // lowers dx by 3 and a remainder of 7 raises it by 3. selected[0] is conn
                        // because of the check above.
                        int resolution = editor.drawing.GridStep, halfResolution = resolution / 2;
                        var (resX, resY) = editor.selected[0].GetSizePort(id, resolution);

                        dx += resX < halfResolution ? -resX : resolution - resX;
                        dy += resY < halfResolution ? -resY : resolution - resY;
                    }

                    conn.pts.Clear();
                    // The temporary points are rebuilt from the committed ones on each Resume, so
                    // ModifySegment always applies the total offset since Start.
                    conn.points.ForEach(p => conn.pts.Add(new _Point(p)));

                    ConnShape.ModifySegment(iSegment, dx, dy, conn.pts);
                    ShapeTools.SetHubsPositions(conn.srcJack, captured);
                    render.Update(conn);
                    // The hubs of the source jack are redrawn only when it carries more than one
                    // connector.
                    if (conn.srcJack.conns.Count > 1) {
                        render.HubsUpdate(conn.srcJack, true);
                    }
                    marker.ReselectConnector(conn, conn.pts);
                    break;

                case DrawState.Stop:
                    if (!captured) return;

                    captured = false;
                    // TruncLines is applied to the temporary points before the change is
                    // committed.
                    ConnShape.TruncLines(conn.pts);

                    // The change goes to the editor only when points remain and PointsEquals
                    // returns false.
                    if (conn.pts.Count > 0 && !conn.PointsEquals())
                        editor.ModifyConnector(conn, conn.pts);

                    conn.pts = null;
                    break;
            }
        }

        /// <summary>
        /// Connectors do nothing when their group is resized.
        /// </summary>
        public override void SizeFromGroup(DrawState state, Shape shape, List<Rect> bounds, int id, _Point offset,
            Rect oldBound, _Point center, _Point org) {
        }

        /// <summary>
        /// Reroutes one connector to follow a jack whose bound is changing because its parent is
        /// resized; bound is the jack's new rectangle.
        /// </summary>
        public void JackSizing(DrawState state, ConnShape conn, JackShape jack, Rect bound) {
            if (conn == null) throw new ArgumentNullException("conn");
            if (jack == null) throw new ArgumentNullException("jack");

            switch (state) {
                case DrawState.Start:
                    conn.CalculateStart(jack);
                    if (conn.Hub != null) {
                        // The hub's current position is stored in its temporary coordinates at the
                        // start of the resize.
                        conn.Hub.tempx = conn.Hub.X;
                        conn.Hub.tempy = conn.Hub.Y;
                    }
                    break;

                case DrawState.Resume:
                    // For output jacks the route point is moved right by the jack size, so the
                    // connector attaches to the far side of the new bound.
                    if (jack.side == JackSide.Output)
                        bound.X += jack.size;

                    conn.Calculate(jack, bound.X, bound.Y);
                    render.Update(conn);
                    
                    if (conn.Hub != null) {
                        ShapeTools.SetHubsPositions(conn.srcJack, false);
                        render.HubsUpdate(conn.srcJack, true);
                        // The inversion marker is repositioned here only when the connector has a
                        // hub.
                        if (conn.inversion != null) {
                            var p     = conn.pts[conn.pts.Count - 1];
                            render.InversionUpdate(conn.inversion, p.x - 3, p.y - 3);
                        }
                        
                    }
                    break;

                case DrawState.Stop:
                    conn.CalculateStop();
                    
                    if (conn.inversion != null) {
                        conn.inversion.Center = conn.points[conn.points.Count - 1];
                    }
                    break;
            }
        }

        void ShowAim(JackShape jack, bool canConnect) {
            aim.Stroke = canConnect ? aimEnabledBrush : aimDisabledBrush;
            if (!canvas.Children.Contains(aim)) canvas.Children.Add(aim);
            // For input jacks the aim's right edge lines up with the jack's right edge, otherwise
            // its left edge with the jack's left edge; vertically it is centred on jack.Y, so with
            // jack.Y 100 the top lands at 93.
            Canvas.SetLeft(aim, jack.side == JackSide.Input ? jack.X + jack.Width - aim.Width + 0.5 : jack.X);
            Canvas.SetTop(aim, jack.Y       - aim.Height / 2 + 0.5);
        }

        void ShowAim(double x, double y, bool canConnect) {
            aim.Stroke = canConnect ? aimEnabledBrush : aimDisabledBrush;
            // The aim is added to the canvas only once, so repeated calls just move and recolour
            // it.
            if (!canvas.Children.Contains(aim)) canvas.Children.Add(aim);
            Canvas.SetLeft(aim, x - 5);
            Canvas.SetTop(aim, y  - 5);
        }

        /// <summary>
        /// Calling this when the aim is not shown does nothing.
        /// </summary>
        public void HideAim() {
            if (canvas.Children.Contains(aim)) canvas.Children.Remove(aim);
        }
    }
}
