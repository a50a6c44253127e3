using ElvaVio.Common;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// Class which holds stratum visibility information
    /// </summary>
    public class StratumVisibilityInfo
    {
        /// <summary>
        /// Gets the Id of the Stratum
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the Stratum is to be visible
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StratumVisibilityInfo" /> class.
        /// </summary>
        /// <param name="id">The Id of the Stratum.</param>
        /// <param name="visible">A value indicating whether the Stratum is to be visible</param>
        public StratumVisibilityInfo(string id, bool visible)
        {
            this.Id = id;
            this.Visible = visible;
        }

        /// <summary>
        /// Gets a hash code for the object.
        /// </summary>
        /// <returns>A hash code for the object</returns>
        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(this.Id, this.Visible);
        }

        /// <summary>
        /// Checks if the given object equals this StratumVisibilityInfo object.
        /// </summary>
        /// <param name="obj">An object to check if it equals this object</param>
        /// <returns>True if the objects are equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            var other = obj as StratumVisibilityInfo;

            return other != null
                && this.Id == other.Id
                && this.Visible == other.Visible;
        }
    }
}
