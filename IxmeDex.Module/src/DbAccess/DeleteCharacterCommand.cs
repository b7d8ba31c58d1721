/*
 * Undoable deletion of a character from the chain. The ID is not released, so Cancel re-adds the
 * same object with its ID. The handler gets a null property after Execute and the character after
 * Cancel.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
   public class DeleteCharacterCommand : DatabaseCommand
   {
      protected readonly Character character;
      protected readonly EventHandler<CommandPropertyEventArgs> handler;

      public DeleteCharacterCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         Character character, EventHandler<CommandPropertyEventArgs> handler) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.character = character ?? throw new ArgumentNullException(nameof(character));
         this.handler = handler;
      }

      protected override void Execute()
      {
         logicChain.Characters.Remove(character);
         handler?.Invoke(editor, new CommandPropertyEventArgs(character.Tag, character.TemplProperty, null, true));
      }

      protected override void Cancel()
      {
         // The character is re-added at the end of Characters, so its position can differ from
         // where it was before the delete.
         logicChain.Characters.Add(character);
         handler?.Invoke(editor, new CommandPropertyEventArgs(character.Tag, character.TemplProperty, character, false));
      }
   }
}
