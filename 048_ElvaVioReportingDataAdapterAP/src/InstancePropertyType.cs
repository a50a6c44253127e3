namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// This file contains the InstancePropertyType enumeration.
    /// 
    /// The InstancePropertyType enumeration is a list of the possible meta data properties on an instance element type.
    /// </summary>
    internal enum InstancePropertyType
    {
        /// <summary>
        /// the effective date.
        /// </summary>
        EffectiveDate
    }
}
