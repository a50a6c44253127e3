using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common;

/// <summary>
///     Contract for the data adapter message client.
/// </summary>
public interface IDataAdapterMessageClient
{
    /// <summary>
    ///     Handles the messages.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <returns>A task representing the work.</returns>
    Task HandleMessage(string message);

    /// <summary>
    ///     Handles the error message.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <returns>A task representing the work.</returns>
    Task HandleErrorMessage(string message);
}
