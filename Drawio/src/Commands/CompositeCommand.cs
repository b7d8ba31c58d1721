using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Drawio.Commands
{
    /// <summary>
    /// Runs its child commands as one step. Execute goes through them in forward order and
    /// undo in reverse order.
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
            for (int i = commands.Length - 1; i >= 0; i--)
                commands[i].PerformCancel();
        }

        protected override void Execute()
        {
            foreach (var c in commands)
                c.PerformExecute();
        }
    }
}
