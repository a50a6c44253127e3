namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    using System;

    /// <summary>
    /// The text around a value with the value replaced by a placeholder, so that a paragraph can be
    /// recognized after its number changed.
    /// </summary>
    public class NumericContextTemplate
    {
        /// <summary>
        /// Stands for the value in <see cref="Template"/>.
        /// </summary>
        public const string ValuePlaceholder = "{0}";

        public NumericContextTemplate(string context, string value, int valuePosition)
        {
            context = context ?? string.Empty;
            value = value ?? string.Empty;
            if (valuePosition < 0 || valuePosition > context.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(valuePosition));
            }

            int length = Math.Min(value.Length, context.Length - valuePosition);
            this.Template = context.Substring(0, valuePosition) + ValuePlaceholder + context.Substring(valuePosition + length);
        }

        /// <summary>
        /// The text around the value, with <see cref="ValuePlaceholder"/> in its place.
        /// </summary>
        public string Template { get; }
    }
}
