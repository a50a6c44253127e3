using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalvono.MAX.Common.Utilities
{
	/// <remarks>This should be extended if other localizations seem appropriate. Makes no effort to deal with regional issues at this time. Intended for English Language use.</remarks>
	public static class DateUtilities
	{
		private static string[] months = null;
		private static readonly object monthSync = new object();

		/// <summary>
		/// Built once from the culture current at first access and cached; later culture changes
		/// are not reflected. Every caller gets the same array instance.
		/// </summary>
		public static string[] Months
		{
			get
			{
				lock (monthSync)
				{
					if (months == null)
					{
						List<string> monthsList = new List<string>();
						DateTimeFormatInfo dtfi = CultureInfo.CurrentCulture.DateTimeFormat;
						// Each name list has 13 slots with an empty last one, so for en-US the
						// result is 24 items, full names first, then "Jan" to "Dec".
						monthsList.AddRange(dtfi.MonthNames.Where(m => !string.IsNullOrEmpty(m)));
						monthsList.AddRange(dtfi.AbbreviatedMonthNames.Where(m => !string.IsNullOrEmpty(m)));

						months = monthsList.ToArray();
					}
					return months;
				}
			}
		}
	}
}
