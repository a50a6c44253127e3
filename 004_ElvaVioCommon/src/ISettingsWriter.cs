namespace ElvaVio.Common
{
    /// <summary>
    /// This interface provides standard API calls for writing to a provider
    /// </summary>
    public interface ISettingsWriter
    {
        /// <summary>
        /// Writes a value of type T to the provider at the given key. Only scalar values (value types) are supported. For binary values (such as byte[]), use the overload that takes in an
        /// array as a parameter.
        /// </summary>
        void SetValue<T>(string key, T value) where T : struct;

        /// <summary>
        /// Sets a value of type byte[]
        /// </summary>
        void SetValue(string key, byte[] bytearray);

        /// <summary>
        /// Sets a string value
        /// </summary>
        void SetValue(string key, string value);

        /// <summary>
        /// Removes a value using the given key
        /// </summary>
        void Delete(string key);
    }
}
