using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElvaVio.Connection;
using ElvaVio.Common;
using ElvaVio.Planning.Common;
using System.Globalization;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Builds the numeric codes used as folder names for the XML caches: one per user and instance,
    /// and one per set of instance properties.
    /// </summary>
    internal static class HashingUtility
    {
        /// <summary>
        /// Generates a unique code based on the specified user name.
        /// </summary>
        /// <param name="userName">The user name to be used while generating the code.</param>
        /// <param name="instanceCode">The unique instance code for the Planning instance.</param>
        /// <returns>A unique code that represents the specified username.</returns>
        public static string GenerateCodeFromUserName(string userName, string instanceCode)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentNullException("instanceCode");
            }

            // Each character becomes its UTF-16 value minus 48, so '0'..'9' map to 0..9 and 'a'
            // maps to 49. The two parts are joined without a separator, so user "ab" with instance
            // "c1" gives the same code as user "a" with instance "bc1".
            IEnumerable<long> elementValues = (userName + instanceCode).Select(c => (long)(c - 48));
            return GeneralUtility.CreateDeterministicUniqueIdentifier(elementValues).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Generates a unique code based on the specified credential.
        /// </summary>
        /// <param name="credential">An object that represents user credentials.</param>
        /// <param name="instanceCode">The unique instance code for the Planning instance.</param>
        /// <returns>A unique code that represents the specified credential.</returns>
        public static string GenerateCodeFromCredential(ICredential credential, string instanceCode)
        {
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException("Value can't be null or empty.", "instanceCode");
            }

            // Only these two credential types yield a user name. Any other type ends in the
            // exception below.
            string userName = (credential as PlanningTokenCredential)?.UserName ?? (credential as UserCredential)?.UserName;
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Can't get the username form the specified credential.", "credential");
            }

            return GenerateCodeFromUserName(userName, instanceCode);
        }

        /// <summary>
        /// Generates a unique code based on the specified instance properties.
        /// </summary>
        /// <param name="instanceProperties">An enumerable collection of instance properties that are arbitrary 
        /// strings to represent dynamic sources that can influence to the response of a planning call.</param>
        /// <returns>A unique code that represents the specified instance properties.</returns>
        public static string GenerateCodeFromProperties(IEnumerable<string> instanceProperties)
        {
            // Properties are concatenated without separators, so ["ab", "c"] and ["a", "bc"] give
            // the same code. A null collection throws from Any.
            if (instanceProperties.Any(x => !x.IsNullOrEmpty()))
            {
                StringBuilder segmentandValueTupples = instanceProperties.Aggregate(new StringBuilder(), (sb, x) => sb.Append(x));
                IEnumerable<long> elementValues = segmentandValueTupples.ToString().Select(c => (long)(c - 48));
                return GeneralUtility.CreateDeterministicUniqueIdentifier(elementValues).ToString(CultureInfo.InvariantCulture);
            }

            // Path.Combine ignores this empty segment, so the cache then sits directly in the user
            // folder.
            return string.Empty;
        }
    }
}
