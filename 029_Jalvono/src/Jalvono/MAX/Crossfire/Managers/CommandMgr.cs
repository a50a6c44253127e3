using System;
using System.Collections;
using System.Collections.Generic;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data;

namespace Jalvono.MAX.Crossfire.Managers
{
    /// <summary>
    /// Singleton CommandMgr for adding/executing/removing commands
    /// from global BriterelCmd Stacks (Unlimited)
    /// </summary>
    public sealed class CommandMgr
    {
        // singleton holding the CommandMgr
        public static CommandMgr TheMgr
        {
            get { return theMgr; }
        }

        private static CommandMgr theMgr = new CommandMgr();        

        // hiding the constructor - we don't want this object to be created by static methods
        // we're using the singleton pattern
        private CommandMgr() 
        {
            // register for an event which happens when ItemsRead are read
            // back on the stack.
            BriterelStackUnlimited.ReadItemsFromDiscEvent += 
                new BriterelStackUnlimited.ReadItemsFromDiscDelegate(BriterelStackUnlimited_ReadItemsFromDiscEvent);
        }

        
        /// <summary>
        /// callback for an event thats raised by the BriterelStackUnlimited
        /// when it flushes a bunch of objects from disc.  We need to
        /// set the DocumentDataManager for each of these objects because
        /// we dont want to serialize this
        /// </summary>
        /// <param name="stackItemsRead"></param>
        private void BriterelStackUnlimited_ReadItemsFromDiscEvent(ArrayList stackItemsRead)
        {
            // ReadFromDisc passes null when the file held something other than an ArrayList.
            if (stackItemsRead != null)
            {
                for (int i = 0; i < stackItemsRead.Count; i++)
                {
                    BriterelCmd briterelCmd = stackItemsRead[i] as BriterelCmd;
                    if (briterelCmd != null)
                    {
                        // The field is static and shared by every command, so it is set once per
                        // BriterelCmd found rather than on each object. Deserialized commands need it
                        // because the field is NonSerialized.
                        BriterelCmd.documentDataMgr = DocumentDataManager.TheMgr;
                    }
                }
            }
        }
        

        // Undo or Redo Stack
        // these BriterelStackUnlimited objects have the capability to send itemsread to disc.
        private BriterelStackUnlimited stackCmdsUndo = new BriterelStackUnlimited();
        private BriterelStackUnlimited stackCmdsRedo = new BriterelStackUnlimited();

        // delegate to indicate to the outside world that a command has been executed successfully
        public delegate void ExecuteSuccessfulDelegate(string cmdDescription);       
        // Event members that wrap the above delegate definitions
        public event ExecuteSuccessfulDelegate ExecuteSuccessfulEvent = null;

        // delegate to indicate to the outside world that one or more undo commands have been executed successfully
        public delegate void UndoSuccessfulDelegate(List<string> listCmdDescriptions);
        // Event members that wrap the above delegate definitions
        public event UndoSuccessfulDelegate UndoSuccessfulEvent = null;

        // delegate to indicate to the outside world that a redo command has been executed successfully
        public delegate void RedoSuccessfulDelegate(List<string> listCmdDescriptions);
        // Event members that wrap the above delegate definitions
        public event RedoSuccessfulDelegate RedoSuccessfulEvent = null;

        // delegate to support the api that clears the global command stack
        public delegate void ClearCmdStackDelegate();
        public event ClearCmdStackDelegate ClearCmdStackEvent = null;

    
        /// <summary>
        /// performs a briterelCmd that was constructed outside of this class and notifies
        /// the outside world if the execute was successful
        /// </summary>
        /// <param name="briterelCmd"></param>
        /// <returns></returns>
        public bool Execute(BriterelCmd briterelCmd)
        {
            // whenever we execute a new BriterelCmd, whether its an undo command
            // or a new one, we empty the redoQueue
            stackCmdsRedo.Clear();

            // A failed command is never pushed to the undo stack here, and no event is raised for
            // it.
            if (briterelCmd.Execute())
            {
                stackCmdsUndo.Push(briterelCmd);
                // Copying the event to a local first would stop it from becoming null between this
                // check and the call.
                if (ExecuteSuccessfulEvent != null)
                {
                    // notify the outside world that a command was executed successfully
                    ExecuteSuccessfulEvent(briterelCmd.Description);
                }
                return true;
            }

            return false;
        }


