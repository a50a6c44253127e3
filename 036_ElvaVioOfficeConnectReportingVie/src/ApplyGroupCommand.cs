/*
 * Applies tree items as one group, either the selected siblings or the immediate descendants of
 * the selected items, as fixed by the ApplyGroupSelection passed at construction. CanExecute
 * rejects null parameters, parameters that are not TreeItem lists, empty lists and lists holding
 * only nulls before asking the manager. Execute keeps an override cursor while it waits
 * synchronously on the async group apply.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class ApplyGroupCommand : BaseCommand
    {
        private readonly ITreeActionsManager treeActionsManager;
        private readonly ApplyGroupSelection applyGroupSelection;

        public ApplyGroupCommand(ITreeActionsManager treeActionsManager, ApplyGroupSelection applyGroupSelection)
        {
            this.treeActionsManager = treeActionsManager ?? throw new ArgumentNullException(nameof(treeActionsManager));
            this.applyGroupSelection = applyGroupSelection;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            // Null for anything but an IEnumerable<TreeItem>; IsNullOrEmpty below covers that
            // case.
            var treeItems = CastItemsParameter(parameter);

            if (treeItems.IsNullOrEmpty() || treeItems.All(item => item == null))
            {
                return false;
            }

            if (this.applyGroupSelection == ApplyGroupSelection.Selection)
            {
                return RunOnCurrentDispatcher(() => treeActionsManager.CanApplySiblingsAsGroup(treeItems));
            }

            return RunOnCurrentDispatcher(() => treeActionsManager.CanApplyImmediateDescendantsAsGroup(treeItems));
        }

        protected override void ExecuteInternal(object parameter)
        {
            if (parameter == null)
            {
                return;
            }

            // The using block keeps the override cursor object alive for the whole apply and
            // disposes it afterwards, even on an exception.
            using (new WpfOverrideCursor(Dispatcher.CurrentDispatcher))
            {
                var treeItems = CastItemsParameter(parameter);
                if (treeItems != null)
                {
                    if (this.applyGroupSelection == ApplyGroupSelection.Selection)
                    {
                        // Waits synchronously on the task; an exception comes out of GetResult and
                        // is logged by BaseCommand.Execute.
                        treeActionsManager.ApplySiblingsAsGroup(treeItems).GetAwaiter().GetResult();
                    }
                    else
                    {
                        treeActionsManager.ApplyImmediateDescendantsAsGroup(treeItems).GetAwaiter().GetResult();
                    }
                }
            }
        }

        /// <summary>
        /// Selection groups the selected items as siblings; Children groups the immediate
        /// descendants of the selected items.
        /// </summary>
        public enum ApplyGroupSelection
        {
            Selection,
            Children,
        }
    }
}
