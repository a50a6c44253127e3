/*
 * Declares an exception type that adds no members; each constructor passes its arguments unchanged
 * to System.Exception.
 */
namespace ElvaVio.OfficeConnect.DocumentModel
{
	public class SheetLazyLoadException : System.Exception
	{
		public SheetLazyLoadException() : base() { }

		public SheetLazyLoadException( string message ) : base( message )
		{
		}

		public SheetLazyLoadException( string message, System.Exception inner ) : base( message, inner )
		{
		}
	}
}
