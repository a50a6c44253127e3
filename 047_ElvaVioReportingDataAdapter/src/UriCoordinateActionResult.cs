using System;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>Return value of a generic URI coordinate action result.</summary>
	public class UriCoordinateActionResult : CoordinateActionResult<Uri>
	{
		/// <inheritdoc />
		public override CoordinateActionResultType ResultType => CoordinateActionResultType.Uri;

		/// <summary>Initialize unsuccessful result.</summary>
		public UriCoordinateActionResult(bool success)
			: base((Uri)null, success)
		{
		}

		/// <summary>Initialize a successful result with a URI value.</summary>
		public UriCoordinateActionResult(Uri uri)
			: base(Throw.IfNull<Uri>(uri, "uri"), true)
		{
		}
	}
}
