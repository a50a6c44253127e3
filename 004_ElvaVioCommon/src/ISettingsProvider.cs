using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// This interface provides standard API calls for reading settings from a provider.
    /// </summary>
    public interface ISettingsProvider
    {
        /// <remarks>
        /// This type *must* be a value type (such as struct, System.Guid, System.Int32, etc) and cannot be changed for any given value name
        /// </remarks>
        /// <exception cref="ArgumentException">
        ///    this exception is thrown if type T does not match (or is impossible to convert to) the stored type
        /// </exception>
        T GetValue<T>(string valueName) where T : struct;

        /// <remarks>
        /// This type *must* be a value type (such as struct, System.Guid, System.Int32, etc) and cannot be changed for any given value name
        /// </remarks>
        /// <exception cref="ArgumentException">
        ///    if type T does not match (or is impossible to convert to) the stored type
        /// </exception>
        T GetValue<T>(string valueName, T defaultValue) where T : struct;

        /// <remarks>
        /// This type *must* be a value type (such as struct, System.Guid, System.Int32, etc) and cannot be changed for any given value name
        /// </remarks>
        /// <exception cref="ArgumentException">
        ///    if type T does not match (or is impossible to convert to) the stored type
        /// </exception>
        T GetValue<T>(string valueName, T defaultValue, bool cacheValue) where T : struct;

        /// <summary>
        /// String overloads mirror the generic ones for reference types, since the generic form is
        /// constrained to value types and cannot carry a string.
        /// </summary>
        string GetValue(string valueName);
        string GetValue(string valueName, string defaultValue);
        string GetValue(string valueName, string defaultValue, bool cacheValue);

        /// <summary>
        /// Binary values get their own overloads because byte[] is a reference type and cannot pass
        /// the struct constraint on GetValue.
        /// </summary>
        byte[] GetBinaryValue(string valueName);
        byte[] GetBinaryValue(string valueName, byte[] defaultValue);
        byte[] GetBinaryValue(string valueName, byte[] defaultValue, bool cacheValue);

        /// <summary>
        /// Returns every name and value that the provider holds.
        /// </summary>
        KeyValuePairEnumerable<string, object> GetValuePairs();
    }
}
