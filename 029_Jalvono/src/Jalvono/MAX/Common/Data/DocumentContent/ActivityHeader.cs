using System;
using Jalvono.MAX.Common.DataModel;

namespace Jalvono.MAX.Common.Data.DocumentContent
{
    /// <summary>
    /// The kind of an activity on a content item and the reason given for it.
    /// </summary>
    [Serializable]
    public class ActivityHeader
    {
        public ActivityHeader(OperationType operationType, string description)
        {
            this.OperationType = operationType;
            this.Description = description;
        }

        public OperationType OperationType { get; }

        public string Description { get; }
    }
}
