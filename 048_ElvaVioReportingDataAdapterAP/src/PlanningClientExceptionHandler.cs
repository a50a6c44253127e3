/*
 * Turns a planning client exception into a PlanningDataSourceException with the same message,
 * keeping the original as the inner exception; a null argument throws ArgumentNullException.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;

    using Planning.Client;

    internal class PlanningClientExceptionHandler : IPlanningClientExceptionHandler
    {
        /// <summary>
        /// Gets the data source exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public PlanningDataSourceException ToDataSourceException(PlanningClientException ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException(nameof(ex));
            }

            return new PlanningDataSourceException(ex.Message, ex);
        }
    }
}
