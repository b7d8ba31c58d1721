using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Drawio.Commands
{
    /// <summary>
    /// Runs its child commands as one step. Both execute and undo go through them in the same
    /// forward order.
    /// </summary>
    public class CompositeCommand : Command
    {
        readonly Command[] commands;
        readonly string title;

        public CompositeCommand(DrawingEditor editor, string title, params Command[] cmdList) : base(editor)
        {
            // An empty group is refused, so every composite does at least one thing.
            if (cmdList == null || cmdList.Length == 0)
                throw new ArgumentNullException("cmdList");

            commands = cmdList.ToArray();
            this.title = title;
        }

        public override string Title => title;
        public IEnumerable<Command> Commands => commands;

        protected override void Cancel()
        {
            foreach (var c in commands)
                c.PerformCancel();
        }

        protected override void Execute()
        {
            foreach (var c in commands)
                c.PerformExecute();
        }
    }
}
