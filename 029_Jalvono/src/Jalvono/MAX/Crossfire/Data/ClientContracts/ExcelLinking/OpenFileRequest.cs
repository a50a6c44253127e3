/*
 * Request carrying the header of a library object to open.
 */
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Crossfire.Data.ClientContracts.ExcelLinking
{
    public class OpenFileRequest
    {

        public LibraryObjectHeader FiletoOpen { get; set; }



    }
}
