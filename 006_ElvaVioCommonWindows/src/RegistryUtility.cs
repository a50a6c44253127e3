using System;
using System.Globalization;
using Microsoft.Win32;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Provides use registry utilities.
    /// </summary>
    public static class RegistryUtility
    {
        /// <summary>
        /// Sets the string value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetStringValue(string keyPath, string name, string value)
        {
            SetValue(keyPath, name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Sets the int value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetIntValue(string keyPath, string name, int value)
        {
            SetValue(keyPath, name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Sets the boolean value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetBooleanValue(string keyPath, string name, bool value)
        {
            SetValue(keyPath, name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Gets the string value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <returns>Value.</returns>
        public static string GetStringValue(string keyPath, string name)
        {
            // With no default, a missing value gives null, because Convert.ToString(null) returns
            // null.
            return GetStringValue(keyPath, name, null);
        }

        /// <summary>
        /// Gets the string value using the specified default.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Value.</returns>
        /// <exception cref="ArgumentException">Value can't be null or empty - name</exception>
        public static string GetStringValue(string keyPath, string name, string defaultValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            // Any stored kind is turned into text, so a DWord comes back as its decimal digits in
            // the current culture.
            return Convert.ToString(GetValue(keyPath, name, defaultValue), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the int value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <returns>Value</returns>
        public static int GetIntValue(string keyPath, string name)
        {
            // A missing value gives 0, which cannot be told apart from a stored 0.
            return GetIntValue(keyPath, name, 0);
        }

        /// <summary>
        /// Gets the int value using the specified default.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Value.</returns>
        /// <exception cref="ArgumentException">Value can't be null or empty - name</exception>
        public static int GetIntValue(string keyPath, string name, int defaultValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            // Convert.ToInt32 throws FormatException or InvalidCastException when the stored value
            // is not numeric, for example text or a byte array.
            return Convert.ToInt32(GetValue(keyPath, name, defaultValue), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the boolean value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <returns>Value.</returns>
        public static bool GetBooleanValue(string keyPath, string name)
        {
            return GetBooleanValue(keyPath, name, false);
        }

        /// <summary>
        /// Gets the boolean value using the specified default.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Value.</returns>
        /// <exception cref="ArgumentException">Value can't be null or empty - name</exception>
        public static bool GetBooleanValue(string keyPath, string name, bool defaultValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            // Convert.ToBoolean treats a non-zero DWord as true; a string must read "True" or
            // "False", otherwise FormatException.
            return Convert.ToBoolean(GetValue(keyPath, name, defaultValue), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the enum value using the specified default.
        /// </summary>
        /// <typeparam name="T">Enum type parameter.</typeparam>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Value.</returns>
        public static T GetEnumValue<T>(string keyPath, string name, T defaultValue) where T : struct
        {
            // The struct constraint admits non-enum value types, so this runtime check is needed.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("Type parameter must be an enum type.", nameof(defaultValue));
            }

            // When the value is missing, the default enum is turned into its name and parsed back.
            // Enum.TryParse also accepts numeric text, so a stored "3" maps to whatever member has
            // value 3, even an undefined one.
            string stringValue = Convert.ToString(GetValue(keyPath, name, defaultValue), CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(stringValue) || !Enum.TryParse(stringValue, out T enumValue))
            {
                return defaultValue;
            }

            return enumValue;
        }

        /// <summary>
        /// Deletes the value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="ArgumentException">Value can't be null or empty - keyPath</exception>
        public static void DeleteValue(string keyPath, string name)
        {
            if (string.IsNullOrEmpty(keyPath))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(keyPath));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            // The public helpers without a hive argument all act on HKEY_CURRENT_USER.
            DeleteValue(keyPath, name, RegistryHive.CurrentUser);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueKind">The value kind.</param>
        public static void SetValue(string keyPath, string name, object value, RegistryValueKind valueKind)
        {
            SetValue(keyPath, name, value, valueKind, RegistryHive.CurrentUser);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Value.</returns>
        public static object GetValue(string keyPath, string name, object defaultValue)
        {
            return GetValue(keyPath, name, defaultValue, RegistryHive.CurrentUser);
        }

        /// <summary>
        /// Deletes the value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="registryHive">The registry hive.</param>
        public static void DeleteValue(string keyPath, string name, RegistryHive registryHive)
        {
            DeleteValue(keyPath, name, registryHive, RegistryView.Default);
        }

        /// <summary>
        /// Deletes the value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="registryHive">The registry hive.</param>
        /// <param name="registryView">The registry view.</param>
        /// <exception cref="ArgumentException">
        /// Value can't be null or empty - keyPath
        /// or
        /// Value can't be null or empty - name
        /// </exception>
        public static void DeleteValue(string keyPath, string name, RegistryHive registryHive, RegistryView registryView)
        {
            if (string.IsNullOrEmpty(keyPath))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(keyPath));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            // OpenSubKey with write access returns null for a missing key; that case and a missing
            // value (throwOnMissingValue false) both end silently.
            using (var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
            using (RegistryKey subKey = baseKey.OpenSubKey(keyPath, true))
            {
                subKey?.DeleteValue(name, false);
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueKind">The value kind.</param>
        /// <param name="registryHive">The registry hive.</param>
        public static void SetValue(string keyPath, string name, object value, RegistryValueKind valueKind, RegistryHive registryHive)
        {
            SetValue(keyPath, name, value, valueKind, registryHive, RegistryView.Default);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueKind">The value kind.</param>
        /// <param name="registryHive">The registry hive.</param>
        /// <param name="registryView">The registry view.</param>
        public static void SetValue(string keyPath, string name, object value, RegistryValueKind valueKind, RegistryHive registryHive, RegistryView registryView)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
            using (RegistryKey subKey = baseKey.CreateSubKey(keyPath))
            {
                subKey?.SetValue(name, value, valueKind);
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="registryHive">The registry hive.</param>
        /// <returns>Value.</returns>
        public static object GetValue(string keyPath, string name, object defaultValue, RegistryHive registryHive)
        {
            return GetValue(keyPath, name, defaultValue, registryHive, RegistryView.Default);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="registryHive">The registry hive.</param>
        /// <param name="registryView">The registry view.</param>
        /// <returns>Value.</returns>
        public static object GetValue(string keyPath, string name, object defaultValue, RegistryHive registryHive, RegistryView registryView)
        {
            object value = defaultValue;
            using (var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
            using (RegistryKey subKey = baseKey.OpenSubKey(keyPath))
            {
                if (subKey != null)
                {
                    // The key exists but the value may not; the default is returned in both that
                    // case and a missing key.
                    value = subKey.GetValue(name, defaultValue);
                }
            }

            return value;
        }

        /// <summary>
        /// Determines whether [registry key exists] [the specified hive].
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="keyPath">The key path.</param>
        /// <returns><c>true</c> if [registry key exists] [the specified hive]; otherwise, <c>false</c>.</returns>
        public static bool DoesKeyExist(RegistryHive hive, string keyPath)
        {
            return DoesKeyExist(hive, keyPath, RegistryView.Default);
        }

        /// <summary>
        /// Determines whether [registry key exists] [the specified hive].
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="keyPath">The key path.</param>
        /// <param name="registryView">The registry view.</param>
        /// <returns><c>true</c> if [registry key exists] [the specified hive]; otherwise, <c>false</c>.</returns>
        public static bool DoesKeyExist(RegistryHive hive, string keyPath, RegistryView registryView)
        {
            using (var itemRegistryKey = RegistryKey.OpenBaseKey(hive, registryView))
            using (RegistryKey subKey = itemRegistryKey.OpenSubKey(keyPath))
            {
                return subKey != null;
            }
        }
    }
}
