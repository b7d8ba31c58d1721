/*
 * Deletes the selected shapes, with all shapes their removal drags along, as one undoable step. At
 * construction the selection is expanded into deepList and sorted by SavedIndex, and each shape
 * may supply a sub-command for extra cleanup. Execute removes deepList from the page, runs the
 * sub-commands and clears the selection. Cancel reinserts the shapes, cancels the sub-commands and
 * reselects the original shapes.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    public sealed class DeleteShapesCommand : Command
    {
        readonly Page page;
        readonly EventHandler<ShapesDeletedEventArgs> handler;
        bool executed;

        readonly List<Shape> selList = new List<Shape>();
        readonly List<Shape> deepList = new List<Shape>();
        public IEnumerable<Shape> DeepList => deepList;
        List<Command> subCommands = new List<Command>();

        public DeleteShapesCommand(DrawingEditor editor, List<Shape> selList, EventHandler<ShapesDeletedEventArgs> handler) : base(editor)
        {
            if (selList == null) throw new ArgumentNullException("selList");

            this.handler = handler;

            page = editor.ActivePage;
            selList.ForEach(s => this.selList.Add(s));
            this.selList.ForEach(s => s.FillRemovedList(this.selList, deepList));
            // Ascending order lets Cancel's inserts rebuild positions. With saved indexes 2, 5 and
            // 7, inserting 2 first, then 5, then 7 puts each shape back where it was.
            deepList.Sort((s1, s2) => s1.SavedIndex.CompareTo(s2.SavedIndex));

            deepList.ForEach(s =>
            {
                // Sub-commands are built once from the full deepList. A shape returning null needs
                // no extra step.
                Command c = s.MakeDeleteSubCommand(editor, deepList);
                if (c != null) subCommands.Add(c);
            });
        }

        public override string Title => Res.Resource.DeleteShapes;

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;

            deepList.ForEach(s => page.Shapes.Insert(s.SavedIndex, s));
            // Shapes go back onto the page before the sub-commands are cancelled, the reverse of
            // Execute's order.
            subCommands.ForEach(c => c.DoCancel());
            editor.selected.Clear();
            selList.ForEach(s => editor.selected.Add(s));

            handler?.Invoke(editor, new ShapesDeletedEventArgs(selList, deepList, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;

            deepList.ForEach(s => page.Shapes.Remove(s));
            subCommands.ForEach(c => c.DoExecute());
            // Nothing stays selected after deletion; Cancel reselects selList.
            editor.selected.Clear();
            handler?.Invoke(editor, new ShapesDeletedEventArgs(selList, deepList, executed));
            editor.IsModified = true;
        }
    }
}
