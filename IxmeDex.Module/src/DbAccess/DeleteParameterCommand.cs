/*
 * Undoable removal of a parameter. Execute removes it from logicChain.Parameters and reports a
 * null property, and Cancel appends the same object again and reports it.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
   public class DeleteParameterCommand : DatabaseCommand
   {
      protected readonly Parameter parameter;
      protected readonly EventHandler<CommandPropertyEventArgs> handler;

      public DeleteParameterCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         Parameter parameter, EventHandler<CommandPropertyEventArgs> handler) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         // The parameter is held by reference for the command's whole life, so Cancel restores
         // this exact object with its ID unchanged.
         this.parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
         this.handler = handler;
      }

      protected override void Execute()
      {
         logicChain.Parameters.Remove(parameter);
         handler?.Invoke(editor, new CommandPropertyEventArgs(parameter.Tag, parameter.TemplProperty, null, true));
      }

      protected override void Cancel()
      {
         logicChain.Parameters.Add(parameter);
         handler?.Invoke(editor, new CommandPropertyEventArgs(parameter.Tag, parameter.TemplProperty, parameter, false));
      }
   }
}
