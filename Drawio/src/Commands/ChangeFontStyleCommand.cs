/*
 * Undoable setting or clearing of font style flags on text shapes. The constructor records each
 * shape's font and whether it already had every flag in style. Execute passes the same isSet value
 * for every shape, so they all end up alike. Cancel passes each shape's own recorded flag.
 */
using Drawio.Media;
using Drawio.Shapes;
using System;
using System.Collections.Generic;


namespace Drawio.Commands
{
    public class ChangeFontStyleCommand : Command
    {
        /// <summary>
        /// May combine several flags. For example, for a shape with Bold and Italic, a style of
        /// Bold gives styleOn true, while Bold plus Underline gives false.
        /// </summary>
        readonly FontStyles style;
        bool isSet;
        EventHandler<FontEventArgs> handler;
        private readonly Page page;
        bool executed;
        FontEventArgs args = new FontEventArgs();
        #region Construction
        public ChangeFontStyleCommand(DrawingEditor editor, List<TextShape> shapes, FontStyles style, bool isSet, EventHandler<FontEventArgs> handler)
            : base(editor)
        {
            this.style = style;
            // Passed to SetupFontStyle unchanged on Execute.
            this.isSet = isSet;
            this.handler = handler;
            page = editor.ActivePage;
            args.OldFonts = new Dictionary<Shape, Media.Font>();
            // styleOn records whether each shape already had every bit of the style, for
            // listeners and for undo below.
            foreach (TextShape sh in shapes) args.OldFonts.Add(sh, new Media.Font(sh.font) { styleOn = (sh.font.Style & style) == style });
        }
        #endregion
        public override string Title => String.Format(Res.Resource.FontStyleChanged, style.ToString());
        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;
            // Undo puts each shape's style back to the state it had before the change.
            foreach (var item in args.OldFonts) item.Key.SetupFontStyle(style, item.Value.styleOn);
            args.Executed = executed;
            handler?.Invoke(editor, args);
        }
        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;
            foreach (var item in args.OldFonts) item.Key.SetupFontStyle(style, isSet);
            args.Executed = executed;
            handler?.Invoke(editor, args);
            editor.IsModified = true;
        }
    }
}
