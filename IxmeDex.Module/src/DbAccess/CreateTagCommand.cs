/*
 * Undoable creation of a GenericTag of a given type, which can be bound to a drawing shape. The
 * constructor prepares the tag and remembers the shape's current Data. Execute assigns an ID and
 * an order, adds the tag to the chain and puts it in the shape. Cancel removes the tag, restores
 * the shape's previous Data, releases the ID and reports the previous tag.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
   public class CreateTagCommand : DatabaseCommand
   {
      protected readonly TemplTagType tagType;
      protected readonly ushort order;
      protected readonly EventHandler<CommandTagEventArgs> handler;
      public readonly GenericTag CurrentTag;
      public GenericTag WorkingTag { get { return CurrentTag; } }
      /// <summary>
      /// The value the shape carried before; it is cast to GenericTag in the constructor, so
      /// non-null Data of another type throws InvalidCastException there.
      /// </summary>
      private GenericTag previousTag;
      private Shape bindingShape;

      public CreateTagCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         Shape shape, TemplTagType tagType, ushort order, EventHandler<CommandTagEventArgs> handler) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.tagType = tagType ?? throw new ArgumentNullException(nameof(tagType));
         this.handler = handler;

         databaseService.CheckGenerateTagID(logicChain);
         CurrentTag = new GenericTag()
         {
            UnitType = tagType
         };
         this.order = order;

         bindingShape = shape;
         if (bindingShape != null)
            previousTag = (GenericTag)bindingShape.Data;
      }

      protected override void Execute()
      {
         CurrentTag.ID = databaseService.GenerateTagID(logicChain);
         // An order of 0 asks the service for a new one. For example, order 5 stays 5, while order
         // 0 becomes whatever GenerateNewOrder returns.
         CurrentTag.Order = (order == 0) ? databaseService.GenerateNewOrder(logicChain) : order;

         logicChain.Tags.Add(CurrentTag);
         if (bindingShape != null)
            bindingShape.Data = CurrentTag;
         handler?.Invoke(editor, new CommandTagEventArgs(CurrentTag, true));
      }

      protected override void Cancel()
      {
         logicChain.Tags.Remove(CurrentTag);
         if (bindingShape != null)
            bindingShape.Data = previousTag;
         databaseService.ReleaseLastTagID(logicChain);
         handler?.Invoke(editor, new CommandTagEventArgs(previousTag, false));
      }
   }
}
