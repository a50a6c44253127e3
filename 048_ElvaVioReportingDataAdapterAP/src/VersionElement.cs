using System;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents the Axiom version that will be shown as an element in the version dimension.
    /// </summary>
    public class VersionElement : PlanningElement
    {
        /// <summary>
        /// Copied from the version at construction and never changed afterwards.
        /// </summary>
        public string DetailFieldsId { get; }

        public string VersionType { get; }

        /// <summary>
        /// Creates a new instance with the given version.
        /// </summary>
        /// <param name="responseVersion">The version that will be used to build the element.</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="responseVersion"/> is <code>null</code></exception>
        public VersionElement(Version responseVersion)
            : this(responseVersion, PlanningElementType.VersionElementType)
        {}

        /// <summary>
        /// Creates a new instance with the given version.
        /// </summary>
        /// <param name="responseVersion">The version that will be used to build the element.</param>
        /// <param name="versionType">The version's type</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="responseVersion"/> is <code>null</code></exception>
        internal VersionElement(Version responseVersion, PlanningElementType versionType)
            :base(GeneralUtility.CheckNotNull(responseVersion, "responseVersion").Id, versionType, responseVersion.Name, responseVersion.Description)
        {
            // The base constructor has already run with this name, so this check throws only after
            // the base has been built; a null version fails earlier through the base call.
            if (String.IsNullOrEmpty(responseVersion.Name))
            {
                throw new ArgumentException("Value's name can't be null or empty.", "responseVersion");
            }
            this.IsDefault = responseVersion.IsDefaultVersion;
            this.DetailFieldsId = responseVersion.DetailFieldsId;
            // Stored as its string form rather than the enum value.
            this.VersionType = responseVersion.VersionType.ToStringValue();
        }
    }
}
