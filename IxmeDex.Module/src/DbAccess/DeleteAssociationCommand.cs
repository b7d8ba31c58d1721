/*
 * Undoable removal of the association stored in a shape's Data. Execute takes it out of the chain
 * and Cancel appends it back. The handler receives the shape, not the association.
 */
using Drawio;

using System;

namespace IxmeDex.DbAccess
{
   public class DeleteAssociationCommand : DatabaseCommand
   {
      protected readonly Association association;
      protected readonly Shape bindingShape;
      protected readonly EventHandler<CommandShapeEventArgs> handler;

      public DeleteAssociationCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         Shape shape, EventHandler<CommandShapeEventArgs> handler) : base(editor, databaseService, logicChain, cmdTittle)
      {
         bindingShape = shape ?? throw new ArgumentNullException(nameof(shape));
         // Cast at construction, so a shape whose Data is not an Association throws here. No ID is
         // released, so the association keeps its ID while removed.
         association = (Association)shape.Data;
         this.handler = handler;
      }

      protected override void Execute()
      {
         logicChain.Associations.Remove(association);
         handler?.Invoke(editor, new CommandShapeEventArgs(bindingShape, true));
      }

      protected override void Cancel()
      {
         logicChain.Associations.Add(association);
         handler?.Invoke(editor, new CommandShapeEventArgs(bindingShape, false));
      }
   }
}
