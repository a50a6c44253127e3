using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// This interface represents an identifier-aware version of <see cref="ISettingsProvider"/>. All existing API methods are modified to accept a "Scope" as well
    /// which scopes all of its requests. You will notice that no new API methods are added. Instead, all existing API methods are decorated with a new "scope" 
    /// parameter.
    /// </summary>
    public interface IMultiScopeSettingsProvider : ISettingsProvider
    {
        /// <remarks>
        /// This type *must* be a value type (such as struct, System.Guid, System.Int32, etc) and cannot be changed for any given value name
        /// </remarks>
        /// <exception cref="ArgumentException">
        ///    this exception is thrown if type T does not match (or is impossible to convert to) the type specified by the registry
        /// </exception>
        T GetValueFrom<T> (string scope, string valueName) where T : struct;

        /// <remarks>
        /// This type *must* be a value type (such as struct, System.Guid, System.Int32, etc) and cannot be changed for any given value name
        /// </remarks>
        /// <exception cref="ArgumentException">
        ///    if type T does not match (or is impossible to convert to) the type specified by the registry
        /// </exception>
        T GetValueFrom<T> (string scope, string valueName, T defaultValue) where T : struct;

        /// <remarks>
        /// This type *must* be a value type (such as struct, System.Guid, System.Int32, etc) and cannot be changed for any given value name
        /// </remarks>
        /// <exception cref="ArgumentException">
        ///    if type T does not match (or is impossible to convert to) the type specified by the registry
        /// </exception>
        T GetValueFrom<T> (string scope, string valueName, T defaultValue, bool cacheValue) where T : struct;

        /// <summary>
        /// String overloads mirror the generic ones for reference types, since the generic form is
        /// constrained to value types and cannot carry a string.
        /// </summary>
        string GetValueFrom (string scope, string valueName);
        string GetValueFrom (string scope, string valueName, string defaultValue);
        string GetValueFrom (string scope, string valueName, string defaultValue, bool cacheValue);
        /// <summary>
        /// Binary values get their own overloads because byte[] is a reference type and cannot pass
        /// the struct constraint on GetValueFrom.
        /// </summary>
        byte[] GetBinaryValueFrom (string scope, string valueName);
        byte[] GetBinaryValueFrom (string scope, string valueName, byte[] defaultValue);
        /// <summary>
        /// As with the other overloads, every request is confined to the given scope; the same
        /// value name under two scopes names two separate values.
        /// </summary>
        byte[] GetBinaryValueFrom (string scope, string valueName, byte[] defaultValue, bool cacheValue);
    }
}
