/*
 * Reports the outcome of loading a document in a form suited to System.Text.Json. The document
 * object itself is excluded, and only its id and the status flags are serialized.
 */
using System;
using System.Text.Json.Serialization;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class LoadDocumentResult
    {
        [JsonIgnore]
        public Document Document { get; }

        /// <summary>
        /// Falls back to Guid.Empty when no document is present, so the serialized id always has a
        /// value.
        /// </summary>
        [JsonInclude]
        public Guid DocumentId => Document?.Id ?? Guid.Empty;

        [JsonInclude]
        public bool IsLegacy { get; }

        [JsonInclude]
        public bool IsSupportedVersion { get; }

        [JsonInclude]
        public bool IsSuccessful { get; }

        [JsonInclude]
        public bool IsEditable { get; }

        public LoadDocumentResult(Document document, bool isLegacy, bool isSupportedVersion, bool isSuccessful, bool isEditable)
        {
            Document = document;
            IsLegacy = isLegacy;
            IsSupportedVersion = isSupportedVersion;
            IsSuccessful = isSuccessful;
            IsEditable = isEditable;
        }
    }
}
