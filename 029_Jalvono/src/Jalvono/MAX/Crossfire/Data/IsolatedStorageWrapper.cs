using System;
using System.IO.IsolatedStorage;
using System.IO;
using ElvaVio.Common;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// Wrapper class for managing IsolatedStorage files
    /// </summary>
    public sealed class IsolatedStorageWrapper
    {
        /// <summary>
        /// prevent others from instantiating this
        /// </summary>
        private IsolatedStorageWrapper()
        {
        }


        /// <summary>
        /// attempt to write the data to an isolated storage file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        public static void WriteBinaryData(string filename, Object data)
        {
            IsolatedStorageFile store = null;
            IsolatedStorageFileStream input = null;
            try 
           	{
                // open the store and the output stream
                store = IsolatedStorageFile.GetUserStoreForAssembly();
	            // FileMode.Create overwrites any existing file with the same name. The names are
	            // new Guids.
	            input = new IsolatedStorageFileStream(filename, FileMode.Create, FileAccess.Write, store);

                // write the data
                Jalvono.MAX.Common.Data.Utilities.BinarySerializeObjectToFile(input, data);
	        }
	        catch (Exception e)
	        {
                // Write failures are only logged, so the caller cannot tell the items were not
                // saved. A later read of this file then fails.
                Logger.LogException(e);
	        }
            finally
            {
                // close the stuff
                if (input != null)
                    input.Close();
                if (store != null)
                    store.Close();
            }
        }

        /// <summary>
        /// attempt to read the data from an isolated storage file
        /// </summary>
        /// <param name="filename"></param>
        public static Object ReadBinaryData(string filename)
        {
            IsolatedStorageFile store = null;
            IsolatedStorageFileStream input = null;
            try
            {
                // open the store and the input stream
                store = IsolatedStorageFile.GetUserStoreForAssembly();
                // Unlike WriteBinaryData, this lets exceptions escape. ReadFromDisc catches them
                // and treats the stack as empty.
                input = new IsolatedStorageFileStream(filename, FileMode.Open, FileAccess.Read, store);

                // read and return the data
                return Jalvono.MAX.Common.Data.Utilities.BinaryDeserializeObjectFromFile(input);                

            }
            finally
            {
                // close the stuff
                if (input != null)
                    input.Close();
                if (store != null)
                    store.Close();
            }
        }

        /// <summary>
        /// Deletes a file in the per-user, per-assembly store. A missing file surfaces as an
        /// exception to the caller.
        /// </summary>
        public static void DeleteFile(string filename)
        {
            IsolatedStorageFile store = null;
            try
            {
                store = IsolatedStorageFile.GetUserStoreForAssembly();
                store.DeleteFile(filename);
            }
            finally
            {
                if (store != null)
                    store.Close();
            }
        }
    }
}
