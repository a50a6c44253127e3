using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Stores typed settings as strings in a worksheet's custom properties, written and read
    /// through each type's TypeConverter in the invariant culture so values read the same under any
    /// locale.
    /// </summary>
    internal class WorksheetPropertiesClient : ICustomPropertiesClient
    {
        /// <summary>
        /// Custom properties
        /// </summary>
        private readonly Excel.CustomProperties customProperties;

        public WorksheetPropertiesClient(Excel.CustomProperties customProperties)
        {
            this.customProperties = customProperties ?? throw new ArgumentNullException(nameof(customProperties));
        }

        /// <inheritdoc />
        public Task<T> GetValueAsync<T>(string propertyName)
        {
            // The work is synchronous; the task is already complete when returned.
            var result = GetValue<T>(propertyName);
            return Task.FromResult(result);
        }

        /// <inheritdoc />
        public T GetValue<T>(string propertyName) => GetValueInternal<T>(propertyName);

        /// <inheritdoc />
        public Task SetValueAsync<T>(string propertyName, T value)
        {
            SetValue(propertyName, value);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void SetValue<T>(string propertyName, T value) => SetValueInternal(propertyName, value);

        /// <inheritdoc />
        public Task RemovePropertyAsync(string propertyName)
        {
            RemoveProperty(propertyName);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void RemoveProperty(string propertyName) => RemovePropertyInternal(propertyName);

        /// <summary>
        /// Names match by ordinal, case-sensitive comparison, and the first match wins if several
        /// share a name.
        /// </summary>
        private Excel.CustomProperty GetProperty(string propertyName) =>
            customProperties
                .OfType<Excel.CustomProperty>()
                .FirstOrDefault(prop => prop.Name.Equals(propertyName, StringComparison.Ordinal));
        
        /// <summary>
        /// Different versions of Excel have differen bahavior regarding
        /// access to a missing worksheet-level custom property.
        /// Old versions of Excel return an invalid value on access,
        /// newer versions of Excel throw an OutOfMemoryException.
        /// </summary>
        /// <param name="property">
        /// Property object
        /// </param>
        /// <param name="value">
        /// Property value
        /// </param>
        /// <returns>
        /// True, if <paramref name="value"/> can be used as property value.
        /// </returns>
        private static bool TryGetPropertyValue(Excel.CustomProperty property, out object value)
        {
            const string error = "Error getting worksheet property '{0}' value.";
            try
            {
                value = property.Value;
                return true;
            }
            catch (OutOfMemoryException e)
            {
                Logger.LogException(e, string.Format(error, property.Name));
                value = null;
                return false;
            }
        }

        private T GetValueInternal<T>(string propertyName)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter == null)
            {
                throw new NotSupportedException(FormattableString.Invariant($"Type, {typeof(T)} is not supported."));
            }

            // Note: Returns an object that may not use the .NET type system.
            //       In such cases, one must take note here and cast it as needed.
            var property = GetProperty(propertyName);
            // A missing property, or one whose value cannot be read, falls through to default(T)
            // rather than throwing.
            if (property != null && TryGetPropertyValue(property, out dynamic value))
            {
                try
                {
                    // The value is dynamic, so the overload is picked at run time; this expects
                    // the stored value to be a string as written by SetValueInternal.
                    return (T)converter.ConvertFromInvariantString(value);
                }
                catch (FormatException e)
                {
                    const string error = "Error converting worksheet property '{0}' of type {1}";
                    Logger.LogException(e, string.Format(error, propertyName, typeof(T)));
                }
            }

            return default(T);
        }

        private void SetValueInternal<T>(string propertyName, T value)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));

            // Per the comment at http://msdn.microsoft.com/en-us/library/system.componentmodel.typeconverter.aspx,
            // an exception is thrown if there's no TypeConverter associated with the type.
            if (converter == null)
            {
                throw new NotSupportedException(FormattableString.Invariant($"Type, {typeof(T)} is not supported."));
            }

            // Note: Returns an object that may not use the .NET type system.
            //       In such cases, one must take note here and cast it as needed.
            dynamic property = GetProperty(propertyName);
            // Adds the property when it is absent and overwrites it otherwise, so a name never
            // gets a second entry from this path.
            if (property == null)
            {
                customProperties.Add(propertyName, converter.ConvertToInvariantString(value));
            }
            else
            {
                property.Value = converter.ConvertToInvariantString(value);
            }
        }

        private void RemovePropertyInternal(string propertyName)
        {
            // Both null and empty names are rejected with ArgumentNullException; removing a name
            // that does not exist does nothing.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            var property = GetProperty(propertyName);
            property?.Delete();
        }
    }
}
