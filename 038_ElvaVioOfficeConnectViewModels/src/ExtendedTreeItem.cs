/*
 * Models an abstract tree node holding a name, id and value, with an initially empty child list
 * and an optional parent link.
 */
using System;
using System.Collections.ObjectModel;
using ElvaVio.OfficeConnect.Common;


namespace ElvaVio.OfficeConnect.ViewModels
{
    public abstract class ExtendedTreeItem<TValue, TItemType> : TreeItem<TValue> where TValue : class where TItemType : ITreeItem
    {
        public override ITreeItem Parent { get; set; }

        /// <summary>
        /// A newly built item reports false, since Children starts empty.
        /// </summary>
        public bool HasChildren => Children != null && Children.Count > 0;

        public override Collection<ITreeItem> Children { get; } = new Collection<ITreeItem>();

        protected ExtendedTreeItem(string name, int id, TValue value)
        {
            this.Name = name;
            this.Id = id;
            this.Value = value;
        }

        /// <summary>
        /// After the base constructor runs, a null parent throws ArgumentNullException; ParentId is
        /// copied from parent.Id, and the item is not added to the parent's Children.
        /// </summary>
        protected ExtendedTreeItem(string name, int id, ExtendedTreeItem<TValue, TItemType> parent, TValue value)
          : this(name, id, value)
        {
            if(parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
            this.Parent = parent;
            this.ParentId = parent.Id;
        }
       
    }
}
