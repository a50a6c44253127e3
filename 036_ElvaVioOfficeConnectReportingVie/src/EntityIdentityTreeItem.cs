/*
 * Tree item carrying an entity identity, built with or without a parent item, that marks itself
 * selectable when its identity is a report element identity.
 */
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Reporting.DataAdapter;


namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class EntityIdentityTreeItem
            : ExtendedTreeItem<EntityIdentity, EntityIdentityTreeItem>
    {
        public EntityIdentityTreeItem(string name, int id, EntityIdentity value)
            : base(name, id, value)
        {
            SetSelectable(value);
        }

        public EntityIdentityTreeItem(string name, int id, EntityIdentityTreeItem parent, EntityIdentity value)
            : base(name, id, parent, value)
        {
            SetSelectable(value);
        }

        private void SetSelectable(EntityIdentity value)
        {
            // Other identity kinds leave Selectable at whatever the base class set.
            if (value is ReportElementIdentity)
            {
                this.Selectable = true;
            }
        }
    }
}
