using System;
using System.ComponentModel;
using System.Reflection;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Reads the <see cref="DescriptionAttribute"/> text of the logged enum values.
    /// </summary>
    public static class EnumDescriptionExtensions
    {
        public static string GetDescription(this FeatureUse value)
        {
            return GetDescription((Enum)value);
        }

        public static string GetDescription(this UserActionOrigin value)
        {
            return GetDescription((Enum)value);
        }

        /// <summary>
        /// A value without a description, or with no member of its own, gives its name.
        /// </summary>
        private static string GetDescription(Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }
    }
}
