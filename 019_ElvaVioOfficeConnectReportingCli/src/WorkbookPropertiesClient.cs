/*
 * Reads, writes and deletes named custom document properties on a late-bound COM collection passed
 * in at construction, storing every value as a string. The public sync methods call private
 * helpers, and the async variants do the same work on the calling thread and return an already
 * completed task. Each operation first finds the property through a linear, case-sensitive name
 * scan in GetProperty, which also logs certain COM errors and reports them as a missing property.
 * Values are converted to and from strings with the TypeConverter for T, using the invariant
 * culture.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Provides Custom Document property support for Excel workbooks.
    /// </summary>
    internal class WorkbookPropertiesClient : ICustomPropertiesClient
    {
        private readonly dynamic customDocumentProperties;

        public WorkbookPropertiesClient(dynamic customDocumentProperties)
        {
            this.customDocumentProperties = customDocumentProperties ?? throw new ArgumentNullException(nameof(customDocumentProperties));
        }

        public Task<T> GetValueAsync<T>(string propertyName)
        {
            return Task.FromResult<T>(GetValue<T>(propertyName));
        }

        public T GetValue<T>(string propertyName)
        {
            return GetValueInternal<T>(propertyName);
        }

        public Task SetValueAsync<T>(string propertyName, T value)
        {
            SetValue(propertyName, value);
            return Task.CompletedTask;
        }

        public void SetValue<T>(string propertyName, T value)
        {
            SetValueInternal(propertyName, value);
        }

        public Task RemovePropertyAsync(string propertyName)
        {
            RemoveProperty(propertyName);
            return Task.CompletedTask;
        }

        public void RemoveProperty(string propertyName)
        {
            RemovePropertyInternal(propertyName);
        }

        /// <returns>
        /// Either the property or null if it does not exist.
        /// </returns>
        private dynamic GetProperty(string propertyName)
        {
            try
            {
                // An empty collection returns null without enumerating it.
                if (customDocumentProperties.Count == 0)
                {
                    return null;
                }

                foreach (dynamic property in customDocumentProperties)
                {
                    if (property.Name.Equals(propertyName, StringComparison.Ordinal))
                    {
                        return property;
                    }
                }
            }
            catch (COMException cex) when (cex.ErrorCode == unchecked((int)0x800401A8))
            {
                // inaccessible.
                ElvaVio.Common.Logger.WriteVerbose("Cannot get CustomDocumentProperty \"{0}\". The Workbook is inaccessible.{1}{2}", propertyName, Environment.NewLine, cex.ToString());
            }
            catch (COMException exc) when (
                exc.ErrorCode == unchecked((int)0x800AC472) ||
                exc.ErrorCode == unchecked((int)0x8001010A))
            {
                // busy.
                // Sometimes the Excel Application Object is busy.
                ElvaVio.Common.Logger.WriteVerbose("Cannot get CustomDocumentProperty \"{0}\". The Excel application is busy.{1}{2}", propertyName, Environment.NewLine, exc.ToString());
            }

            // Reached when no name matches or after one of the logged COM errors, so callers
            // cannot tell a missing property from an inaccessible or busy workbook.
            return null;
        }

        private T GetValueInternal<T>(string propertyName)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter == null)
            {
                throw new NotSupportedException(FormattableString.Invariant($"Type, {typeof(T)} is not supported."));
            }

            dynamic prop = GetProperty(propertyName);
            if (prop != null)
            {
                try
                {
                    // For example, a stored "42" read with T as int converts to 42; text that the
                    // converter rejects with a FormatException is logged and falls through to the
                    // default.
                    return (T)converter.ConvertFromInvariantString(prop.Value);
                }
                catch (FormatException fex)
                {
                    ElvaVio.Common.Logger.LogException(fex, $"Error converting workbook property '{propertyName}' of type {typeof(T)}");
                }
            }

            // A missing property and an unparsable value both yield default(T), such as 0 for int
            // or null for string.
            return default(T);
        }

        private void SetValueInternal<T>(string propertyName, T value)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter == null)
            {
                throw new NotSupportedException(FormattableString.Invariant($"Type, {typeof(T)} is not supported."));
            }

            dynamic prop = GetProperty(propertyName);
            if (prop == null)
            {
                // A new property is added unlinked to content and typed as string whatever T is,
                // holding the invariant-string form of the value.
                customDocumentProperties.Add(propertyName, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString,
                                             converter.ConvertToInvariantString(value));
            }
            else
            {
                // An existing property is updated in place instead of being added again, so the
                // name is not duplicated.
                prop.Value = converter.ConvertToInvariantString(value);
            }
        }

        private void RemovePropertyInternal(string propertyName)
        {
            dynamic prop = GetProperty(propertyName);
            // Removing a name that is not found, or that could not be read because of a logged COM
            // error, does nothing.
            prop?.Delete();
        }
    }
}
