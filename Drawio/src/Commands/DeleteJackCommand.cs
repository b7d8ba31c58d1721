/*
 * Removes a jack and its children from the page and detaches it from its parent shape, as an
 * undoable step. Execute removes the children, then the jack, from page.Shapes and calls
 * RemoveChild on the parent. Cancel adds them back and reattaches the jack. Both reactivate the
 * page captured at construction and raise the handler with the direction.
 */
using Drawio.Shapes;
using System;
using res = Drawio.Res.Resource;

namespace Drawio.Commands
{
    public class DeleteJackCommand : Command
    {
        readonly JackShape jack;
        readonly Shape parent;
        readonly Page page;
        readonly EventHandler<JackEventArgs> handler;
        bool executed;
        readonly string historyText;

        public DeleteJackCommand(DrawingEditor editor,
            JackShape jack,
            EventHandler<JackEventArgs> handler, 
            string historyText = null
            ) : base(editor)
        {
            this.jack = jack ?? throw new ArgumentNullException("jack");
            // The parent is captured now because Execute detaches the jack and Cancel needs it to
            // reattach. A jack without a parent throws.
            this.parent = this.jack.Parent ?? throw new ArgumentException(res.ErrJackHasNoOwner);
            this.handler = handler;

            page = editor.ActivePage;
            this.historyText = historyText;
        }

        public override string Title
        {
            get
            {
                // A non-empty historyText overrides the default title.
                if (!string.IsNullOrEmpty(historyText)) return historyText;
                return res.DeleteJack;
            }
        }

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;

            // Shapes are appended to the end of page.Shapes, not put back at their former indexes.
            // The jack goes in before its children.
            page.Shapes.Add(jack);
            jack.Childs.ForEach(c => page.Shapes.Add(c));
            parent.AddChild(jack);

            handler?.Invoke(editor, new JackEventArgs(jack, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;

            // Children are removed before the jack itself.
            jack.Childs.ForEach(c => page.Shapes.Remove(c));
            page.Shapes.Remove(jack);
            parent.RemoveChild(jack);

            handler?.Invoke(editor, new JackEventArgs(jack, executed));
        }
    }
}
