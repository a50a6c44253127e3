using System;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// A value placed in a cell by the designer: the kind of value it is.
    /// </summary>
    [Serializable]
    public class ExcelValue : ICloneable
    {
        public enum ValueType
        {
            None,
            FootNote
        }

        public ValueType MyValueType { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
