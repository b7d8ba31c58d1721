/*
 * Undoable creation of a Character holding a string value for a tag and template character. The
 * object is built once in the constructor, after CheckGenerateCharacterID. Execute gives it an ID
 * from the database service and adds it to the chain. Cancel removes it, calls
 * ReleaseLastCharacterID and passes the handler a null property.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
   public class CreateCharacterCommand : DatabaseCommand
   {
      protected readonly GenericTag tag;
      protected readonly TemplCharacter templCharacter;
      protected readonly string value;
      protected readonly EventHandler<CommandPropertyEventArgs> handler;
      private Character newCharacter;

      public CreateCharacterCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle,
         GenericTag tag, TemplCharacter templCharacter, string value, EventHandler<CommandPropertyEventArgs> handler = null) :
         base(editor, databaseService, logicChain, cmdTittle)
      {
         this.tag = tag ?? throw new ArgumentNullException(nameof(tag));
         this.templCharacter = templCharacter ?? throw new ArgumentNullException(nameof(templCharacter));
         this.value = value ?? throw new ArgumentNullException(nameof(value));
         this.handler = handler;

         databaseService.CheckGenerateCharacterID(logicChain);
         newCharacter = new Character()
         {
            Tag = tag,
            TemplProperty = templCharacter,
            Value = value
         };
      }

      protected override void Execute()
      {
         // The ID is assigned here rather than at construction, so each Execute is matched by the
         // ID release in Cancel.
         newCharacter.ID = databaseService.GenerateCharacterID(logicChain);
         logicChain.Characters.Add(newCharacter);
         handler?.Invoke(editor, new CommandPropertyEventArgs(tag, templCharacter, newCharacter, true));
      }

      protected override void Cancel()
      {
         logicChain.Characters.Remove(newCharacter);
         databaseService.ReleaseLastCharacterID(logicChain);
         handler?.Invoke(editor, new CommandPropertyEventArgs(tag, templCharacter, null, false));
      }
   }
}
