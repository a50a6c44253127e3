/*
 * A single error from a hypercube write, with its message read from the error property, a code and
 * optional details.
 */
using System.Text.Json.Serialization;

using ElvaVio.Common;
using ElvaVio.Planning.Client.Hypercube.Values;

namespace ElvaVio.Planning.Client.Hypercube;

public class WriteError
{
    [JsonPropertyName("error")]
    public string? Message { get; set; }

    [JsonPropertyName("code")]
    public string? Code { get; set; }

    [JsonPropertyName("details")]
    public ErrorDetails? Details { get; set; }
}
