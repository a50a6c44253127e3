using System;
using System.Windows.Forms;


namespace Jalvono.MAX.Common.Utilities
{
    /// <summary>
    /// Wraps a Cursor object that implements IDisposable to allow use of the Cursor object in a using statement.
    /// Automatically resets the cursor to the value it had before being set, on dispose.
    /// </summary>
	public class CursorHelper : IDisposable
    {
        private bool disposed;
        private readonly Cursor original;

        /// <summary>
        /// Leaves the cursor unchanged; Dispose still restores the one captured at construction.
        /// </summary>
        public CursorHelper() : this((Cursor)null)
        {
        }

        public CursorHelper(Cursor type)
        {
            // Captured before any change so Dispose can put it back.
            original = Cursor.Current;

            if (type != null)
            {
                Cursor.Current = type;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls restore only once, so a cursor set later by
            // other code is not overwritten again.
            if (!disposed)
            {
                Cursor.Current = original;
                disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Runs only when Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~CursorHelper()
        {
            Dispose(false);
        }
    }
}
