/*
 * Undoable creation of a Constant with a ConstantValue. The constructor checks the arguments,
 * calls CheckGenerateConstantID and prepares the object. Execute numbers it and appends it to
 * logicChain.Constants, and Cancel takes it out, returns the ID and notifies the handler.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
   public class CreateConstantCommand : DatabaseCommand
   {
      protected readonly GenericTag tag;
      protected readonly TemplConstant templConstant;
      protected readonly ConstantValue value;
      protected readonly EventHandler<CommandPropertyEventArgs> handler;
      /// <summary>
      /// One instance serves for the command's whole life. An undo followed by another Execute
      /// re-adds this same object, with an ID taken again from GenerateConstantID.
      /// </summary>
      private Constant newConstant;

      public CreateConstantCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         GenericTag tag, TemplConstant templConstant, ConstantValue value, EventHandler<CommandPropertyEventArgs> handler = null) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.tag = tag ?? throw new ArgumentNullException(nameof(tag));
         this.templConstant = templConstant ?? throw new ArgumentNullException(nameof(templConstant));
         this.value = value ?? throw new ArgumentNullException(nameof(value));
         this.handler = handler;

         databaseService.CheckGenerateConstantID(logicChain);
         newConstant = new Constant()
         {
            Tag = tag,
            TemplProperty = templConstant,
            Value = value
         };
      }

      protected override void Execute()
      {
         newConstant.ID = databaseService.GenerateConstantID(logicChain);
         logicChain.Constants.Add(newConstant);
         handler?.Invoke(editor, new CommandPropertyEventArgs(tag, templConstant, newConstant, true));
      }

      protected override void Cancel()
      {
         logicChain.Constants.Remove(newConstant);
         databaseService.ReleaseLastConstantID(logicChain);
         // Passing null as the property tells the handler the constant is no longer in the chain.
         // The tag and template still identify the slot it filled.
         handler?.Invoke(editor, new CommandPropertyEventArgs(tag, templConstant, null, false));
      }
   }
}
