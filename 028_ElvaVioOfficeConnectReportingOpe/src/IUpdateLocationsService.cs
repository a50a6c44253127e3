/*
 * Declares updating of locations for a book named by string, for the whole book or one sheet, each
 * in blocking and Task-based form. Every method takes deletePartsWithoutLocation. The UpdateAndGet
 * variants also return caches: a LocationCacheCollection for the book or an ILocationCache for one
 * sheet.
 */
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using Sheet = ElvaVio.OfficeConnect.DocumentModel.Sheet;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface IUpdateLocationsService
	{
		Task UpdateAsync(string bookName, bool deletePartsWithoutLocation);

		void Update(string bookName, bool deletePartsWithoutLocation);

		Task UpdateAsync(string bookName, Sheet sheet, bool deletePartsWithoutLocation);

		void Update(string bookName, Sheet sheet, bool deletePartsWithoutLocation);

		/// <summary>
		/// Book-wide variants return the whole LocationCacheCollection; the sheet variants below
		/// return a single ILocationCache.
		/// </summary>
		Task<LocationCacheCollection> UpdateAndGetLocationCachesAsync(string bookName, bool deletePartsWithoutLocation);

		LocationCacheCollection UpdateAndGetLocationCaches(string bookName, bool deletePartsWithoutLocation);

		Task<ILocationCache> UpdateAndGetLocationCacheAsync(string bookName, Sheet sheet, bool deletePartsWithoutLocation);

		ILocationCache UpdateAndGetLocationCache(string bookName, Sheet sheet, bool deletePartsWithoutLocation);
	}
}
