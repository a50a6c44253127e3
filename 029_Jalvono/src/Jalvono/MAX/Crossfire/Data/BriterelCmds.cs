using System;
using System.Collections;
using System.Collections.Generic;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Interfaces;


namespace Jalvono.MAX.Crossfire.Data
{
    #region BriterelCmd

    /// <summary>
    /// Base Undo Operation class
    /// </summary>
    [Serializable]
    public abstract class BriterelCmd
    {
        /// <summary>
        /// Document Data Manager
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public static IDocumentDataManager documentDataMgr = null;

        /// <summary>
        /// Description of the operation used in the Edit Menu
        /// </summary>
        protected string description = String.Empty;

        /// <summary>
        /// Type of the operation used in the Edit Menu
        /// </summary>
        protected string descriptionType = String.Empty;
        public string Description 
        { 
            get { return description; }
            set { description = value; }
        }
        public string DescriptionType
        {
            get { return descriptionType; }
            set { descriptionType = value; }
        }


        /// <summary>
        /// Keeps track of one of the objects being affected
        /// </summary>
        protected Guid designSheetKey = Guid.Empty;

        // keeps track of when this was last executed
        private DateTime timeStamp;
        public DateTime MyTimeStamp
        {
            get { return timeStamp;  }
        }


        // hide the default constructor
        protected BriterelCmd()
        {
        }

        protected BriterelCmd(string commandDescriptionType)
        {
            descriptionType = commandDescriptionType;
        }

        public bool Execute()
        {
            // Stamped before the steps run, so it records the attempt even when ExecuteStep fails.
            timeStamp = DateTime.Now;
            PreExecuteStep();
            
            // PostExecuteStep runs only on success and ExecuteFailureStep only on failure. Exactly
            // one of them runs after PreExecuteStep.
            bool retVal = ExecuteStep();
            if (retVal)
            {
                PostExecuteStep();
                return true;                
            }

            ExecuteFailureStep();
            return false;
        }


        protected virtual void PreExecuteStep() { }

        // every inherited class must support this (being a)
        // real multilevel undo architecture, and (b) an execute method.
        protected abstract bool ExecuteStep();

        protected virtual void PostExecuteStep() { }

        protected virtual void ExecuteFailureStep() { }

        /// <summary>
        /// Undo the action
        /// </summary>
        /// <returns>TRUE if the Undo succeeded, FALSE otherwise</returns>
        public abstract bool Undo();

        /// <summary>
        /// Redo the action assuming it was undone
        /// </summary>
        /// <returns></returns>
        public abstract bool Redo();
    }

    #endregion

    /// <summary>
    /// Briterel Data NEW stack container             
    /// </summary>
    public sealed class BriterelStackUnlimited 
    {
        // default because i am arbitrarily choosing this
        private static readonly int defaultStackSize = 10;

        /// <summary>
        /// Push, Pop and the setters lock on this. Clear does not take the lock.
        /// </summary>
        private object syncObject = new Object();
        // this is the main stack we use.  if we initialize it to the size we want this size to be
        // we will be optimized
        private ArrayList myStack = new ArrayList(defaultStackSize);
        // this stack is for keeping track of ALL flushed stacksout
        private Stack flushStack = new Stack();

        // number of items to flush when we flush
        private int numFlush = 5;
        public int NumFlush 
        { 
            set 
            {
                lock (syncObject)
                {
                    numFlush = value;
                }
            } 
        }

        // the size of the stack we want before we *TRY* to flush
        private int flushTriggerCount = defaultStackSize;
        public int FlushTriggerCount
        {
            set 
            {
                lock (syncObject)
                {
                    flushTriggerCount = value;
                    // Replacing the list throws away any items in memory that have not been
                    // flushed. Files already flushed are kept.
                    myStack = new ArrayList(value);
                }
            } 
        }

        public int Size
        {
            get 
            {
                lock (syncObject)
                {
                    // its possible this stack had numFlush items *and* its in
                    // the middle of being flushed, so we could be off by a little.  Strive to
                    // make numFlush small.
                    return (flushStack.Count * numFlush) + myStack.Count;
                }
            }
        }



