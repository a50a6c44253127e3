/*
 * Scope passed to find, replace and remove calls: selected sheets only, or the whole book.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
	public enum FindReplaceScope
	{
		SelectedSheets,
		Book
	}
}
