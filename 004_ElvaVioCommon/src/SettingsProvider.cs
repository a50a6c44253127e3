using System;
using System.Collections.Concurrent;
using System.Globalization;

namespace ElvaVio.Common
{
    /// <summary>
    /// Base class for <see cref="ISettingsProvider"/> implementations: a derived class reads one raw
    /// value in <see cref="GetValueInternal"/>, and this class converts it to the type asked for and,
    /// when asked, keeps it so the store is read only once for that name.
    /// </summary>
    public abstract class SettingsProvider : ISettingsProvider
    {
        private readonly ConcurrentDictionary<string, object> cache = new ConcurrentDictionary<string, object>(StringComparer.Ordinal);

        public T GetValue<T>(string valueName) where T : struct
        {
            return this.GetValue(valueName, default(T), false);
        }

        public T GetValue<T>(string valueName, T defaultValue) where T : struct
        {
            return this.GetValue(valueName, defaultValue, false);
        }

        public T GetValue<T>(string valueName, T defaultValue, bool cacheValue) where T : struct
        {
            object value = this.GetRawValue(valueName, defaultValue, cacheValue);
            return value == null ? defaultValue : ConvertValue<T>(valueName, value);
        }

        public string GetValue(string valueName)
        {
            return this.GetValue(valueName, null, false);
        }

        public string GetValue(string valueName, string defaultValue)
        {
            return this.GetValue(valueName, defaultValue, false);
        }

        public string GetValue(string valueName, string defaultValue, bool cacheValue)
        {
            object value = this.GetRawValue(valueName, defaultValue, cacheValue);
            return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public byte[] GetBinaryValue(string valueName)
        {
            return this.GetBinaryValue(valueName, null, false);
        }

        public byte[] GetBinaryValue(string valueName, byte[] defaultValue)
        {
            return this.GetBinaryValue(valueName, defaultValue, false);
        }

        /// <summary>
        /// A value stored as text is read as base 64.
        /// </summary>
        public byte[] GetBinaryValue(string valueName, byte[] defaultValue, bool cacheValue)
        {
            object value = this.GetRawValue(valueName, defaultValue, cacheValue);
            switch (value)
            {
                case null:
                    return defaultValue;
                case byte[] bytes:
                    return bytes;
                case string text:
                    try
                    {
                        return Convert.FromBase64String(text);
                    }
                    catch (FormatException e)
                    {
                        throw new ArgumentException("The value of setting " + valueName + " is not binary.", nameof(valueName), e);
                    }
                default:
                    throw new ArgumentException("The value of setting " + valueName + " is not binary.", nameof(valueName));
            }
        }

        /// <summary>
        /// Returns no pairs unless the derived class can list its values.
        /// </summary>
        public virtual KeyValuePairEnumerable<string, object> GetValuePairs()
        {
            return KeyValuePairEnumerable<string, object>.Empty;
        }

        /// <summary>
        /// Reads the stored value named <paramref name="valueName"/>, or returns
        /// <paramref name="defaultValue"/> when there is none.
        /// </summary>
        protected abstract object GetValueInternal(string valueName, object defaultValue);

        /// <summary>
        /// Forgets every kept value, so the next read goes to the store.
        /// </summary>
        protected void ClearCache()
        {
            this.cache.Clear();
        }

        private object GetRawValue(string valueName, object defaultValue, bool cacheValue)
        {
            if (cacheValue && this.cache.TryGetValue(valueName, out object cached))
            {
                return cached;
            }

            object value = this.GetValueInternal(valueName, defaultValue);
            if (cacheValue && value != null)
            {
                this.cache[valueName] = value;
            }

            return value;
        }

        /// <summary>
        /// Converts a stored value to <typeparamref name="T"/>: enums from their name or number,
        /// <see cref="Guid"/> and <see cref="TimeSpan"/> from text, other types through
        /// <see cref="Convert.ChangeType(object, Type, IFormatProvider)"/> with the invariant culture.
        /// </summary>
        /// <exception cref="ArgumentException">The value can't be read as <typeparamref name="T"/>.</exception>
        protected static T ConvertValue<T>(string valueName, object value) where T : struct
        {
            if (value is T typedValue)
            {
                return typedValue;
            }

            Type type = typeof(T);
            try
            {
                if (type.IsEnum)
                {
                    return value is string name
                        ? (T)Enum.Parse(type, name, true)
                        : (T)Enum.ToObject(type, value);
                }

                if (type == typeof(Guid))
                {
                    return (T)(object)Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
                }

                if (type == typeof(TimeSpan))
                {
                    return (T)(object)TimeSpan.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                }

                return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                throw new ArgumentException("The value of setting " + valueName + " can't be read as " + type.Name + ".", nameof(valueName), e);
            }
        }
    }
}
