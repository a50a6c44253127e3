// Stand-in for the licence class of the paid word-processing library Aspose.Words, which is never
// used here. The stand-in cannot verify a licence, so it never accepts one: SetLicense always
// fails, as the library fails when its licence file is missing or invalid.
using System;
using System.IO;

namespace Aspose.Words
{
    /// <summary>
    /// Sets the licence of the library.
    /// </summary>
    public class License
    {
        /// <summary>
        /// Sets the licence from a licence file.
        /// </summary>
        /// <param name="licenseName">The file name or path of the licence.</param>
        /// <exception cref="FileNotFoundException">The licence file does not exist.</exception>
        /// <exception cref="InvalidOperationException">The licence file exists but cannot be verified.</exception>
        public void SetLicense(string licenseName)
        {
            if (string.IsNullOrEmpty(licenseName) || !File.Exists(licenseName))
            {
                throw new FileNotFoundException("Cannot find the licence file.", licenseName);
            }

            throw new InvalidOperationException("The licence cannot be verified: this stand-in accepts no licence.");
        }
    }
}
