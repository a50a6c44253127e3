/*
 * Error payload of a failed write: an overall message and a list of individual WriteError entries.
 * Both are read-only and are set only through the JSON constructor.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

public class WriteResponseError
{
    [JsonPropertyName("error")]
    public string? Message { get; }

    [JsonPropertyName("errors")]
    public Collection<WriteError>? Errors { get; }

    [JsonConstructor]
    public WriteResponseError(string? message, Collection<WriteError> errors)
    {
        Message = message;
        Errors = errors;
    }
}
