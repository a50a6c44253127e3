/*
 * Checks that the shared CommandMgr.TheMgr undoes the command it has just executed, using a
 * command whose Undo only counts its calls.
 */
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Managers;
using Xunit;

namespace Jalvono.MAX.Tests
{
    /// <summary>
    /// Undo of the commands the designer executes.
    /// </summary>
    public sealed class CommandMgrTests
    {
        [Fact]
        public void Undo_reverts_the_command_just_executed()
        {
            var command = new UndoCountingCommand();

            // Execute must report success before there is anything to undo.
            Assert.True(CommandMgr.TheMgr.Execute(command));
            CommandMgr.TheMgr.Undo();

            // Exactly one call: Undo reached this command once.
            Assert.Equal(1, command.Undone);
        }

        /// <summary>
        /// ExecuteStep and Redo succeed without doing anything, so the count is the only observable
        /// effect.
        /// </summary>
        private sealed class UndoCountingCommand : BriterelCmd
        {
            public int Undone { get; private set; }

            protected override bool ExecuteStep()
            {
                return true;
            }

            public override bool Undo()
            {
                this.Undone++;
                return true;
            }

            public override bool Redo()
            {
                return true;
            }
        }
    }
}
