/*
 * Holds a drawing's pages with shared pools of pens, fills and fonts, and serializes them as a
 * data contract. Shapes get styles through GetPen, GetFill and GetFont, which return an equal pool
 * entry or add a new one, so each distinct style is stored once. Jump outline geometry is not
 * serialized; V1_InitJumps rebuilds it in the editor constructor and again in RestoreOnLoad. After
 * a document copy, BindJumpsAfterCopyDocument relinks cloned jump shapes through ClonedShape, and
 * ClearFromClone then drops those links, so the two must run in that order.
 */
using Drawio.Media;
using Drawio.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Drawio
{
    [DataContract]
    public class Drawing
    {
        const int CURRENT_VERSION = 4;

        #region Data Contract
        /// <summary>
        /// Stays -1 when loaded data has no drawing_version, because OnDeserializing sets -1 before
        /// members are read. A drawing built with the editor constructor, or one that has been
        /// saved, holds 4.
        /// </summary>
        [DataMember(Name = "drawing_version", Order = 1)]    public int drawing_version { get; private set; } = -1;
        [DataMember(Name = "name", Order = 2)]               public string Name { get; set; }
        [DataMember(Name = "description", Order = 3)]        public string Description { get; set; }
        [DataMember(Name = "grid_step", Order = 4)]          public int GridStep { get; set; }
        /// <summary>
        /// Backing field that may be absent from loaded data; JumpPen then creates a black, 1-wide,
        /// solid pen on first read and keeps it, so the next save serializes it.
        /// </summary>
        [DataMember(Name = "jumppen", Order = 5)]            private Pen jumpPen;
        [DataMember(Name = "jumpfill", Order = 6)]           private Fill jumpFill;
        [DataMember(Name = "pens", Order = 7)]               public List<Pen> Pens { get; private set; }
        [DataMember(Name = "fills", Order = 8)]              public List<Fill> Fills { get; private set; }
        [DataMember(Name = "fonts", Order = 9)]              public List<Font> Fonts { get; private set; }
        [DataMember(Name = "pages", Order = 10)]             public List<Page> Pages { get; private set; }
        #endregion

        /// <summary>
        /// settings v2
        /// </summary>
        public bool IsSnapToGrid { get; set; } = true;

        public Pen JumpPen { get { if (jumpPen == null) jumpPen = new Pen(Colors.Black, 1, LineCap.Flat, LineCap.Flat, LineType.Solid); return jumpPen; } }
        public Fill JumpFill { get { if (jumpFill == null) jumpFill = new Fill(Colors.LimeGreen); return jumpFill; } }

        /// <summary>
        /// settings v1
        /// </summary>
        public const int JUMP_HEIGHT = 10;
        /// <summary>
        /// Not a data member, so it stays zero until the editor constructor or RestoreOnLoad calls
        /// V1_InitJumps.
        /// </summary>
        public double JumpWidth { get; private set; }
        public const int JUMP_WIDTH = 20;
        public double JumpHeight { get; private set; }
        public List<_Point> JumpDstPonts { get; private set; }
        public List<_Point> JumpSrcPonts { get; private set; }

        /// <summary>
        /// TextMeter
        /// </summary>
        public TextMeter TextMeter { get; set; }

        /// <summary>
        /// Leaves Pages, Pens, Fills and Fonts null; a deserialized instance gets them from the
        /// data and then needs RestoreOnLoad for its jump geometry.
        /// </summary>
        public Drawing()
        {
        }

        /// <summary>
        /// DataContractSerializer runs no constructors or property initializers, so this hook
        /// restores both defaults before members are read. IsSnapToGrid is not a data member, so it
        /// is always true after loading.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            drawing_version = -1;
            IsSnapToGrid = true;
        }

        /// <summary>
        /// Construct from editor
        /// </summary>
        public Drawing(int gridStep)
        {
            drawing_version = CURRENT_VERSION;
            GridStep = gridStep;

            Pages = new List<Page>();
            Pens = new List<Pen>();
            Fills = new List<Fill>();
            Fonts = new List<Font>();

            V1_InitJumps(GridStep);
        }

        /// <summary>
        /// Установить размеры перескоков и точки их контуров
        /// </summary>
        void V1_InitJumps(int gridStep)
        {
            // With width 20 and height 10, the destination outline is the rectangle (0,0)-(20,10)
            // plus an inner point (6.67,5). The source outline is
            // (0,0),(13.33,0),(20,5),(13.33,10),(0,10), a pentagon pointing right.
            JumpHeight = JUMP_HEIGHT;
            JumpWidth = JUMP_WIDTH;
            JumpDstPonts = new List<_Point>() {
                new _Point(0, 0), new _Point(JumpWidth, 0), new _Point(JumpWidth, JumpHeight), new _Point(0, JumpHeight), new _Point(JumpWidth / 3, JumpHeight / 2)
            };
            JumpSrcPonts = new List<_Point>() {    // ><
                new _Point(0, 0), new _Point(JumpWidth - JumpWidth / 3, 0), new _Point(JumpWidth, JumpHeight / 2), new _Point(JumpWidth - JumpWidth / 3, JumpHeight), new _Point(0, JumpHeight)
            };
        }

        /// <summary>
        /// Восстанавливает модель после десериализации, это нужно для некоторых объектов модели,
        /// чтобы выполнить дополнительную инициализацию.
        /// </summary>
        public virtual void RestoreOnLoad()
        {
            // Jump geometry is rebuilt first because it is not in the contract; then each page
            // restores itself with this drawing passed in. Pages must already be loaded, not null.
            V1_InitJumps(GridStep);
            Pages.ForEach(p => p.RestoreOnLoad(this));
        }

        public virtual void Save()
        {
            drawing_version = CURRENT_VERSION;
        }

        /// <summary>
        /// Инверсия канала, по умолчанию отсутствует.
        /// Инверсия это зачеркивание канала.
        /// </summary>
        public virtual bool GetConnectorInversion(ConnShape conn)
        {
            // The base drawing reports no inversion for any connector; derived drawings may
            // override this.
            return false;
        }

        /// <summary>
        /// Устанавливаем или снимаем инверсию в конце канала. В последней точке канала
        /// добавляется фигура инверсии, она зачеркивает канал.
        /// </summary>
        public void SetConnectorInversion(Page page, ConnShape conn, bool value)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            if (conn == null)
                throw new ArgumentNullException(nameof(conn));

            if (!page.Shapes.Contains(conn))
                throw new Exception($"page not contain conn");

            // Reading the existing mark first makes the call idempotent: setting true twice adds
            // one mark, and setting false with no mark does nothing.
            var existInv = conn.inversion;

            if (value)
            {
                /// Добавление инверсии, если она еще не добавлена
                /// Иначе инверсия как была, так и остается.
                if (existInv == null)
                {
                    // The mark is centred on the connector's last point, so conn.points must not
                    // be empty. Its pen and fill come from the shared pools, and the fill uses the
                    // page colour.
                    conn.inversion = new InvShape(page)
                    {
                        Pen = GetPen(Colors.Black, 1, LineCap.Flat, LineCap.Flat, LineType.Solid),
                        Fill = GetFill(page.Color),
                        Center = conn.points[conn.points.Count - 1]
                    };
                    page.Shapes.Add(conn.inversion);
                    return;
                }
                return;
            }
            else
            {
                /// Удаление инверсии, если она добавлена
                if (existInv != null)
                {
                    /// Удаляем фигуру на текущей странице
                    page.Shapes.Remove(existInv);
                    conn.inversion = null;
                }
            }
        }

        /// <summary>
        /// Снова привязываем переходы, вызывается при копировании документа
        /// </summary>
        public virtual void BindJumpsAfterCopyDocument()
        {
            // Runs over the original drawing, where each shape is expected to carry its copy in
            // ClonedShape.
            Pages.ForEach(page => {
                page.Shapes.ForEach(shape => {
                    if (shape is JumpSrcShape src_orig)
                    {
                        if (src_orig.ClonedShape == null)
                            throw new Exception($"BindJumpsAfterCopyDocument: нет клона у перехода-источника");

                        var src_clon = src_orig.ClonedShape as JumpSrcShape;
                        // A fresh clone must not already have destinations; otherwise rebuilt
                        // links would be mixed with existing ones.
                        if (src_clon.DestJumps != null)
                            throw new Exception($"BindJumpsAfterCopyDocument: у перехода-источника не должно быть списка переходов-приемников");
                            
                        // Inside ForEach this return only skips the current source shape; the loop
                        // goes on.
                        if (src_orig.DestJumps == null)
                            return;
                            
                        src_clon.DestJumps = new List<JumpDstShape>();
                        // Each destination of the original is mapped to its clone, and the link is
                        // set on both sides: the cloned destination points back to the cloned
                        // source and joins its DestJumps.
                        src_orig.DestJumps.ForEach(dst_orig => {
                            if (dst_orig.ClonedShape == null)
                                throw new Exception($"BindJumpsAfterCopyDocument: у перехода-приемника нет клона");

                            var dst_clon = dst_orig.ClonedShape as JumpDstShape;
                            dst_clon.SrcJump = src_clon;
                            src_clon.DestJumps.Add(dst_clon);
                        });
                    }
                });
            });
        }

        /// <summary>
        /// BindJumpsAfterCopyDocument still needs ClonedShape, so call it before this.
        /// </summary>
        public virtual void ClearFromClone()
        {
            Pages.ForEach(page => {
                page.Shapes.ForEach(shape => {
                    shape.ClonedShape = null;
                    shape.OriginalShape = null;
                });
            });
        }

        #region О перьях и кистях
        /// <summary>
        /// Matching goes through Pen.Eq. With no match, a new pen is appended and returned, so
        /// repeated calls with equal arguments return the same instance.
        /// </summary>
        public Pen GetPen(Color color, double thick, LineCap startCap, LineCap endCap, LineType lineType)
        {
            var p = Pens.Find(p_ => p_.Eq(color, thick, startCap, endCap, lineType));
            if (p == null)
            {
                p = new Pen(color, thick, startCap, endCap, lineType);
                Pens.Add(p);
            }

            return p;
        }

        public Pen GetPen(Pen extPen)
        {
            if (extPen == null)
                throw new ArgumentNullException(nameof(extPen));

            var p = Pens.Find(p_ => p_.Eq(extPen));
            if (p == null)
            {
                // The pool stores a new Pen built from extPen, not the caller's object.
                p = new Pen(extPen);
                Pens.Add(p);
            }

            return p;
        }

        /// <summary>
        /// Same find-or-add pattern as GetPen, matching on colour only.
        /// </summary>
        public Fill GetFill(Color color)
        {
            var f = Fills.Find(f_ => f_.Eq(color));
            if (f == null)
            {
                f = new Fill(color);
                Fills.Add(f);
            }

            return f;
        }

        public Fill GetFill(Fill extFill)
        {
            if (extFill == null)
                throw new ArgumentNullException(nameof(extFill));

            var f = Fills.Find(f_ => f_.Eq(extFill));
            if (f == null)
            {
                f = new Fill(extFill);
                Fills.Add(f);
            }

            return f;
        }

        public Font GetFont(Font extFont)
        {
            if (extFont == null)
                throw new ArgumentNullException(nameof(extFont));

            var f = Fonts.Find(f_ => f_.Eq(extFont));
            if (f == null)
            {
                f = new Font(extFont);
                Fonts.Add(f);
            }

            return f;
        }

        public Font GetFont(string face, double size, Color foreground, Color background, FontStyles style, FontWeight weight)
        {
            var f = Fonts.Find(f_ => f_.Eq(face, size, foreground, background, style, weight));
            if (f == null)
            {
                f = new Font(face, size, foreground, background, style, weight);
                Fonts.Add(f);
            }

            return f;
        }
        #endregion
    }
}
