/*
 * Undoable font family change for text shapes. At construction, a Font built from each shape's
 * current font is recorded in a shared FontEventArgs. Execute applies the new family to every
 * recorded shape and Cancel puts back each recorded Face. The same args object goes to the handler
 * each time.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;


namespace Drawio.Commands
{
    public class ChangeFontFamilyCommand : Command
    {
        readonly string family;
        EventHandler<FontEventArgs> handler;
        private readonly Page page;
        bool executed;
        FontEventArgs args = new FontEventArgs();
        #region Construction
        public ChangeFontFamilyCommand(DrawingEditor editor, List<TextShape> shapes, string family, EventHandler<FontEventArgs> handler)
            : base(editor)
        {
            this.family = family;
            this.handler = handler;
            page = editor.ActivePage;
            args.OldFonts = new Dictionary<Shape, Media.Font>();
            foreach (TextShape sh in shapes) args.OldFonts.Add(sh, new Media.Font(sh.font));
        }
        #endregion
        /// <summary>
        /// The new family name is filled into the resource format string.
        /// </summary>
        public override string Title => String.Format(Res.Resource.FontFamilyChange, family);
        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;
            // Only the face is restored; the other font properties keep their current values.
            foreach (var item in args.OldFonts) item.Key.SetupFontFamily(item.Value.Face);
            args.Executed = executed;
            handler?.Invoke(editor, args);
        }
        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;
            foreach (var item in args.OldFonts) item.Key.SetupFontFamily(family);
            args.Executed = executed;
            handler?.Invoke(editor, args);
            editor.IsModified = true;
        }
    }
}
