/*
 * Undoable addition of a jack to a parent shape. Execute inserts the jack and its children into
 * the page's shape list directly after the parent, then attaches the jack to the parent. Cancel
 * removes them again and detaches the jack. Unlike the other add commands here, it leaves the
 * selection and the modified flag untouched.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    public class AddJackCommand : Command
    {
        private readonly JackShape jack;
        private readonly Shape parent;
        private readonly Page page;
        private readonly EventHandler<JackEventArgs> handler;
        private bool executed;
        private readonly string historyText;
        private readonly int parentIndex;

        public AddJackCommand(DrawingEditor editor, JackShape jack, Shape parent, EventHandler<JackEventArgs> handler, string historyText = null) : base(editor)
        {
            this.jack = jack ?? throw new ArgumentNullException(nameof(jack));
            this.parent = parent ?? throw new ArgumentNullException(nameof(parent));
            this.handler = handler;
            this.historyText = historyText;
            page = editor.ActivePage;
            // The parent's position is taken once at construction and Execute inserts relative to
            // it. For example, a parent at index 3 puts the jack at 4 and two children at 5 and 6.
            parentIndex = page.Shapes.IndexOf(parent);
        }

        /// <summary>
        /// A non-empty historyText replaces the default title.
        /// </summary>
        public override string Title => string.IsNullOrEmpty(historyText) ? Res.Resource.AddJack : historyText;

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;
            jack.Childs?.ForEach(c => { page.Shapes.Remove(c); });
            page.Shapes.Remove(jack);
            parent.RemoveChild(jack);
            handler?.Invoke(editor, new JackEventArgs(jack, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;

            var index = parentIndex + 1;
            // The post-increment makes each child land right after the previous insert, so the
            // jack and its children stay in order.
            page.Shapes.Insert(index++, jack);
            jack.Childs?.ForEach(c => { page.Shapes.Insert(index++, c); });
            parent.AddChild(jack);
            handler?.Invoke(editor, new JackEventArgs(jack, executed));
        }
    }
}
