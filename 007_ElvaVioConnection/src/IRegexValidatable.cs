/*
 * Lets a value carry an optional regex, its failure message and the text to check.
 */
using System.Text.RegularExpressions;

namespace ElvaVio.Connection;

public interface IRegexValidatable
{
    Regex? ValidationRegex { get; set; }

    string? RegexValidationFailureMessage { get; set; }

    string? ValidationText { get; }
}
