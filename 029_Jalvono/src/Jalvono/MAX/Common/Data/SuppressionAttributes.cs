using System;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// The drill-down suppression set on a nugget and whether mapped account information is used.
    /// </summary>
    [Serializable]
    public class SuppressionAttributes : ICloneable
    {
        public SuppressionAttributes()
        {
        }

        public SuppressionAttributes(DrillDownSuppressionTypes drillDownSuppression)
        {
            this.DrillDownSuppression = drillDownSuppression;
        }

        public DrillDownSuppressionTypes DrillDownSuppression { get; set; }

        public AttributeValueType UseMappedAccountInfo { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
