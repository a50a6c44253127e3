namespace ElvaVio.Common.Constants
{
    /// <summary>
    /// The product version and source revision stamped into this build.
    /// </summary>
    public static class AuditVersionAndRevision
    {
        public const string Version = AssemblyFileProperties.Version;

        public const string Revision = AssemblyFileProperties.SourceRevisionId;
    }
}
