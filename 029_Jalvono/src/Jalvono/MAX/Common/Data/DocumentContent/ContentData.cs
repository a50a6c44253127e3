using System;
using System.Collections.Generic;
using Jalvono.MAX.Common.DataModel;

namespace Jalvono.MAX.Common.Data.DocumentContent
{
    /// <summary>
    /// A change of the activity (check-out state) of a content section: who makes it, why, and the
    /// state the section is left in.
    /// </summary>
    [Serializable]
    public class ContentData
    {
        public Guid Id { get; set; }

        public string UserName { get; set; }

        public string UserEmail { get; set; }

        public string Reason { get; set; }

        public bool Locked { get; set; }

        public int Index { get; set; }

        public ActivityState State { get; set; }

        public OperationType OperationType { get; set; }

        public ProgressionStatus Status { get; set; }

        public List<ActivityHeader> ActivityHeaders { get; set; }
    }
}
