/*
 * Undoable replacement of a constant's ConstantValue. The value present at construction goes into
 * a private holder, Execute assigns the new value and Cancel assigns the held one back. Both call
 * the handler, if any, with the tag, the template property, the constant and a flag that is true
 * after Execute and false after Cancel.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
   public class ChangeConstantCommand : DatabaseCommand
   {
      protected readonly Constant constant;
      protected readonly ConstantValue value;
      protected readonly EventHandler<CommandPropertyEventArgs> handler;
      private SaveConstantValue save_constant;

      public ChangeConstantCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         Constant constant, ConstantValue value, EventHandler<CommandPropertyEventArgs> handler) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.constant = constant ?? throw new ArgumentNullException(nameof(constant));
         this.value = value ?? throw new ArgumentNullException(nameof(value));
         this.handler = handler;
         // The snapshot is taken here, not in Execute; if the constant changes between
         // construction and Execute, Cancel still returns the construction-time value.
         this.save_constant = new SaveConstantValue() { save_value = constant.Value };
      }

      protected override void Execute()
      {
         constant.Value = value;
         handler?.Invoke(editor, new CommandPropertyEventArgs(constant.Tag, constant.TemplProperty, constant, true));
      }

      protected override void Cancel()
      {
         constant.Value = save_constant.save_value;
         handler?.Invoke(editor, new CommandPropertyEventArgs(constant.Tag, constant.TemplProperty, constant, false));
      }

      private class SaveConstantValue
      {
         public ConstantValue save_value;
      }
   }
}
