/*
 * Base for the reporting commands. It wraps CanExecute and Execute so that exceptions are logged
 * and swallowed unless critical, and a failed CanExecute reports false. CanExecuteChanged is
 * routed to CommandManager.RequerySuggested, so WPF re-queries the commands itself and subclasses
 * never raise the event. Helpers turn TreeItem parameters into ITreeItem values and run async
 * checks on the dispatcher captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public abstract class BaseCommand : ICommand
    {
        /// <summary>
        /// Captured when the command is constructed, so the constructing thread decides which
        /// dispatcher RunOnCurrentDispatcher uses.
        /// </summary>
        private readonly Dispatcher currentDispatcher = Dispatcher.CurrentDispatcher;

        protected BaseCommand()
        {
        }

        protected abstract void ExecuteInternal(object parameter);

        protected abstract bool CanExecuteInternal(object parameter);

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            try
            {
                return CanExecuteInternal(parameter);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                if (ex.IsCriticalException())
                {
                    throw;
                }
                return false;
            }
        }

        public void Execute(object parameter)
        {
            try
            {
                ExecuteInternal(parameter);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                if (ex.IsCriticalException())
                {
                    throw;
                }
            }
        }

        protected static IEnumerable<ITreeItem> CastItemsParameter(object parameter)
        {
            if (parameter is IEnumerable<TreeItem> treeItemsEnumerable)
            {
                // Deferred: the Select and Cast run only when enumerated, and Cast throws then if
                // a Value is not an ITreeItem.
                return treeItemsEnumerable.Select(i => i.Value).Cast<ITreeItem>();
            }

            // Null, or any other parameter type, yields null rather than an empty sequence.
            return null;
        }

        protected T RunOnCurrentDispatcher<T>(Func<Task<T>> func)
        {
            // The task is started on the captured dispatcher and its result is waited for. On the
            // dispatcher's own thread, messages keep being pumped while waiting.
            var task = this.currentDispatcher.Invoke(func);
            // Off the dispatcher thread, GetResult below simply blocks. On that thread, the nested
            // frame runs until the thread-pool continuation clears Continue, which happens once
            // the task completes.
            if (this.currentDispatcher.CheckAccess() && !task.IsCompleted)
            {
                var frame = new DispatcherFrame();
                task.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
                Dispatcher.PushFrame(frame);
            }

            // Returns the result, or rethrows the task's first exception without an
            // AggregateException wrapper.
            return task.GetAwaiter().GetResult();
        }
    }
}
