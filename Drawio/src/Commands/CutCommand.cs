/*
 * Wraps a delete-shapes command supplied by the caller under the Cut title. It keeps the fragment
 * passed in, reachable through Fragment. Execute and Cancel both forward to the delete command,
 * and only Execute also marks the editor modified.
 */
using System;

namespace Drawio.Commands
{
    public sealed class CutCommand : Command
    {
        readonly DeleteShapesCommand delCommand;
        readonly Page page;

        public CutCommand(DrawingEditor editor, PageFragment frag, DeleteShapesCommand delCommand) : base(editor)
        {
            Fragment = frag ?? throw new ArgumentNullException("frag");
            // Both arguments are required; a null fragment or delete command throws at once.
            this.delCommand = delCommand ?? throw new ArgumentNullException("delCommand");

            page = editor.ActivePage;
        }

        public override string Title => Res.Resource.Cut;

        public PageFragment Fragment { get; }

        protected override void Cancel()
        {
            delCommand.PerformCancel();
        }

        protected override void Execute()
        {
            delCommand.PerformExecute();
            editor.IsModified = true;
        }
    }
}
