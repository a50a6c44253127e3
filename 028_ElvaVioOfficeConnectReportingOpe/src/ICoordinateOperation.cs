namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Describes and executes a coordinate action.
    /// Use <see cref="ICoordinateOperationFactory.Create"/> to create an instance.
    /// </summary>
    public interface ICoordinateOperation
    {
        Task<bool> CanExecute();
        /// <summary>
        /// Takes a token so a running action can be stopped; CanExecute takes none.
        /// </summary>
        Task<CoordinateActionResult> Execute(CancellationToken cancellationToken);
    }
}
