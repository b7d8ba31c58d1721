/*
 * Undoable text colour change for text shapes, built like the family command. Fonts are recorded
 * in a shared FontEventArgs, the new colour is applied on Execute, and each recorded Foreground is
 * restored on Cancel.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;


namespace Drawio.Commands
{
    public class ChangeFontForegraoundCommand : Command
    {
        readonly Media.Color color;
        EventHandler<FontEventArgs> handler;
        private readonly Page page;
        bool executed;
        FontEventArgs args = new FontEventArgs();
        #region Construction
        public ChangeFontForegraoundCommand(DrawingEditor editor, List<TextShape> shapes,
                               Media.Color color, EventHandler<FontEventArgs> handler)
            : base(editor)
        {
            this.color = color;
            this.handler = handler;
            page = editor.ActivePage;
            args.OldFonts = new Dictionary<Shape, Media.Font>();
            // Recorded per shape before any change; a shape listed twice makes Dictionary.Add
            // throw.
            foreach (TextShape sh in shapes) args.OldFonts.Add(sh, new Media.Font(sh.font));
        }
        #endregion
        /// <summary>
        /// Unlike the size and family commands, this title does not include the new value.
        /// </summary>
        public override string Title => Res.Resource.FontForegraundChanged;
        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;
            foreach (var item in args.OldFonts) item.Key.SetupFontForeground(item.Value.Foreground);
            args.Executed = executed;
            handler?.Invoke(editor, args);
        }
        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;
            foreach (var item in args.OldFonts) item.Key.SetupFontForeground(color);
            args.Executed = executed;
            handler?.Invoke(editor, args);
            editor.IsModified = true;
        }
    }
}
