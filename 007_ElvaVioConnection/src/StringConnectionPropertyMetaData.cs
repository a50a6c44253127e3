/*
 * String-valued connection property metadata: it exposes the value itself as its string form,
 * treats null and empty as missing, and trims incoming values in PreProcessValue, so " abc "
 * becomes "abc" while null stays null.
 */
using System;
using System.Text.Json.Serialization;

namespace ElvaVio.Connection;

/// <summary>
/// Lets System.Text.Json serialize the text and URL subclasses through this base type.
/// </summary>
[JsonDerivedType(typeof(TextConnectionPropertyMetadata))]
[JsonDerivedType(typeof(UrlConnectionPropertyMetadata))]
public class StringConnectionPropertyMetaData : ValueConnectionPropertyMetadata<string>
{
    /// <summary>
    /// All constructors are protected, so only derived types build instances; each passes its
    /// arguments unchanged to the generic base.
    /// </summary>
    protected StringConnectionPropertyMetaData( string propertyKey, string displayLabel, string description ) : base(
                                                                                                                     propertyKey,
                                                                                                                     displayLabel,
                                                                                                                     description )
    {
    }

    protected StringConnectionPropertyMetaData( string propertyKey, string displayLabel, string description,
                                                bool byPassValidation ) : base( propertyKey, displayLabel, description,
        byPassValidation )
    {
    }

    protected StringConnectionPropertyMetaData( string propertyKey, string displayLabel ) : base( propertyKey,
        displayLabel )
    {
    }

    protected StringConnectionPropertyMetaData( string propertyKey, string displayLabel, bool byPassValidation ) :
        base( propertyKey, displayLabel, byPassValidation )
    {
    }

    public override string StringValue => Value;

    public override bool IsValueNullOrEmpty()
    {
        return String.IsNullOrEmpty( Value );
    }

    protected override string PreProcessValue( string? value )
    {
        return value?.Trim();
    }
}
