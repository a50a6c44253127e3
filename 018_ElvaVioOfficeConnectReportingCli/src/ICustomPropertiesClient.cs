using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Client interface to access package custom properties.
    /// </summary>
    public interface ICustomPropertiesClient
    {
        /// <summary>
        /// Gets a value of type T for a known property name
        /// </summary>
        /// <typeparam name="T">Type of the value to read from properties.</typeparam>
        /// <param name="propertyName">Name of the property to read.</param>
        /// <returns>The current value of the property if value exists or default value of T if not.</returns>
        Task<T> GetValueAsync<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields |
            DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>(string propertyName);

        /// <summary>
        /// Gets a value of type T for a known property name
        /// </summary>
        /// <typeparam name="T">Type of the value to read from properties.</typeparam>
        /// <param name="propertyName">Name of the property to read.</param>
        /// <returns>The current value of the property if value exists or default value of T if not.</returns>
        T GetValue<T>(string propertyName);

        /// <summary>
        /// Sets the value of a known property.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="propertyName">Name of the property to update.</param>
        /// <param name="value">New value for the property.</param>
        Task SetValueAsync<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields |
            DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>(string propertyName, T value);

        /// <summary>
        /// Sets the value of a known property.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="propertyName">Name of the property to update.</param>
        /// <param name="value">New value for the property.</param>
        void SetValue<T>(string propertyName, T value);

        /// <summary>
        /// Removes a property.
        /// </summary>
        /// <param name="propertyName">Name of the property to remove.</param>
        Task RemovePropertyAsync(string propertyName);

        /// <summary>
        /// Removes a property.
        /// </summary>
        /// <param name="propertyName">Name of the property to remove.</param>
        void RemoveProperty(string propertyName);
    }
}
