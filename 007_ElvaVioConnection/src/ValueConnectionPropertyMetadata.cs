using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Connection;

/// <summary>
/// Metadata of a connection property that holds a value of type <typeparamref name="T"/>, which
/// is stored in the connection under <see cref="PropertyKey"/> and checked by
/// <see cref="CheckForErrors"/>.
/// </summary>
/// <typeparam name="T">The type of the value.</typeparam>
public abstract class ValueConnectionPropertyMetadata<T> : ConnectionPropertyMetadata, IValueConnectionPropertyMetadata, INotifyPropertyChanged, INotifyDataErrorInfo
{
    private readonly List<ResultMessage> errors = new List<ResultMessage>();
    private T value;

    /// <summary>
    /// Raised by <see cref="CheckForErrors"/> so that handlers can add their own errors or warnings.
    /// </summary>
    public event EventHandler<ValidatePropertyValueEventArgs<T>> ValidatePropertyValue;

    /// <inheritdoc/>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <inheritdoc/>
    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    /// <summary>
    /// Gets the key of the connection property that holds the value.
    /// </summary>
    public string PropertyKey { get; }

    /// <summary>
    /// Gets the description.
    /// </summary>
    public string Description { get; protected set; }

    /// <summary>
    /// Gets or sets whether a value must be given.
    /// </summary>
    public bool IsRequired { get; set; }

    /// <summary>
    /// Gets or sets the value; the value is passed through <see cref="PreProcessValue"/> first.
    /// </summary>
    public T Value
    {
        get => this.value;
        set
        {
            T newValue = this.PreProcessValue(value);
            if (!EqualityComparer<T>.Default.Equals(this.value, newValue))
            {
                this.value = newValue;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.StringValue));
            }
        }
    }

    /// <summary>
    /// Gets the value as the text stored in the connection.
    /// </summary>
    public abstract string StringValue { get; }

    /// <summary>
    /// Gets whether the last check found errors or warnings.
    /// </summary>
    public bool HasErrors => this.errors.Count > 0;

    /// <summary>
    /// Gets whether the last check found warnings only.
    /// </summary>
    public bool HasOnlyWarnings => this.HasErrors && this.errors.All(e => e.MessageType == ResultMessageType.Warning);

    /// <summary>
    /// Gets whether the built-in checks of the value are skipped.
    /// </summary>
    protected bool ByPassValidation { get; }

    protected ValueConnectionPropertyMetadata(string propertyKey, string displayLabel)
        : this(propertyKey, displayLabel, null, false)
    {
    }

    protected ValueConnectionPropertyMetadata(string propertyKey, string displayLabel, bool byPassValidation)
        : this(propertyKey, displayLabel, null, byPassValidation)
    {
    }

    protected ValueConnectionPropertyMetadata(string propertyKey, string displayLabel, string description)
        : this(propertyKey, displayLabel, description, false)
    {
    }

    protected ValueConnectionPropertyMetadata(string propertyKey, string displayLabel, string description, bool byPassValidation)
        : base(displayLabel)
    {
        this.PropertyKey = propertyKey;
        this.Description = description;
        this.ByPassValidation = byPassValidation;
    }

    /// <summary>
    /// Returns true when no value is given.
    /// </summary>
    public abstract bool IsValueNullOrEmpty();

    /// <summary>
    /// Checks the value again: a required value must be given, a regular expression of an
    /// <see cref="IRegexValidatable"/> must match (unless validation is bypassed), and the
    /// <see cref="ValidatePropertyValue"/> handlers may add their own messages.
    /// </summary>
    /// <returns>Async operation.</returns>
    public virtual Task CheckForErrors()
    {
        this.errors.Clear();

        if (this.IsValueNullOrEmpty())
        {
            if (this.IsRequired)
            {
                this.errors.Add(new ResultMessage(Strings.ValueRequired, ResultMessageType.Error));
            }
        }
        else if (!this.ByPassValidation
            && this is IRegexValidatable regexValidatable
            && regexValidatable.ValidationRegex != null
            && !regexValidatable.ValidationRegex.IsMatch(regexValidatable.ValidationText ?? string.Empty))
        {
            this.errors.Add(new ResultMessage(regexValidatable.RegexValidationFailureMessage ?? Strings.InvalidFormat, ResultMessageType.Error));
        }

        var args = new ValidatePropertyValueEventArgs<T>(this.Value);
        this.ValidatePropertyValue?.Invoke(this, args);
        if (args.HasCustomErrors)
        {
            this.errors.AddRange(args.CustomValidationErrors);
        }

        this.OnErrorsChanged();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the texts of the errors and warnings of the value.
    /// </summary>
    /// <param name="propertyName">The property name; null, empty or "Value" for the value.</param>
    public IEnumerable GetErrors(string propertyName)
    {
        if (!string.IsNullOrEmpty(propertyName) && propertyName != nameof(this.Value))
        {
            return Enumerable.Empty<string>();
        }

        return this.errors.Select(e => e.Message).ToList();
    }

    /// <summary>
    /// Adds an error to the value.
    /// </summary>
    /// <param name="message">The error message.</param>
    protected void AddError(string message)
    {
        this.errors.Add(new ResultMessage(message, ResultMessageType.Error));
        this.OnErrorsChanged();
    }

    /// <summary>
    /// Turns a value that is being set into the value that is kept.
    /// </summary>
    /// <param name="value">The value being set.</param>
    /// <returns>The value to keep.</returns>
    protected virtual T PreProcessValue(T value)
    {
        return value;
    }

    private void OnErrorsChanged()
    {
        this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(this.Value)));
        this.OnPropertyChanged(nameof(this.HasErrors));
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
