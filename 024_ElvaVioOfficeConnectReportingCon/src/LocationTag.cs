/*
 * Records a cell location on a sheet; combining two tags on one sheet yields the larger row and
 * larger column of both.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
	public class LocationTag : IObjectTag
	{
		public Guid SheetKey { get; }
		public CellAddress Address { get; }

		public bool CanBeCombined => true;

		public LocationTag(Guid sheetKey, CellAddress address)
		{
			this.SheetKey = sheetKey;
			this.Address = address;
		}

		public IObjectTag Combine(IObjectTag tag)
		{
			// A non-location tag, another sheet or an equal address leaves this tag unchanged.
			if (!(tag is LocationTag lt) || this.SheetKey != lt.SheetKey || this.Address.Equals(lt.Address))
			{
				return this;
			}

			// For example, (2,5) and (4,3) combine to (4,5), which need not match either input.
			var maxRow = Math.Max(this.Address.Row, lt.Address.Row);
			var maxCol = Math.Max(this.Address.Column, lt.Address.Column);
			return new LocationTag(this.SheetKey, new CellAddress(maxRow, maxCol));
		}
	}
}
