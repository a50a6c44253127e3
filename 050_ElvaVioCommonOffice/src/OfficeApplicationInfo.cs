namespace ElvaVio.Common.Office
{
    /// <summary>
    /// What was found of one installed Office application.
    /// </summary>
    public sealed class OfficeApplicationInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OfficeApplicationInfo"/> class.
        /// </summary>
        /// <param name="identifier">The application and the file version of its executable, or <c>null</c> when it was not found.</param>
        /// <param name="is64Bit">Whether the executable is a 64-bit program.</param>
        public OfficeApplicationInfo(string identifier, bool is64Bit)
        {
            this.Identifier = identifier;
            this.Is64Bit = is64Bit;
        }

        /// <summary>
        /// Gets the application and the file version of its executable, or <c>null</c> when it was not found.
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Gets a value indicating whether the executable is a 64-bit program.
        /// </summary>
        public bool Is64Bit { get; }
    }
}
