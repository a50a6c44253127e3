namespace ElvaVio.Common
{
    /// <summary>
    /// This interface represents a writer for an identifier-aware <see cref="IMultiScopeSettingsProvider"/>
    /// </summary>
    public interface IMultiScopeSettingsWriter : ISettingsWriter
    {
        /// <summary>
        /// Writes a value under the specified scope. Only scalar values (value types) are supported. For binary values (such as byte[]), use the overload that takes in an
        /// array as a parameter.
        /// </summary>
        void SetValueOf<T>(string scope, string key, T value) where T : struct;

        /// <summary>
        /// Writes a byte[] value under the specified scope.
        /// </summary>
        void SetValueOf(string scope, string key, byte[] value);

        /// <summary>
        /// Writes a string value under the specified scope.
        /// </summary>
        void SetValueOf(string scope, string key, string value);

        /// <summary>
        /// Removes a value from the specified scope.
        /// </summary>
        void DeleteFrom(string scope, string key);
    }
}
