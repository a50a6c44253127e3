using System;
using System.Globalization;

namespace ElvaVio.Common
{
    /// <summary>
    /// Base class for <see cref="ISettingsWriter"/> implementations: the public calls check the key
    /// and hand on to the protected members that a derived class implements for its store.
    /// </summary>
    public abstract class SettingsWriter : ISettingsWriter
    {
        public void SetValue<T>(string key, T value) where T : struct
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            this.SetValueInternal(key, value);
        }

        public void SetValue(string key, byte[] bytearray)
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            this.SetBinaryValueInternal(key, bytearray);
        }

        public void SetValue(string key, string value)
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            this.SetValueInternal(key, value);
        }

        public void Delete(string key)
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            this.DeleteInternal(key);
        }

        protected abstract void SetValueInternal<T>(string key, T value) where T : struct;

        protected abstract void SetValueInternal(string key, string value);

        protected abstract void SetBinaryValueInternal(string key, byte[] value);

        protected abstract void DeleteInternal(string key);

        /// <summary>
        /// Writes a value as invariant text: dates in the round-trip format, time spans in the
        /// constant format, so that <see cref="SettingsProvider"/> reads them back unchanged.
        /// </summary>
        protected static string ConvertToString(object value)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime.ToString("o", CultureInfo.InvariantCulture);
                case TimeSpan timeSpan:
                    return timeSpan.ToString("c", CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
