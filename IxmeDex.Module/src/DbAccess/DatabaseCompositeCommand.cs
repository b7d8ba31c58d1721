/*
 * Groups database commands into one undoable step and defines the EventArgs types that the
 * commands pass to their handlers. Execute defers to the base composite and then makes one handler
 * call for the whole group. Cancel undoes the child commands itself, from last to first, before
 * making its own call. Each args class carries the affected object and an Executed flag.
 */
using Drawio;
using Drawio.Commands;
using System;
using System.Collections.Generic;

namespace IxmeDex.DbAccess
{
   public class DatabaseCompositeCommand : CompositeCommand
   {
      protected readonly EventHandler<CommandDatabaseCompositeEventArgs> handler;
      /// <summary>
      /// An opaque object returned in the event args so the listener can tell which group ran; it
      /// is null, along with handler, when the first constructor is used.
      /// </summary>
      protected readonly object owner;

      public DatabaseCompositeCommand(DrawingEditor editor, string title, params Command[] cmdList) :
         base(editor, title, cmdList)
      {
      }

      public DatabaseCompositeCommand(DrawingEditor editor, string title, object owner, EventHandler<CommandDatabaseCompositeEventArgs> handler, params Command[] cmdList) :
         base(editor, title, cmdList)
      {
         this.owner = owner;
         this.handler = handler;
      }

      protected override void Execute()
      {
         base.Execute();
         handler?.Invoke(this, new CommandDatabaseCompositeEventArgs(owner, true));
      }

      protected override void Cancel()
      {
         // The children are copied to a fixed list before the loop runs. Walking from the last
         // index down to 0 cancels in reverse list order: for example, a list of create-tag then
         // create-parameter cancels the parameter first and the tag second.
         List<Command> cmdCopyDoneList = new List<Command>(Commands);
         for (int i = (cmdCopyDoneList.Count - 1); i >= 0; i--)
            cmdCopyDoneList[i].PerformCancel();

         handler?.Invoke(this, new CommandDatabaseCompositeEventArgs(owner, false));
      }
   }

   public class CommandShapeEventArgs : EventArgs
   {
      public CommandShapeEventArgs(Shape shape, bool executed)
      {
         CurrentShape = shape;
         Executed = executed;
      }

      public Shape CurrentShape { get; }
      public bool Executed { get; }
   }

   public class CommandTagEventArgs : EventArgs
   {
      public CommandTagEventArgs(GenericTag tag, bool executed)
      {
         CurrentTag = tag;
         Executed = executed;
      }

      public GenericTag CurrentTag { get; }
      public bool Executed { get; }
   }

   public class CommandPropertyEventArgs : EventArgs
   {
      /// <summary>
      /// Property is null when a create is cancelled or a delete is executed, and holds the
      /// affected object in the other cases.
      /// </summary>
      public CommandPropertyEventArgs(GenericTag tag, CustomTemplProperty templProperty, object property, bool executed)
      {
         Tag = tag;
         TemplProperty = templProperty;
         Property = property;
         Executed = executed;
      }

      public GenericTag Tag { get; }
      public CustomTemplProperty TemplProperty { get; }
      public object Property { get; }
      public bool Executed { get; }
   }

   public class CommandChangeTagOrderEventArgs : EventArgs
   {
      public CommandChangeTagOrderEventArgs(GenericTag tag, bool executed)
      {
         Tag = tag;
         Executed = executed;
      }

      public GenericTag Tag { get; }
      public bool Executed { get; }
   }

   public class CommandAssociationEventArgs : EventArgs
   {
      public CommandAssociationEventArgs(Association association, bool executed)
      {
         CurrentAssociation = association;
         Executed = executed;
      }

      public Association CurrentAssociation { get; }
      public bool Executed { get; }
   }

   public class CommandDatabaseCompositeEventArgs : EventArgs
   {
      public CommandDatabaseCompositeEventArgs(Object owner, bool executed)
      {
         Owner = owner;
         Executed = executed;
      }

      public object Owner { get; }
      public bool Executed { get; }
   }
}
