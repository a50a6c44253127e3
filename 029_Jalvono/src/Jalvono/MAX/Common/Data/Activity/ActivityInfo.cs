/*
 * Holds the lock and execution state of one entity's activity on top of DtoEntity, and decides
 * from that state whether a new activity on it should be refused. The copy constructor, Clone,
 * Equals and ToString all work from the same three fields: EntityId, IsEntityLocked and
 * ActivityState. ActivityId is neither copied nor compared, so two records that differ only in it
 * are equal.
 */
using System;
using System.Text;
using Jalvono.MAX.Common.Data.Persistence;
using Jalvono.MAX.Common.DataModel;


namespace Jalvono.MAX.Common.Data.Activity
{
    [Serializable]
    public class ActivityInfo : DtoEntity
    {
        public ActivityInfo()
            : base()
        {}

        public ActivityInfo(Guid id)
            : base(id)
        {}

        public ActivityInfo(ActivityInfo copy)
            : base(copy)
        {
            this.EntityId = copy.EntityId;
            this.IsEntityLocked = copy.IsEntityLocked;
            this.ActivityState = copy.ActivityState;
        }


        public string EntityId
        {
            get;
            set;
        }

        public string ActivityId
        {
            get;
            set;
        }

        public bool IsEntityLocked
        {
            get;
            set;
        }

        public ActivityState ActivityState
        {
            get;
            set;
        }

        public bool IsActivityNotAllowed()
        {
            bool result = false;
            // Refused only when both conditions hold. For example, Executing with the entity
            // unlocked returns false, and so does a locked entity whose state is Close.
            if (this.ActivityState == ActivityState.Executing && this.IsEntityLocked)
            {
                result = true;
            }

            return result;
        }

        public bool IsActivityNotAllowed(string id)
        {
            bool result = false;
            // new Guid(id) throws for null or for a string that is not a GUID. When the id names a
            // different record, the result is false and the state is never checked.
            if (this.RecId == new Guid(id))
            {
                result = this.IsActivityNotAllowed();
            }

            return result;
        }

        // This function is used for logging purpose.
        public override string ToString()
        {
            string undefined = "not defined";
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendFormat("RecId:{0}, EntityId:{1}, IsEntityLocked:{2}, ActivityState:{3}",
                this.RecId.ToString(),
                this.EntityId == null ? undefined : this.EntityId.ToString(),
                this.IsEntityLocked.ToString(),
                this.ActivityState.ToString());
            return strBuilder.ToString();
        }

        public override bool Equals(object obj)
        {
            ActivityInfo copy = obj as ActivityInfo;
            
            if (copy == null)
            {
                return false;
            }

            if (!base.Equals(obj))
                return false;

            if (!Utilities.CheckEquals(this.EntityId, copy.EntityId))
                return false;

            if (!Utilities.CheckEquals(this.IsEntityLocked, copy.IsEntityLocked))
                return false;

            if (!Utilities.CheckEquals(this.ActivityState, copy.ActivityState))
                return false;

            return true;
        }

        /// <summary>
        /// The hash comes from the base entity alone, so changing EntityId, the lock flag or the
        /// state does not move a record in a hash set, even though Equals compares them.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Goes through the copy constructor, so the clone gets the same three fields plus whatever
        /// the base copy carries.
        /// </summary>
        public override object Clone()
        {
            return new ActivityInfo(this);
        }
    }
}
