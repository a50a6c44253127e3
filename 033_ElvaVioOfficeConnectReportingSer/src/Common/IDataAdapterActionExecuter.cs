using System;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common;

/// <summary>
/// Contract for the data adapter action executer.
/// </summary>
public interface IDataAdapterActionExecuter
{
    /// <summary>
    ///     Event raised when the credentials are updated.
    /// </summary>
    event EventHandler<CredentialUpdatedEventArgs> CredentialsUpdated;

    /// <summary>
    /// Executes a data adapter action. This method will call the appropriate data adapter service, login the user,
    /// and execute the action. If the user is not authenticated, the method will prompt the user to login.
    /// </summary>
    /// <typeparam name="TResult">The return type of the data adapter action.</typeparam>
    /// <param name="action">The action to execute.</param>
    /// <param name="adapterAccessor">The adapter accessor.</param>
    /// <param name="adapterId">The adapter id.</param>
    /// <param name="connectionInfo">The connection info.</param>
    /// <returns>The result of the data adapter action.</returns>
    Task<TResult> Execute<TResult>(Func<DataAdapterActionArguments, Task<TResult>> action,
        IDataAdapterAccessor adapterAccessor, int adapterId, ConnectionInfo connectionInfo);

    /// <summary>
    /// Executes a data adapter action. This method will call the appropriate data adapter service, login the user,
    /// and execute the action. If the user is not authenticated, the method will prompt the user to login.
    /// This method allows the caller to specify whether to only handle login exceptions.
    /// </summary>
    /// <typeparam name="TResult">The return type of the data adapter action.</typeparam>
    /// <param name="action">The action to execute.</param>
    /// <param name="adapterAccessor">The adapter accessor.</param>
    /// <param name="adapterId">The adapter id.</param>
    /// <param name="connectionInfo">The connection info.</param>
    /// <param name="onlyHandleLoginExceptions">A boolean value indicating whether to only handle login exceptions.</param>
    /// <returns>The result of the data adapter action.</returns>
    Task<TResult> Execute<TResult>(Func<DataAdapterActionArguments, Task<TResult>> action,
        IDataAdapterAccessor adapterAccessor, int adapterId, ConnectionInfo connectionInfo,
        bool onlyHandleLoginExceptions);

    /// <summary>
    /// Executes a data adapter action. This method will call the appropriate data adapter service, login the user,
    /// and execute the action. If the user is not authenticated, the method will prompt the user to login.
    /// This method allows the caller to specify whether to only handle login exceptions and also allows a token to be passed in
    /// that the caller can use to cancel the operation.
    /// </summary>
    /// <typeparam name="TResult">The return type of the data adapter action.</typeparam>
    /// <param name="action">The action to execute.</param>
    /// <param name="adapterAccessor">The adapter accessor.</param>
    /// <param name="adapterId">The adapter id.</param>
    /// <param name="connectionInfo">The connection info.</param>
    /// <param name="onlyHandleLoginExceptions">A boolean value indicating whether to only handle login exceptions.</param>
    /// <param name="operationToken">A token that the caller can use to cancel the operation.</param>
    /// <returns>The result of the data adapter action.</returns>
    Task<TResult> Execute<TResult>(Func<DataAdapterActionArguments, Task<TResult>> action,
        IDataAdapterAccessor adapterAccessor, int adapterId, ConnectionInfo connectionInfo,
        bool onlyHandleLoginExceptions, DataAdapterOperationToken operationToken);

    /// <summary>
    /// Executes a data adapter action. This method will call the appropriate data adapter service, login the user,
    /// and execute the action. If the user is not authenticated, the method will prompt the user to login.
    /// This method allows the caller to specify whether to only handle login exceptions and also allows a token to be passed in
    /// that the caller can use to cancel the operation.
    /// </summary>
    /// <typeparam name="TResult">The return type of the data adapter action.</typeparam>
    /// <param name="action">The action to execute.</param>
    /// <param name="adapterAccessor">The adapter accessor.</param>
    /// <param name="adapterId">The adapter id.</param>
    /// <param name="connectionInfoProvider">The connection info provider.</param>
    /// <param name="onlyHandleLoginExceptions">A boolean value indicating whether to only handle login exceptions.</param>
    /// <param name="operationToken">A token that the caller can use to cancel the operation.</param>
    /// <returns>The result of the data adapter action.</returns>
    Task<TResult> Execute<TResult>(Func<DataAdapterActionArguments, Task<TResult>> action,
        IDataAdapterAccessor adapterAccessor, int adapterId, IConnectionInfoProvider connectionInfoProvider,
        bool onlyHandleLoginExceptions, DataAdapterOperationToken operationToken);

    /// <summary>
    /// Cleans up any resources used by the data adapter action executer.
    /// </summary>
    void CleanUp();
}
