using System;
using System.IO;
using System.Runtime.Serialization;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Structure that holds information about the latest check for uptadate.
	/// </summary>
	[Serializable]
	public struct UpdateCheckInfo : IEquatable<UpdateCheckInfo>
	{
		/// <summary>
		/// Represents a value that has been set to empty.
		/// </summary>
		public static readonly UpdateCheckInfo Empty = new UpdateCheckInfo
		{
			AvailableUpdateReleaseDate = DateTime.MinValue,
			Version = new Version(0, 0)
		};

		/// <summary>Available version</summary>
		[JsonInclude]
		public Version Version { get; internal set; }

		/// <summary>Last check for updates</summary>
		[JsonInclude]
		public DateTime LastCheckDate { get; internal set; }

		/// <summary>Last failed check for updates</summary>
		[JsonInclude]
		public DateTime FailedCheckDate { get; internal set; }

		/// <summary>Available release date</summary>
		[JsonInclude]
		public DateTime AvailableUpdateReleaseDate { get; internal set; }

		/// <summary>Date the available update was postponed on</summary>
		[JsonInclude]
		public DateTime DatePostponed { get; internal set; }

		/// <summary>If the user did not select a silent update but also did not take an action</summary>
		[JsonInclude]
		public bool HasBeenPostponed { get; internal set; }

		/// <summary>
		/// Gets the byte array representation of this instance.
		/// </summary>
		/// <returns>The byte array.</returns>
		public byte[] ToByteArray()
		{
			using var stream = new MemoryStream();

			// Write JSON to stream
			JsonSerializer.Serialize(stream, this);
			// Get raw JSON bytes
			byte[] rawBytes = stream.ToArray();
			// Encrypt
			return DataProtection.Protect(rawBytes);
		}

		/// <summary>
		/// Returns a new object with the data represented in the byte array.
		/// </summary>
		/// <param name="data">The byte array.</param>
		/// <returns>A new object with the data stored in the array.</returns>
		public static UpdateCheckInfo FromByteArray(byte[] data)
		{
			// check
			if (data == null || data.Length == 0)
				throw new ArgumentException("Value can't be null or empty.", nameof(data));

			// Decrypt
			byte[] plainBytes = DataProtection.Unprotect(data);
			// A null result from Unprotect is reported as InvalidDataException instead of being
			// passed to the deserializer.
			if (plainBytes == null)
				throw new InvalidDataException("The provided data is not encrypted.");

			// Deserialize JSON
			using var stream = new MemoryStream(plainBytes);
			// Only SerializationException and JsonException become InvalidDataException, so
			// callers see one exception type for bad content.
			try
			{
				// The properties carry [JsonInclude] so the serializer can set them through their
				// internal setters; without it they would keep their default values.
				return JsonSerializer.Deserialize<UpdateCheckInfo>(stream);
			}
			catch (Exception ex) when (!ex.IsCriticalException())
			{
				// If the content isn't valid or not the expected type,
				// we throw InvalidDataException to retain the prior behaviors.
				if (ex is SerializationException || ex is JsonException)
					throw new InvalidDataException("The provided data does not represent an UpdateCheckInfo object.");
				// Any other non-critical exception is rethrown unchanged, keeping its stack trace.
				throw;
			}
		}

		/// <inheritdoc/>
		public override bool Equals(object obj) => (obj is UpdateCheckInfo) && this.Equals((UpdateCheckInfo)obj);

		/// <inheritdoc/>
		public bool Equals(UpdateCheckInfo other)
		{
			// Only the offered version and its release date decide equality, so records for the
			// same update match even when their check dates or postpone state differ. GetHashCode
			// combines the same two fields and must stay in step with this.
			return this.Version == other.Version &&
				this.AvailableUpdateReleaseDate == other.AvailableUpdateReleaseDate;
		}

		/// <inheritdoc/>
		public override int GetHashCode() =>
			GeneralUtility.CombineHashCodes(this.Version, this.AvailableUpdateReleaseDate);

		/// <inheritdoc/>
		public static bool operator ==(UpdateCheckInfo first, UpdateCheckInfo second) => first.Equals(second);

		/// <inheritdoc/>
		public static bool operator !=(UpdateCheckInfo first, UpdateCheckInfo second) => !first.Equals(second);
	}
} // ElvaVio.OfficeConnect.Windows
