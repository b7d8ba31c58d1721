/*
 * Undoable creation of a link from a source tag's template output to a destination tag's template
 * input. The constructor rejects null endpoints, calls CheckGenerateAssociationID and builds the
 * Association object once. Execute gives that object an ID and adds it to the chain's list, and
 * Cancel removes it and calls ReleaseLastAssociationID. Because the same instance is reused,
 * callers can keep hold of CurrentAssociation across undo and execute.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
    public class CreateAssociationCommand : DatabaseCommand
   {
      protected readonly GenericTag sourceTag;
      protected readonly TemplOutput templOutput;
      protected readonly GenericTag destinationTag;
      protected readonly TemplInput templInput;
      protected readonly EventHandler<CommandAssociationEventArgs> handler;
      public readonly Association CurrentAssociation;

      public CreateAssociationCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         GenericTag sourceTag, TemplOutput templOutput, GenericTag destinationTag, TemplInput templInput, EventHandler<CommandAssociationEventArgs> handler) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.sourceTag = sourceTag ?? throw new ArgumentNullException(nameof(sourceTag));
         this.templOutput = templOutput ?? throw new ArgumentNullException(nameof(templOutput));
         this.destinationTag = destinationTag ?? throw new ArgumentNullException(nameof(destinationTag));
         this.templInput = templInput ?? throw new ArgumentNullException(nameof(templInput));
         this.handler = handler;

         databaseService.CheckGenerateAssociationID(logicChain);
         CurrentAssociation = new Association()
         {
            Source = sourceTag,
            SrcOut = templOutput,
            Destination = destinationTag,
            DstIn = templInput
         };
      }

      protected override void Execute()
      {
         // The ID is drawn here on every Execute, not in the constructor, so each call pairs with
         // the ReleaseLastAssociationID call in Cancel.
         CurrentAssociation.ID = databaseService.GenerateAssociationID(logicChain);
         logicChain.Associations.Add(CurrentAssociation);
         handler?.Invoke(editor, new CommandAssociationEventArgs(CurrentAssociation, true));
      }

      protected override void Cancel()
      {
         // Cancel reverses Execute: the list removal comes first, then the ID release.
         logicChain.Associations.Remove(CurrentAssociation);
         databaseService.ReleaseLastAssociationID(logicChain);
         handler?.Invoke(editor, new CommandAssociationEventArgs(CurrentAssociation, false));
      }
   }
}
