using System.CodeDom.Compiler;

namespace ElvaVio.Common
{
    [GeneratedCode("OfficeConnect Build", "1.0")]
    public class AssemblyFileProperties
    {
        public const string Version = "2025.209.1214.3837";
        public const string SourceRevisionId = "a4d71aa38f";
    }
}
