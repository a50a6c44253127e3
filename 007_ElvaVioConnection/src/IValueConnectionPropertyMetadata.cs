/*
 * Read side of a keyed connection property value: its string form, required flag, async error
 * check, per-property errors and warnings-only state.
 */
using System.Collections;
using System.Threading.Tasks;

namespace ElvaVio.Connection;

public interface IValueConnectionPropertyMetadata
{
    string StringValue { get; }
    string PropertyKey { get; }

    bool IsRequired { get; set; }

    bool HasErrors { get; }

    bool HasOnlyWarnings { get; }

    Task CheckForErrors();

    IEnumerable GetErrors( string propertyName );

    bool IsValueNullOrEmpty();
}
