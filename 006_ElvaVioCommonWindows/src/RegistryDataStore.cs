using System;
using Microsoft.Win32;

namespace ElvaVio.Common.Windows
{
	/// <summary>
	/// Stores data in a Windows Registry value.
	/// </summary>
	public sealed class RegistryDataStore : IDataStore
	{
		private readonly string registryValueName;
		private readonly string registryKeyPath;


		/// <summary>
		/// Initializes a new instance of the <see cref="RegistryDataStore"/> class.
		/// </summary>
		/// <param name="registryKeyPath">The full path to the registry key.</param>
		/// <param name="registryValueName">The registry value name.</param>
		public RegistryDataStore(string registryKeyPath, string registryValueName)
		{
			if (string.IsNullOrEmpty(registryKeyPath))
			{
				throw new ArgumentNullException(nameof(registryKeyPath), "The Registry key path cannot be null or empty.");
			}

			this.registryKeyPath = registryKeyPath;
			// A null value name becomes the empty name, which in the registry addresses the key's
			// default value.
			this.registryValueName = registryValueName ?? string.Empty;
		}


		/// <summary>
		/// Stores the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		public void Store(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				throw new ArgumentException("The data must not be null or empty.", nameof(data));
			}

			// The value is written under HKEY_CURRENT_USER with the default registry view, because
			// RegistryUtility.SetValue passes those.
			RegistryUtility.SetValue(registryKeyPath, registryValueName, data, RegistryValueKind.Binary);
		}


		/// <summary>
		/// Restores the previously stored data.
		/// </summary>
		/// <returns>The stored data.</returns>
		public byte[] Restore() => RegistryUtility.GetValue(registryKeyPath, registryValueName, null) as byte[];


		/// <summary>
		/// Clears the previously stored values.
		/// </summary>
		public void Clear() => RegistryUtility.DeleteValue(registryKeyPath, registryValueName);
	}
}
