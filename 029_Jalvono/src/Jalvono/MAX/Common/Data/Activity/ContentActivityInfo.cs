/*
 * Extends the activity record with who is acting on a content item and how: description, operation
 * type, user name and email, progression status, lock owner and a modified stamp. Copying,
 * cloning, equality and the log string each call the base version first and then add these fields.
 * Equals leaves out LockedByUserName and Modified, so records that differ only there compare
 * equal.
 */
using System;
using System.Text;
using Jalvono.MAX.Common.DataModel;


namespace Jalvono.MAX.Common.Data.Activity
{
    [Serializable]
    public class ContentActivityInfo : ActivityInfo
    {
        /// <summary>
        /// This is the description that ContentSection.AssignNewSectionId writes when it resets a
        /// section's activity as a fresh creation.
        /// </summary>
        public static readonly string ACTIVITY_CREATE = "Create";

        #region constructors
        public ContentActivityInfo()
            : base()
        {}

        /// <summary>
        /// The base copy already carries EntityId, IsEntityLocked and ActivityState. This
        /// constructor adds the content fields on top.
        /// </summary>
        public ContentActivityInfo(ContentActivityInfo copy)
            : base(copy)
        {
            this.Description = copy.Description;
            this.OperationType = copy.OperationType;
            this.UserName = copy.UserName;
            this.UserEmail = copy.UserEmail;
            this.IsEntityLocked = copy.IsEntityLocked;
            this.ProgressionStatus = copy.ProgressionStatus;
            this.LockedByUserName = copy.LockedByUserName;
            this.Modified = copy.Modified;
        }
        #endregion

        #region properties

        public string Description
        {
            get;
            set;
        }

        public OperationType OperationType
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string UserEmail
        {
            get;
            set;
        }

        public ProgressionStatus ProgressionStatus
        {
            get;
            set;
        }

        public string LockedByUserName
        {
            get;
            set;
        }

        public string Modified
        {
            get;
            set;
        }

        #endregion

        // This function is used for logging purpose.
        public override string ToString()
        {
            string undefined = "not defined";
            StringBuilder strBuilder = new StringBuilder();
            // UserName and UserEmail are passed through as they are, so String.Format writes a
            // null one as empty text. Description, by contrast, logs "not defined".
            strBuilder.AppendFormat("Base:{0}, Description:{1}, OperationType:{2}, UserName:{3}, UserEmail:{4}, ProgressionStatus{5}",
                base.ToString(),
                this.Description == null ? undefined : this.Description,
                this.OperationType.ToString(),
                this.UserName,
                this.UserEmail,
                this.ProgressionStatus.ToString());
            return strBuilder.ToString();
        }

        public override bool Equals(object obj)
        {
            ContentActivityInfo copy = obj as ContentActivityInfo;
            if (copy == null)
            {
                return false;
            }

            if (!base.Equals(obj))
                return false;

            if (!Utilities.CheckEquals(this.Description, copy.Description))
                return false;

            if (!Utilities.CheckEquals(this.OperationType, copy.OperationType))
                return false;

            if (!Utilities.CheckEquals(this.UserName, copy.UserName))
                return false;

            if (!Utilities.CheckEquals(this.UserEmail, copy.UserEmail))
                return false;
            
            if (!Utilities.CheckEquals(this.ProgressionStatus, copy.ProgressionStatus))
                return false;

            return true;
        }

        /// <summary>
        /// As in the base, the hash ignores the content fields, so it stays stable while user or
        /// status values change.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        public override object Clone()
        {
            return new ContentActivityInfo(this);
        }
    }
}
