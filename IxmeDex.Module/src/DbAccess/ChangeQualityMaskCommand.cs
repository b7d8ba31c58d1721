/*
 * Undoable change of an association's 16-bit QualityMask. Execute saves the current mask and
 * writes the new one, and Cancel writes the saved mask back. The handler, which defaults to null,
 * receives the association and whether the step was an execute.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
     public class ChangeQualityMaskCommand : DatabaseCommand
    {
        protected readonly Association association;
        protected readonly ushort qualityMask;
        protected readonly EventHandler<CommandAssociationEventArgs> handler;
        /// <summary>
        /// The holder is created with the field, so save_mask stays 0 until the first Execute;
        /// Cancel relies on Execute having run first.
        /// </summary>
        private SaveQualityMask save_quality_mask = new SaveQualityMask();

        public ChangeQualityMaskCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
           Association association, ushort qualityMask, EventHandler<CommandAssociationEventArgs> handler = null) :
           base(editor, databaseService, logicChain, cmdTittle)
        {
            this.association = association ?? throw new ArgumentNullException(nameof(association));
            this.qualityMask = qualityMask;
            this.handler = handler;
        }

        protected override void Execute()
        {
            save_quality_mask.save_mask = association.QualityMask;

            association.QualityMask = qualityMask;
            handler?.Invoke(editor, new CommandAssociationEventArgs(association, true));
        }

        protected override void Cancel()
        {
            association.QualityMask = save_quality_mask.save_mask;
            handler?.Invoke(editor, new CommandAssociationEventArgs(association, false));
        }

        private class SaveQualityMask
        {
            public ushort save_mask;
        }
   }
}
