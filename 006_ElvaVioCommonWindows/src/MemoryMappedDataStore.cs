using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace ElvaVio.Common.Windows
{
	/// <summary>
	/// Represents a data store that uses memory-mapped files to store and retrieve data.
	/// </summary>
	public sealed class MemoryMappedDataStore : IDataStore, IDisposable
	{
		private readonly MemoryMappedFile memoryMappedFile;
		private readonly long bufferSize;


		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryMappedDataStore"/> class.
		/// </summary>
		/// <param name="mapName">The name of the data store map (unique key).</param>
		/// <param name="bufferSize">The buffer size in bytes.</param>
		public MemoryMappedDataStore(string mapName, long bufferSize)
		{
			if (string.IsNullOrEmpty(mapName))
			{
				throw new ArgumentNullException(nameof(mapName), "The map name cannot be null or empty.");
			}

			this.bufferSize = bufferSize;

			// CreateOrOpen joins an existing map of the same name, so every store built with that
			// name shares one block of bytes, and a later size argument does not grow a map that
			// is already open.
			this.memoryMappedFile = MemoryMappedFile.CreateOrOpen(mapName, bufferSize);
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

			// Data must be strictly shorter than the buffer: with bufferSize 16, at most 15 bytes
			// are accepted.
			if (data.Length >= this.bufferSize)
			{
				throw new ArgumentException("The data cannot contain more data than the memory map has allocated.", nameof(data));
			}

			using (MemoryMappedViewStream stream = this.memoryMappedFile.CreateViewStream(
				offset: 0,
				size: this.bufferSize
			))
			{
				// The bytes past data.Length are set to zero, so Restore does not return a tail
				// left there by an earlier, longer Store.
				stream.Write(data, 0, data.Length);
				stream.Write(new byte[this.bufferSize - data.Length], 0, (int)(this.bufferSize - data.Length));
			}
		}


		/// <summary>
		/// Restores the previously stored data.
		/// </summary>
		/// <returns>The stored data.</returns>
		public byte[] Restore()
		{
			byte[] data;

			// We do not know where the specific data start and end within this view stream, 
			// so this implementation has to inspect all bytes in order to locate them (between 0 and bufferSize).

			// The view stream seems to be initialized with 0 bytes, so the last non-zero byte
			// is taken to be the end of the stored data.

			// This implementation would thus not work properly when storing data that end with 0 values.

			long indexOfLastNonDefaultByte = 0;


			using (MemoryMappedViewStream memoryMappedViewStream = this.memoryMappedFile.CreateViewStream(
				offset: 0,
				size: this.bufferSize
			))
			using (BinaryReader reader = new BinaryReader(memoryMappedViewStream))
			{
				// The view length can be larger than bufferSize, because views are rounded up to
				// whole pages, so the scan may cover more bytes than were requested.
				data = new byte[memoryMappedViewStream.Length];

				for (long i = 0; i < memoryMappedViewStream.Length; i++)
				{
					data[i] = reader.ReadByte();

					if (data[i] != 0)
					{
						indexOfLastNonDefaultByte = i;
					}
				}
			}

			// An all-zero view yields null rather than an empty array, and so does data that is a
			// single zero byte.
			if (indexOfLastNonDefaultByte == 0 && data[0] == 0)
			{
				return null;
			}

			// Example: bytes 5, 7, 0, 0 give last non-zero index 1, so two bytes are returned.
			var byteCount = indexOfLastNonDefaultByte + 1;

			if (byteCount == data.Length)
			{
				return data;
			}

			var result = new byte[byteCount];
			Array.Copy(data, result, byteCount);

			return result;
		}


		/// <summary>
		/// Clears the previously stored values.
		/// </summary>
		public void Clear()
		{
			using (MemoryMappedViewStream stream = this.memoryMappedFile.CreateViewStream(
				offset: 0,
				size: this.bufferSize,
				access: MemoryMappedFileAccess.ReadWrite
			))
			{
				// A new array already holds only zeros, so the next Array.Clear call changes
				// nothing.
				var clearTextBuffer = new byte[this.bufferSize];

				Array.Clear(clearTextBuffer, 0, clearTextBuffer.Length);

				stream.Write(clearTextBuffer, 0, clearTextBuffer.Length);
			}
		}


		#region IDisposable implementation

		/// <summary>
		/// Disposes all managed and unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			this.memoryMappedFile?.Dispose();
        }

        #endregion
	}
}
