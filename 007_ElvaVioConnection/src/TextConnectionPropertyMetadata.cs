using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ElvaVio.Connection;

/// <summary>
/// Metadata of a connection property that holds free text, optionally limited in length and
/// checked against a regular expression.
/// </summary>
public class TextConnectionPropertyMetadata : StringConnectionPropertyMetaData, IRegexValidatable
{
    public TextConnectionPropertyMetadata( string propertyKey, string displayLabel )
        : base( propertyKey, displayLabel )
    {
    }

    public TextConnectionPropertyMetadata( string propertyKey, string displayLabel, string description )
        : base( propertyKey, displayLabel, description )
    {
    }

    /// <summary>
    /// The largest number of characters the value may have; 0 means no limit.
    /// </summary>
    public int MaxLength { get; set; }

    public Regex? ValidationRegex { get; set; }

    public string? RegexValidationFailureMessage { get; set; }

    /// <summary>
    /// The regular expression is matched against the value.
    /// </summary>
    public string? ValidationText => Value;

    public override async Task CheckForErrors()
    {
        await base.CheckForErrors().ConfigureAwait( false );

        if( MaxLength > 0 && Value?.Length > MaxLength )
        {
            AddError( string.Format( Strings.ValueTooLong, MaxLength ) );
        }
    }
}
