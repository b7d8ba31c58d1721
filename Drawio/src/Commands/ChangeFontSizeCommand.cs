/*
 * Undoable font size change for text shapes. Each shape's current font is recorded at
 * construction. Execute sets the same size on all of them and Cancel restores each recorded Size,
 * so shapes that had different sizes each get their own back.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;


namespace Drawio.Commands
{
    public class ChangeFontSizeCommand : Command
    {
        readonly double size;
        EventHandler<FontEventArgs> handler;
        private readonly Page page;
        bool executed;
        FontEventArgs args = new FontEventArgs();
        #region Construction
        public ChangeFontSizeCommand(DrawingEditor editor, List<TextShape> shapes, double size, EventHandler<FontEventArgs> handler)
            : base(editor)
        {
            this.size = size;
            this.handler = handler;
            page = editor.ActivePage;
            args.OldFonts = new Dictionary<Shape, Media.Font>();
            foreach (TextShape sh in shapes) args.OldFonts.Add(sh, new Media.Font(sh.font));
        }
        #endregion
        /// <summary>
        /// The size is filled into the title; for example, 12 gives the resource text with 12 in
        /// place.
        /// </summary>
        public override string Title => String.Format(Res.Resource.FontSizeChanged, size);
        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;
            foreach (var item in args.OldFonts) item.Key.SetupFontSize(item.Value.Size);
            args.Executed = executed;
            handler?.Invoke(editor, args);
        }
        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;
            foreach (var item in args.OldFonts) item.Key.SetupFontSize(size);
            args.Executed = executed;
            handler?.Invoke(editor, args);
            editor.IsModified = true;
        }
    }
}
