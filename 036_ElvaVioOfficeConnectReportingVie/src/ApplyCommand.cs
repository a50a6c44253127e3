/*
 * Applies the selected tree items through ITreeActionsManager, optionally coordinating with an
 * explore view. If the explore view is at its root, it must collapse before applying; if it
 * cannot, nothing is applied. After a successful apply the explore view is expanded again.
 */
using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class ApplyCommand : BaseCommand
    {
        private readonly ITreeActionsManager treeActionsManager;
        private readonly IExploreViewModel exploreViewModel;

        public ApplyCommand(ITreeActionsManager treeActionsManager)
        {
            this.treeActionsManager = treeActionsManager ?? throw new ArgumentNullException(nameof(treeActionsManager));
        }
        
        public ApplyCommand(ITreeActionsManager treeActionsManager, IExploreViewModel exploreViewModel) : this(treeActionsManager)
        {
            this.exploreViewModel = exploreViewModel ?? throw new ArgumentNullException(nameof(exploreViewModel));
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            // The async check is run on the dispatcher captured by BaseCommand; a parameter that
            // is not a TreeItem list reaches the manager as null.
            return RunOnCurrentDispatcher(() => treeActionsManager.CanApply(CastItemsParameter(parameter)));
        }

        protected override void ExecuteInternal(object parameter)
        {
            if (exploreViewModel?.IsRoot() == true)
            {
                if (!exploreViewModel.CanCollapse())
                {
                    return;
                }
                exploreViewModel.Collapse();
            }

            // Expand runs only when Apply reports true.
            if (RunOnCurrentDispatcher(() => treeActionsManager.Apply(CastItemsParameter(parameter))))
            {
                exploreViewModel?.Expand();
            }
        }
    }
}
