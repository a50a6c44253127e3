/*
 * Declares tree exploration commands: collapse, expand (optionally by hierarchy type), expand to
 * level and modify expansion. Three of them have matching Can checks, and there is also a root
 * check.
 */
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public interface IExploreViewModel
    {
        bool CanCollapse();

        bool CanExpand();

        bool CanModifyExpansion();

        void Collapse();
        
        void Expand();

        void Expand(HierarchyType hierarchyType);

        void ExpandToLevel();

        void ModifyExpansion();

        bool IsRoot();
    }
}