        /// <summary>
        /// Performs one or more Undo commands.  Each undo command gets pops off
        /// the undo stack.  All the BriterelCmd's that are popped are pushed onto the
        /// redo stack
        /// </summary>
        /// <param name="numUndos"></param>
        public void Undo(int numUndos)
        {
            List<String> listCmdDescriptions = new List<string>();

            // If the undo stack runs out before numUndos, Pop returns null and the remaining
            // passes do nothing. A count of zero or less skips the loop and raises no event.
            for (int i = 0; i < numUndos; ++i)
            {
                // pop the last command
                BriterelCmd briterelCmdToRevert = stackCmdsUndo.Pop() as BriterelCmd;
                if (briterelCmdToRevert != null)
                {
                    bool retVal = briterelCmdToRevert.Undo();
                    // Only commands that undo successfully move to the redo stack, so the redo
                    // stack stays in step with the document state.
                    if (retVal)
                    {
                        stackCmdsRedo.Push(briterelCmdToRevert);
                        listCmdDescriptions.Add(briterelCmdToRevert.Description);                        
                    }
                    else
                    {
                        // if we fail, this cmd will be lost (popped from undo stack, never made its
                        // way to redo stack) we dont want this
                        // push it back onto the undo stack
                        stackCmdsUndo.Push(briterelCmdToRevert);
                        // Stops at the first failure so later commands are not undone over a state
                        // that was not reverted. The event below still reports the ones that did
                        // succeed.
                        break;
                    }
                }
            }
            // Listeners get one event for the whole batch, with the descriptions in the order the
            // commands were undone, most recent first.
            if (listCmdDescriptions.Count > 0 && UndoSuccessfulEvent != null)
            {
                // notify the outside world that a command was undone successfully
                UndoSuccessfulEvent(listCmdDescriptions);
            }
        }

        /// <summary>
        /// undoes one undo command
        /// </summary>
        public void Undo()
        {
            Undo(1);
        }

        /// <summary>
        /// Performs one or more Redo commands.  Each redo command gets pops off
        /// the redo stack.  All the BriterelCmd's that are popped are pushed onto the
        /// undo stack
        /// </summary>
        /// <param name="numRedos"></param>
        public void Redo(int numRedos)
        {
            List<String> listCmdDescriptions = new List<string>();

            // Mirrors Undo. Running out of redo items turns the remaining passes into no-ops.
            for (int i = 0; i < numRedos; ++i)
            {
                // pop the last command
                BriterelCmd briterelCmdToRevert = stackCmdsRedo.Pop() as BriterelCmd;
                if (briterelCmdToRevert != null)
                {
                    bool retVal = briterelCmdToRevert.Redo();
                    if (retVal)
                    {
                        stackCmdsUndo.Push(briterelCmdToRevert);
                        listCmdDescriptions.Add(briterelCmdToRevert.Description);
                    }
                    else
                    {
                        // if we fail, this cmd will be lost (popped from redo stack, never made its
                        // way to undo stack) we dont want this
                        // push it back onto the redo stack
                        stackCmdsRedo.Push(briterelCmdToRevert);
                        // Leaves the failed command on top of the redo stack so the next Redo
                        // tries it again first.
                        break;
                    }
                }
            }
            if (listCmdDescriptions.Count > 0 && RedoSuccessfulEvent != null)
            {
                // notify the outside world that a command was redone successfully
                RedoSuccessfulEvent(listCmdDescriptions);
            }
        }

        /// <summary>
        /// redoes one redo command
        /// </summary>
        public void Redo()
        {
            Redo(1);
        }

        /// <summary>
        /// Empties the undo and redo stacks
        /// </summary>
        public void Clear()
        {
            // Clearing each stack also deletes the isolated storage files that were flushed from
            // it.
            stackCmdsRedo.Clear();
            stackCmdsUndo.Clear();

            if (ClearCmdStackEvent != null)
            {
                ClearCmdStackEvent();
            }
        }        
    }
}
