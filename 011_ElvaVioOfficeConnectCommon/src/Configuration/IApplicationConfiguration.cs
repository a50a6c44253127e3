namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;

    /// <summary>
    /// Represents the application configuration.
    /// </summary>
    /// <remarks>This configuration can be used for the libraries: Common, Connection, OfficeConnect.Common, etc.</remarks>
    public interface IApplicationConfiguration
    {
        /// <summary>
        /// Gets the data adapter id.
        /// </summary>
        /// <value>
        /// The data adapter id.
        /// </value>
        int DataAdapterId { get; }

        /// <summary>
        /// Gets the application name suffix.
        /// </summary>
        /// <value>
        /// The application name suffix.
        /// </value>
        string AppNameSuffix { get; }

        /// <summary>
        /// Gets a value indicating whether office connect has been machine wide installed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is machine installation; otherwise, <c>false</c>.
        /// </value>
        bool IsMachineInstallation { get; }

        /// <summary>
        /// Gets a value indicating whether this PA environment is internal.
        /// </summary>
        /// <value>
        /// This will be false if the user is an impersonator and the environment where they are connecting is not internal.
        /// </value>
        bool IsInternal { get; }

        /// <summary>
        /// Gets the type of the build.
        /// </summary>
        /// <value>
        /// The type of the build.
        /// </value>
        BuildVariant BuildVariant { get; }

        /// <summary>
        /// Gets the timeout.
        /// </summary>
        /// <value>
        /// The timeout.
        /// </value>
        TimeSpan Timeout { get; }

        /// <summary>
        /// Gets the presentation timeout.
        /// </summary>
        /// <value>
        /// The presentation timeout.
        /// </value>
        TimeSpan PresentationTimeout { get; }

        /// <summary>
        /// Gets the presentation batch cell count.
        /// </summary>
        /// <value>
        /// The presentation batch cell count.
        /// </value>
        int PresentationBatchCellCount { get; }

        /// <summary>
        /// Gets a value indicating whether presentation batching is enabled.
        /// </summary>
        bool IsPresentationBatchingEnabled { get; }
    }
}
