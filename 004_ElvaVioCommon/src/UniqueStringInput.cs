using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Common
{
    /// <summary>
    /// What is needed to make a name that is not taken yet: a format with its parameters for the
    /// plain name, and a second format with its parameters for when the plain name is taken, one of
    /// which is the slot that receives a running number.
    /// </summary>
    public class UniqueStringInput
    {
        /// <param name="format">The format of the plain name.</param>
        /// <param name="formatParams">The parameters of <paramref name="format"/>.</param>
        /// <param name="indexOfParamToBeTruncated">The parameter shortened when the plain name is too long.</param>
        /// <param name="formatIfExists">The format used when the plain name is taken.</param>
        /// <param name="args">The parameters of <paramref name="formatIfExists"/>.</param>
        /// <param name="indexOfUniqueIdFormatParamToBeTruncated">The parameter of <paramref name="args"/> shortened when the name is too long.</param>
        /// <param name="indexOfUniqueIdFormatParam">The slot of <paramref name="args"/> that receives the number; by default the last one.</param>
        public UniqueStringInput(
            string format,
            IEnumerable<string> formatParams,
            int indexOfParamToBeTruncated = 0,
            string formatIfExists = null,
            IEnumerable<string> args = null,
            int indexOfUniqueIdFormatParamToBeTruncated = 0,
            int? indexOfUniqueIdFormatParam = null)
        {
            this.Format = Throw.IfNull(format, nameof(format));
            this.FormatParams = Throw.IfNull(formatParams, nameof(formatParams)).ToArray();
            this.IndexOfParamToBeTruncated = indexOfParamToBeTruncated;
            this.UniqueIdFormat = formatIfExists;
            this.UniqueIdFormatParams = args?.ToArray() ?? new string[0];
            this.IndexOfUniqueIdFormatParamToBeTruncated = indexOfUniqueIdFormatParamToBeTruncated;
            this.IndexOfUniqueIdFormatParam = indexOfUniqueIdFormatParam ?? this.UniqueIdFormatParams.Count - 1;
        }

        public string Format { get; }

        public IReadOnlyList<string> FormatParams { get; }

        public int IndexOfParamToBeTruncated { get; }

        public string UniqueIdFormat { get; }

        public IReadOnlyList<string> UniqueIdFormatParams { get; }

        public int IndexOfUniqueIdFormatParamToBeTruncated { get; }

        public int IndexOfUniqueIdFormatParam { get; }
    }
}
