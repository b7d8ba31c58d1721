/*
 * Undoable removal of a constant from logicChain.Constants; Cancel puts the same object back. No
 * ID is returned to the service, and the handler sees a null property after Execute and the
 * constant after Cancel.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
    public class DeleteConstantCommand : DatabaseCommand
   {
      protected readonly Constant constant;
      protected readonly EventHandler<CommandPropertyEventArgs> handler;

      public DeleteConstantCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         Constant constant, EventHandler<CommandPropertyEventArgs> handler) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.constant = constant ?? throw new ArgumentNullException(nameof(constant));
         this.handler = handler;
      }

      protected override void Execute()
      {
         // Tag and TemplProperty are still read from the object after removal; only the list
         // changes, not the constant itself.
         logicChain.Constants.Remove(constant);
         handler?.Invoke(editor, new CommandPropertyEventArgs(constant.Tag, constant.TemplProperty, null, true));
      }

      protected override void Cancel()
      {
         logicChain.Constants.Add(constant);
         handler?.Invoke(editor, new CommandPropertyEventArgs(constant.Tag, constant.TemplProperty, constant, false));
      }
   }
}
