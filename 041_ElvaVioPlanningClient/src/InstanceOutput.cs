/*
 * Holds the instance list from an instance response, read from an instances wrapper element.
 */
using ElvaVio.Common;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class InstanceOutput
    {
        #region Instance Summaries

        /// <summary>
        /// Gets the collection of instances.
        ///	</summary>
        [XmlArray("instances")]
        [XmlArrayItem("instance")]
        public Collection<Instance> Instances { get; private set; }
        #endregion // Instance Summaries

        #region Constructors

        public InstanceOutput()
        {
            // Created here so Instances is never null, even when the response has no instances.
            this.Instances = new Collection<Instance>();
        }

        #endregion // Constructors
    }
}
