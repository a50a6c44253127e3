/*
 * Response to a lock-info request, holding an instance code and the grid lock info. Its converter
 * builds on the planning response base converter. The base reads and writes the common response
 * properties first, and this converter handles the two extra properties by name.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client.Hypercube;

[JsonConverter(typeof(LockInfoResponseConverter))]
public class LockInfoResponse : JsonResponse
{
    internal const string InstanceCodePropertyName = "instanceCode";
    internal const string GridLockPropertyName = "lockedGrid";

    [JsonPropertyName(InstanceCodePropertyName)]
    public string? InstanceCode { get; internal set; }

    [JsonPropertyName(GridLockPropertyName)]
    public GridLockInfo? GridLockInfo { get; internal set; }
}

public class LockInfoResponseConverter : PlanningJsonResponseConverter<LockInfoResponse>
{
    protected override bool ReadProperty(
        ref System.Text.Json.Utf8JsonReader reader,
        LockInfoResponse response,
        string propertyName,
        System.Text.Json.JsonSerializerOptions options)
    {
        ElvaVio.Common.Throw.IfNull(response, nameof(response));
        ElvaVio.Common.Throw.IfNullOrEmpty(propertyName, nameof(propertyName));

        // A property the base converter recognizes is consumed there and is not matched again
        // below.
        if (base.ReadProperty(ref reader, response, propertyName, options))
        {
            return true;
        }

        switch (propertyName)
        {
            case LockInfoResponse.InstanceCodePropertyName:
                // The reader is on the property name, so Read moves it to the value token before
                // GetString.
                reader.Read();
                response.InstanceCode = reader.GetString();
                break;
            case LockInfoResponse.GridLockPropertyName:
                reader.Read();
                // The nested object is read with the same options, so the converters registered
                // there apply to it.
                response.GridLockInfo = System.Text.Json.JsonSerializer.Deserialize<GridLockInfo>(ref reader, options);
                break;
        }

        // Returns true for every name, including names the switch does not match.
        return true;
    }

    protected override void WriteCore(System.Text.Json.Utf8JsonWriter writer, LockInfoResponse value, System.Text.Json.JsonSerializerOptions options)
    {
        ElvaVio.Common.Throw.IfNull(writer, nameof(writer));
        ElvaVio.Common.Throw.IfNull(value, nameof(value));

        base.WriteCore(writer, value, options);

        // An empty or whitespace-only instance code is left out of the output.
        if (!string.IsNullOrWhiteSpace(value.InstanceCode))
        {
            writer.WriteString(LockInfoResponse.InstanceCodePropertyName, value.InstanceCode);
        }

        // The lockedGrid property is written only when lock info is present.
        if (value.GridLockInfo is not null)
        {
            writer.WritePropertyName(LockInfoResponse.GridLockPropertyName);
            System.Text.Json.JsonSerializer.Serialize(writer, value.GridLockInfo, options);
        }
    }
}
