/*
 * Undoable creation of a Parameter with a DataValue for a tag and template parameter.
 * CheckGenerateParameterID is called up front. On Execute, GenerateParameterID numbers the object
 * before it joins logicChain.Parameters, and Cancel removes it and calls ReleaseLastParameterID.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
   public class CreateParameterCommand : DatabaseCommand
   {
      protected readonly GenericTag tag;
      protected readonly TemplParam templParameter;
      protected readonly DataValue value;
      protected readonly EventHandler<CommandPropertyEventArgs> handler;
      private Parameter newParameter;

      public CreateParameterCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         GenericTag tag, TemplParam templParameter, DataValue value, EventHandler<CommandPropertyEventArgs> handler = null) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.tag = tag ?? throw new ArgumentNullException(nameof(tag));
         this.templParameter = templParameter ?? throw new ArgumentNullException(nameof(templParameter));
         this.value = value ?? throw new ArgumentNullException(nameof(value));
         this.handler = handler;

         databaseService.CheckGenerateParameterID(logicChain);
         // The object is built before Execute so it already exists for the command to use, but it
         // gets no ID until Execute runs.
         newParameter = new Parameter();
         newParameter.Tag = tag;
         newParameter.TemplProperty = templParameter;
         newParameter.Value = value;
      }

      protected override void Execute()
      {
         newParameter.ID = databaseService.GenerateParameterID(logicChain);
         logicChain.Parameters.Add(newParameter);
         handler?.Invoke(editor, new CommandPropertyEventArgs(tag, templParameter, newParameter, true));
      }

      protected override void Cancel()
      {
         // Cancel undoes Execute in reverse order: the list removal comes first, then the ID
         // release, and the handler is called last with a null property.
         logicChain.Parameters.Remove(newParameter);
         databaseService.ReleaseLastParameterID(logicChain);
         handler?.Invoke(editor, new CommandPropertyEventArgs(tag, templParameter, null, false));
      }
   }
}
