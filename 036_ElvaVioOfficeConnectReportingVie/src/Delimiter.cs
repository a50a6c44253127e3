namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using System.Collections.Generic;

    using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;

    /// <summary>
    /// A delimiter that joins the sheet name and the element name in the names of repeating reports.
    /// </summary>
    public class Delimiter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Delimiter"/> class.
        /// </summary>
        /// <param name="name">The name shown to the user.</param>
        /// <param name="value">The text put between the two names.</param>
        public Delimiter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        /// <summary>
        /// Gets the delimiters a user may choose from.
        /// </summary>
        public static IEnumerable<Delimiter> All => new[]
        {
            new Delimiter(Resources.SpaceName, Resources.SpaceValue),
            new Delimiter(Resources.HyphenName, Resources.HyphenValue),
            new Delimiter(Resources.UnderscoreName, Resources.UnderscoreValue),
            new Delimiter(Resources.CommaName, Resources.CommaValue)
        };

        /// <summary>
        /// Gets the name shown to the user.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the text put between the sheet name and the element name.
        /// </summary>
        public string Value { get; }

        /// <inheritdoc />
        public override string ToString() => this.Name;
    }
}
