/*
 * Groups a sheet name and an optional operation name with a CorrelationId generated anew for each
 * instance; OperationName stays null with the one-argument constructor.
 */
using System;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	public class SheetOperationProperties
	{
		public Guid CorrelationId { get; } = Guid.NewGuid();

		public string SheetName { get; }

		public string OperationName { get; }

		public SheetOperationProperties(string sheetName)
		{
			this.SheetName = sheetName;
		}

		public SheetOperationProperties(string sheetName, string operationName)
		{
			this.SheetName = sheetName;
			this.OperationName = operationName;
		}
	}
}
