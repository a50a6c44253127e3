using System;
using System.Globalization;
using Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.VSTOCommon
{
    /// <summary>
    /// Holds what the designer knows of the Office host it runs in.
    /// </summary>
    public class VSTOController
    {
        /// <summary>
        /// The major version number of Office 2010.
        /// </summary>
        private const int Office2010Version = 14;

        /// <summary>
        /// Gets the controller of the add-in.
        /// </summary>
        public static VSTOController TheMgr { get; } = new VSTOController();

        /// <summary>
        /// Gets or sets the Word application the add-in runs in; the add-in's start-up sets it.
        /// </summary>
        public Application Application { get; set; }

        /// <summary>
        /// Gets a value indicating whether the host is Office 2010 or a later version.
        /// </summary>
        public bool IsOffice2010OrHigher
        {
            get
            {
                string version = this.Application.Version;
                int separator = version.IndexOf('.');
                int major = Int32.Parse(separator < 0 ? version : version.Substring(0, separator), CultureInfo.InvariantCulture);
                return major >= Office2010Version;
            }
        }
    }
}