        public BriterelStackUnlimited()
        {
        }

        ~BriterelStackUnlimited()
        {
            // The finalizer deletes flushed files, which does file I/O on the finalizer thread.
            Clear();
        }

        /// <summary>
        /// Pushes objects onto the stack.  If the stack reaches the flush
        /// trigger count, the oldest items are flushed to disc.
        /// </summary>
        /// <param name="obj"></param>
        public void Push(object obj)
        {
            lock (syncObject)
            {
                myStack.Add(obj);
                // With the defaults (trigger 10, flush 5), the 10th push writes the oldest 5 items
                // to one file and leaves 5 in memory.
                if (myStack.Count >= flushTriggerCount)
                {
                    FlushToDisc();
                }
                
            }
        }

        /// <summary>
        /// Pops an objects off the stack.  If the stack is empty, null
        /// is returned.
        /// </summary>
        /// <returns></returns>
        public object Pop()
        {
            int nIndex;

            lock (syncObject)
            {
                if (myStack.Count == 0)
                {
                    // Reloads the most recently flushed batch into memory only when the in-memory
                    // list is empty, so pops stay in LIFO order across files.
                    if (!ReadFromDisc())
                    {
                        // means isEmpty!
                        return null;
                    }
                }

                nIndex = myStack.Count -1;
                object retVal = myStack[nIndex];
                myStack.RemoveAt(nIndex);
                return retVal;
            }

        }

        public delegate void ReadItemsFromDiscDelegate(ArrayList stackItemsRead);
        public static event ReadItemsFromDiscDelegate ReadItemsFromDiscEvent;

        /// <summary>
        /// Empties the stack and flushed stacks.
        /// </summary>
        public void Clear()
        {
            myStack.Clear();

            // empty the flushed stack files
            int size = flushStack.Count;
            for (int i = 0; i < size; i++)
            {
                // the filename of the flush stack on the top of the stack
                string filename = flushStack.Pop() as string;

                // attempt to delete associated file
                IsolatedStorageWrapper.DeleteFile(filename);
            }           
        }


        /// <summary>
        /// Flushes stack to disc.  This is a private routine here.
        /// </summary>
        private void FlushToDisc() 
        {
            // copy the Array into an ArrayList for flushing 
            ArrayList newStack = new ArrayList(numFlush);
            // Takes items from index 0, the oldest end, so the newest items stay in memory. This
            // requires numFlush to be no larger than the list count.
            for (int i = 0; i < numFlush; ++i)
            {
                newStack.Add(myStack[0]);
                myStack.RemoveAt(0);
            }

            // generate a unique guid and store it in the flushQueue
            string filename = Guid.NewGuid().ToString() + ".rur";
            // The file name is pushed before the write, so a failed write leaves a name whose read
            // later fails.
            flushStack.Push(filename);
            IsolatedStorageWrapper.WriteBinaryData(filename, newStack);

        }

        private bool ReadFromDisc()
        {
            // check if flushQueue is empty, if so - return
            if (flushStack.Count <= 0)
            {
                return false;
            }

            // its possible this file is corrupt.  return false if it is
            // we dont want this exception to bomb the whole app if the 
            // file is corrupte
            try
            {
                // pop the file queue and read from disc into an ArrayList
                string filename = flushStack.Pop() as string;
                // If the file does not hold an ArrayList, readObjects is null, and myStack
                // becoming null makes the next Pop throw.
                ArrayList readObjects = IsolatedStorageWrapper.ReadBinaryData(filename) as ArrayList;
                if (ReadItemsFromDiscEvent != null)
                {
                    // Listeners run before the items become the stack. This is where CommandMgr
                    // sets the shared data manager.
                    ReadItemsFromDiscEvent(readObjects);
                }
    
                // use the objects read as the stack
                myStack = readObjects;

                // free up the isolated storage file
                IsolatedStorageWrapper.DeleteFile(filename);
            }
            catch
            {
                // The file name was already popped, so a corrupt batch is dropped and its file is
                // not deleted.
                return false;
            }

            return true;
        }

    }
}
