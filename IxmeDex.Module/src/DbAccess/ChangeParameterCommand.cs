/*
 * Undoable assignment of a new DataValue to a parameter. The old value is saved on construction,
 * Execute sets the new value and Cancel sets the saved value back. The handler is told of each
 * step.
 */
using Drawio;
using System;

namespace IxmeDex.DbAccess
{
   public class ChangeParameterCommand : DatabaseCommand
   {
      protected readonly Parameter parameter;
      protected readonly DataValue value;
      protected readonly EventHandler<CommandPropertyEventArgs> handler;
      private SaveParameterValue save_parameter;

      public ChangeParameterCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         Parameter parameter, DataValue value, EventHandler<CommandPropertyEventArgs> handler) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
         this.value = value ?? throw new ArgumentNullException(nameof(value));
         this.handler = handler;
         // Saved before any Execute runs. Only the new value is checked for null; the old value is
         // stored as found.
         this.save_parameter = new SaveParameterValue() { save_value = parameter.Value };
      }

      protected override void Execute()
      {
         parameter.Value = value;
         handler?.Invoke(editor, new CommandPropertyEventArgs(parameter.Tag, parameter.TemplProperty, parameter, true));
      }

      protected override void Cancel()
      {
         parameter.Value = save_parameter.save_value;
         handler?.Invoke(editor, new CommandPropertyEventArgs(parameter.Tag, parameter.TemplProperty, parameter, false));
      }

      private class SaveParameterValue
      {
         public DataValue save_value;
      }
   }
}
