namespace ElvaVio.OfficeConnect.Windows
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using ElvaVio.Common;

    /// <summary>
    /// The update definition published next to the update packages as updateInfo.xml:
    /// <code>
    /// &lt;updateInfo&gt;
    ///   &lt;version&gt;2.5.0.0&lt;/version&gt;
    ///   &lt;releaseDate&gt;2024-05-01&lt;/releaseDate&gt;
    ///   &lt;mandatoryInstallationDate&gt;2024-06-01&lt;/mandatoryInstallationDate&gt;   (optional)
    ///   &lt;mayRequireRestart&gt;true&lt;/mayRequireRestart&gt;                         (optional)
    ///   &lt;machinePackage&gt;machine/Setup.msi&lt;/machinePackage&gt;
    ///   &lt;userPackage&gt;user/Setup.msi&lt;/userPackage&gt;
    /// &lt;/updateInfo&gt;
    /// </code>
    /// Package locations are relative to the update location.
    /// </summary>
    public class ProductUpdateDefinition
    {
        private ProductUpdateDefinition()
        {
        }

        public Version Version { get; private set; }

        public DateTime ReleaseDate { get; private set; }

        /// <summary>
        /// The date from which the update must be installed, or null when it stays optional.
        /// </summary>
        public DateTime? MandatoryInstallationDate { get; private set; }

        public bool MayRequireRestart { get; private set; }

        public string MachinePackageRelativeLocation { get; private set; }

        public string UserPackageRelativeLocation { get; private set; }

        /// <summary>
        /// Reads a definition. Returns null when the document is well formed but is no valid
        /// definition; throws <see cref="XmlFormatException"/> when it is not well formed.
        /// </summary>
        public static ProductUpdateDefinition Create(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            XDocument document;
            try
            {
                document = XDocument.Load(stream);
            }
            catch (XmlException ex)
            {
                throw new XmlFormatException(ex.Message);
            }

            var root = document.Root;
            if (root == null || root.Name.LocalName != "updateInfo")
            {
                return null;
            }

            if (!Version.TryParse((string)root.Element("version"), out var version)
                || !DateTime.TryParse((string)root.Element("releaseDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var releaseDate))
            {
                return null;
            }

            DateTime? mandatoryInstallationDate = null;
            var mandatoryText = (string)root.Element("mandatoryInstallationDate");
            if (!string.IsNullOrEmpty(mandatoryText))
            {
                if (!DateTime.TryParse(mandatoryText, CultureInfo.InvariantCulture, DateTimeStyles.None, out var mandatoryDate))
                {
                    return null;
                }

                mandatoryInstallationDate = mandatoryDate;
            }

            var definition = new ProductUpdateDefinition
            {
                Version = version,
                ReleaseDate = releaseDate,
                MandatoryInstallationDate = mandatoryInstallationDate,
                MayRequireRestart = string.Equals((string)root.Element("mayRequireRestart"), "true", StringComparison.OrdinalIgnoreCase),
                MachinePackageRelativeLocation = (string)root.Element("machinePackage"),
                UserPackageRelativeLocation = (string)root.Element("userPackage"),
            };

            if (string.IsNullOrEmpty(definition.MachinePackageRelativeLocation) && string.IsNullOrEmpty(definition.UserPackageRelativeLocation))
            {
                return null;
            }

            return definition;
        }
    }
}
