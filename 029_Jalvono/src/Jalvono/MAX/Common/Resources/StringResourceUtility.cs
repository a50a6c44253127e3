using ElvaVio.OfficeConnect.Reporting.Briterel.Resources;

namespace Jalvono.MAX.Common.Resources
{
    /// <summary>
    /// Looks up the designer's strings by their resource name.
    /// </summary>
    public static class StringResourceUtility
    {
        /// <summary>
        /// Returns the string stored under the given name, or the name itself when there is none.
        /// </summary>
        public static string GetString(string pStringName)
        {
            return StringResources.ResourceManager.GetString(pStringName, StringResources.Culture) ?? pStringName;
        }
    }
}
