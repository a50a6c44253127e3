namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
	using ElvaVio.Common;
	using ElvaVio.Planning.Client;
	using System;
	using System.Text.RegularExpressions;

	internal class FinancialClientExceptionHandler : IPlanningClientExceptionHandler
	{
		public PlanningDataSourceException ToDataSourceException(PlanningClientException ex)
		{
			if (ex == null)
			{
				throw new ArgumentNullException(nameof(ex));
			}

			// Matches a parenthesised "Id:..." tag, e.g. "Failed (Id:42)" gives "(Id:42)".
			var match = norlelixIdRegex.Match(ex.Message);

			if (match.Success)
			{
				// Remove the norlelix id from the message to present to the user in displayable message property.
				return new PlanningDataSourceException(ex.Message.Replace(match.Value, string.Empty), match.Value, ex);
			}

			return new PlanningDataSourceException(ex.Message, ex);
		}

		private static readonly Regex norlelixIdRegex = new Regex(@"\((Id:[^)]+)\)");
	}
}
