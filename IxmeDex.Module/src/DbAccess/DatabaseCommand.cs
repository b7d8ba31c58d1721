/*
 * Abstract base for the undoable database edits. It rejects a null DatabaseService or LogicChain,
 * holds both for every subclass, and returns the given title, which may be null, as the command
 * title.
 */
using System;

using Drawio;

namespace IxmeDex.DbAccess
{
   public abstract class DatabaseCommand : Command
   {
      protected readonly DatabaseService databaseService;
      protected readonly LogicChain logicChain;
      private string cmdTittle;

      public DatabaseCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle) : base(editor)
      {
         this.databaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));
         this.logicChain = logicChain ?? throw new ArgumentNullException(nameof(logicChain));
         this.cmdTittle = cmdTittle;
      }

      public override string Title { get { return cmdTittle; } }
    }
}
