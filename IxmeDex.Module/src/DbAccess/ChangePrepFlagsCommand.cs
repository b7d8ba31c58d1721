/*
 * Undoable change of an association's PrepFlags byte, reported to the optional handler through
 * CommandAssociationEventArgs after each Execute and Cancel.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
   public class ChangePrepFlagsCommand : DatabaseCommand
   {
      protected readonly Association association;
      protected readonly byte prepFlags;
      protected readonly EventHandler<CommandAssociationEventArgs> handler;
      private SavePrepFlags save_prep_flags = new SavePrepFlags();

      public ChangePrepFlagsCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         Association association, byte prepFlags, EventHandler<CommandAssociationEventArgs> handler = null) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.association = association ?? throw new ArgumentNullException(nameof(association));
         this.prepFlags = prepFlags;
         this.handler = handler;
      }

      protected override void Execute()
      {
         // The old flags are read at Execute time rather than at construction, so each Execute
         // saves whatever is current then. Cancel depends on an earlier Execute, because the
         // holder starts at zero.
         save_prep_flags.save_flags = association.PrepFlags;

         association.PrepFlags = prepFlags;
         handler?.Invoke(editor, new CommandAssociationEventArgs(association, true));
      }

      protected override void Cancel()
      {
         association.PrepFlags = save_prep_flags.save_flags;
         handler?.Invoke(editor, new CommandAssociationEventArgs(association, false));
      }

      private class SavePrepFlags
      {
         public byte save_flags;
      }
   }
}
