/*
 * Models one node in a tree of document content sections: a name, a parent id, a position index,
 * an XBRL-only flag, child sections, and a ContentActivityInfo recording who holds the lock. The
 * lock queries implement ILockableItem by reading that activity info, and they compare user names
 * without regard to case. Every constructor runs Init, so the activity info and the child list
 * start out non-null. AssignNewSectionId walks the whole subtree, giving every node a fresh id and
 * a reset, unlocked activity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Data.Activity;
using Jalvono.MAX.Common.Data.Persistence;
using Jalvono.MAX.Common.DataModel;


namespace Jalvono.MAX.Common.Data.DocumentContent
{
    [Serializable]
    public class ContentSection : DtoEntity, ILockableItem   //defined in Jalvono.MAX.Common.Data.Interfaces
    {
        /// <summary>
        /// Being private, this field is skipped by XmlSerializer, and the IsNewItem property is
        /// marked XmlIgnore too, so the flag never round-trips through XML.
        /// </summary>
        private bool isNewItem = false;

        #region Constructors

        public ContentSection()
            : base()
        {
            this.Init();
        }

        public ContentSection(Guid id)
            : base(id)
        {
            this.Init();
        }

        /// <summary>
        /// No id is passed on, so the record id comes from the base's parameterless constructor.
        /// Init does not touch Name, so setting Name before Init is harmless.
        /// </summary>
        public ContentSection(string name)
        {
            this.Name = name;
            this.Init();
        }

        /// <summary>
        /// Copy constructor: the activity info is cloned and Children is cloned through
        /// Utilities.CloneList, while Name, ParentId, Index and XbrlOnly are copied as plain values.
        /// IsNewItem is not carried over, so the copy keeps its default of false.
        /// </summary>
        public ContentSection(ContentSection copy)
            : base(copy)
        {
            this.Init();

            this.Name = copy.Name;
            this.ParentId = copy.ParentId;
            this.Index = copy.Index;
            this.XbrlOnly = copy.XbrlOnly;

            // Replaces the default activity that Init created. It throws if the source's
            // CurrentActivityInfo has been set to null.
            this.CurrentActivityInfo = copy.CurrentActivityInfo.Clone() as ContentActivityInfo; 
            this.Children = Utilities.CloneList(copy.Children);
        }
        #endregion

        #region Properties
        public string Name
        {
            get;
            set;
        }

        public string ParentId
        {
            get;
            set;
        }

        public int Index
        {
            get;
            set;
        }

        public bool XbrlOnly
        {
            get;
            set;
        }

        public List<ContentSection> Children
        {
            get;
            set;
        }


        [XmlIgnore]
        public bool IsNewItem
        {
            get
            {
                return isNewItem;
            }
            set
            {
                isNewItem = value;
            }
        }

        /// <summary>
        /// Because of XmlIgnore, a section read back through XmlSerializer keeps the fresh activity
        /// from Init (unlocked, no user, ProgressionStatus None) rather than any lock state it had
        /// when written.
        /// </summary>
        [XmlIgnore]
        public ContentActivityInfo CurrentActivityInfo
        {
            get;
            set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// With no user name set, the edit checks below treat a brand-new section as locked for
        /// edit until an owner is recorded.
        /// </summary>
        private void Init()
        {
            // Initialize ActivityInfo.
            CurrentActivityInfo = new ContentActivityInfo()
            {
                ProgressionStatus = ProgressionStatus.None
            };

            Children = new List<ContentSection>();
        }

        public bool IsLocked()
        {
            if (this.CurrentActivityInfo == null)
            {
                return false;
            }

            return this.CurrentActivityInfo.IsEntityLocked;
        }

        /// <summary>
        /// A null owner name returns false before any comparison. The comparison ignores case, so
        /// "ADMIN" matches "admin".
        /// </summary>
        public bool IsLockedBy(string userName)
        {
            if (this.CurrentActivityInfo == null || this.CurrentActivityInfo.UserName == null)
            {
                return false;
            }

            return this.CurrentActivityInfo.IsEntityLocked && this.CurrentActivityInfo.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A true result means the caller may not edit. False comes only when the section is locked
        /// by this same user and is not Unavailable. Every other case returns true: no user given,
        /// no activity, no owner name, Unavailable, locked by someone else, or not locked at all.
        /// </summary>
        public bool IsLockedForEdit(string userName)
        {
            if (string.IsNullOrEmpty(userName) || this.CurrentActivityInfo == null || this.CurrentActivityInfo.UserName == null)
            {
                return true;
            }

            if (this.IsUnavailableForEdit())
            {
                return true;
            }

            if (this.CurrentActivityInfo.IsEntityLocked && this.CurrentActivityInfo.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (this.CurrentActivityInfo.IsEntityLocked && !this.CurrentActivityInfo.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (!this.CurrentActivityInfo.IsEntityLocked)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This is not the inverse of IsLockedForEdit. Missing user or owner data gives false here,
        /// an unlocked section gives false, and Unavailable counts as held by another user. For
        /// example, a section locked by "b" and checked with "A" returns true.
        /// </summary>
        public bool IsLockedForEditByOtherUser(string userName)
        {
            if (string.IsNullOrEmpty(userName) || this.CurrentActivityInfo == null || this.CurrentActivityInfo.UserName == null)
            {
                return false;
            }

            if (this.IsUnavailableForEdit())
            {
                return true;
            }

            return CurrentActivityInfo.IsEntityLocked && !CurrentActivityInfo.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsUnavailableForEdit()
        {
            // The null-conditional makes a missing activity compare against null, which yields
            // false instead of throwing.
            return this.CurrentActivityInfo?.ActivityState.Equals(ActivityState.Unavailable) == true;
        }

        // This function is used for logging purpose.
        public override string ToString()
        {
            string undefined = "not defined";
            StringBuilder strBuilder = new StringBuilder();
            // The object id comes from base.ToString. This throws if CurrentActivityInfo has been
            // set to null.
            strBuilder.AppendFormat("ObjectId:{0}, Name:{1}, ParentId:{2}, Index:{3}, ContentActivityInfo:{4}",
                base.ToString(),
                this.Name == null ? undefined : this.Name,
                this.ParentId == null ? undefined : this.ParentId,
                this.Index.ToString(),
                this.CurrentActivityInfo.ToString());
            return strBuilder.ToString();
        }

        /// <summary>
        /// Index and the activity info take no part in equality, so sections that differ only in
        /// position or lock state compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ContentSection copy = obj as ContentSection;
            if (copy == null)
            {
                return false;
            }

            if (!base.Equals(obj))
                return false;

            if (!Utilities.CheckEquals(this.Name, copy.Name))
                return false;

            // ParentId is compared only when this instance has one. A null or empty ParentId here
            // matches any ParentId on the other side, so a.Equals(b) and b.Equals(a) can disagree.
            if (!string.IsNullOrEmpty(this.ParentId)
                && !Utilities.CheckEquals(this.ParentId, copy.ParentId))
                return false;

            if (!Utilities.CheckEquals(this.Children, copy.Children))
                return false;

            if (!Utilities.CheckEquals(this.XbrlOnly, copy.XbrlOnly))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// This function is only called when the content section 
        /// is created in a new app domain, like temp domain for op check,
        /// so that the unique id can be updated. The key thing is that
        /// the designer and crossfire must use the same section id.
        /// </summary>
        public void AssignNewSectionId()
        {
            // This throws if CurrentActivityInfo is null, since the reset below writes straight
            // into it.
            this.RecId = Guid.NewGuid();

            this.CurrentActivityInfo.ActivityState = ActivityState.None;
            this.CurrentActivityInfo.IsEntityLocked = false;
            this.CurrentActivityInfo.UserEmail = string.Empty;
            this.CurrentActivityInfo.UserName = string.Empty;
            this.CurrentActivityInfo.EntityId = this.RecId.ToString();
            this.CurrentActivityInfo.Description = ContentActivityInfo.ACTIVITY_CREATE;
            this.CurrentActivityInfo.ProgressionStatus = ProgressionStatus.None;

            // Each child's ParentId is set to this node's new id before the child's own id changes
            // in the recursive call. Each grandchild then receives its parent's new id in turn,
            // keeping the parent links consistent down the tree.
            foreach (ContentSection childNode in Children)
            {
                childNode.ParentId = this.RecId.ToString();
                childNode.AssignNewSectionId();
            }
        }


        public override object Clone()
        {
            return new ContentSection(this);
        }
        #endregion
    }
}
