/*
 * Declares a synchronous and a task-based contract for running an action that reports an
 * ActionResult.
 */
namespace ElvaVio.OfficeConnect.Common
{
    using System.Threading.Tasks;

    #region Type IAction

    public interface IAction
    {
        ActionResult Execute();
    }

    #endregion Type IAction

    #region Type IAsyncAction

    public interface IAsyncAction
    {
        Task<ActionResult> ExecuteAsync();
    }

    #endregion Type IAsyncAction
}
