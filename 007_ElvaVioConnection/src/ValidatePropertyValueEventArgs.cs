/*
 * Carries a value to validation handlers, which add errors or warnings to a collection created on
 * first use.
 */
using System;
using System.Collections.ObjectModel;
using ElvaVio.Common;

namespace ElvaVio.Connection;

public class ValidatePropertyValueEventArgs<T> : EventArgs
{
    private Collection<ResultMessage>? customErrors;

    public Collection< ResultMessage> CustomValidationErrors =>
        customErrors ?? ( customErrors = new Collection< ResultMessage>() );

    /// <summary>
    /// Reading this does not allocate; it is true even when only warnings were added, and false
    /// while the collection has never been created.
    /// </summary>
    internal bool HasCustomErrors => customErrors?.Count > 0;

    public T Value { get; }

    public ValidatePropertyValueEventArgs( T value )
    {
        Value = value;
    }

    public void AddError( string message )
    {
        CustomValidationErrors.Add( new ResultMessage( message, ResultMessageType.Error ) );
    }

    public void AddWarning( string message )
    {
        CustomValidationErrors.Add( new ResultMessage( message, ResultMessageType.Warning ) );
    }
}
