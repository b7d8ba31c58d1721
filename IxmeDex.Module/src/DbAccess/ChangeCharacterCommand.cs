/*
 * Undoable edit of a character's string value: the constructor keeps the current value, Execute
 * writes the new one and Cancel puts the kept one back. Each step then calls the optional handler
 * with the editor as sender and an executed flag, true for Execute and false for Cancel.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
   public class ChangeCharacterCommand : DatabaseCommand
   {
      protected readonly Character character;
      protected readonly string value;
      protected readonly EventHandler<CommandPropertyEventArgs> handler;
      /// <summary>
      /// Captured once in the constructor rather than in Execute, so Cancel restores the value the
      /// character held when this command was built.
      /// </summary>
      private SaveCharacterValue save_character;

      public ChangeCharacterCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         Character character, string value, EventHandler<CommandPropertyEventArgs> handler) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.character = character ?? throw new ArgumentNullException(nameof(character));
         this.value = value ?? throw new ArgumentNullException(nameof(value));
         this.handler = handler;
         this.save_character = new SaveCharacterValue() { save_value = character.Value };
      }

      protected override void Execute()
      {
         character.Value = value;
         handler?.Invoke(editor, new CommandPropertyEventArgs(character.Tag, character.TemplProperty, character, true));
      }

      protected override void Cancel()
      {
         character.Value = save_character.save_value;
         handler?.Invoke(editor, new CommandPropertyEventArgs(character.Tag, character.TemplProperty, character, false));
      }

      private class SaveCharacterValue
      {
         public string save_value;
      }
   }
}
