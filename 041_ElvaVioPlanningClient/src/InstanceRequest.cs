using ElvaVio.Common;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Request instance metadata.
    /// </summary>
    [XmlRoot("call")]
    public class InstanceRequest : XmlRequest<InstanceResponse>
    {
        #region Constructors

        /// <summary>
        /// With no Include, ShouldSerializeInclude leaves the include element out.
        /// </summary>
        public InstanceRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceRequest"/> class.
        /// </summary>
        /// <param name="includeAllInstances">if set to <c>true</c> all accessible instances are included.</param>
        public InstanceRequest(bool includeAllInstances)
        {
            // Only accessibleInstances is meaningful here. The other include attributes are still
            // written as false, with an empty userPermissions.
            this.Include = new InstanceInclude(includeAllInstances);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceRequest"/> class.
        /// </summary>
        /// <param name="includeAllInstances">
        /// If set to <c>true</c> the user of the request is a Site Admin and has access to all instances.
        /// </param>
        /// <param name="displayHierarchy">if set to <c>true</c> expose the instance hierarchy.</param>
        /// <param name="userPermissions">The user permissions.</param>
        /// <param name="getPasswordExpired">if set to <c>true</c> expose this user's password expired field.</param>
        /// <param name="getUserLocked">if set to <c>true</c> expose this user's lock status.</param>
        public InstanceRequest(bool includeAllInstances, bool displayHierarchy, string userPermissions, bool getPasswordExpired, bool getUserLocked)
        {
            this.Include = new InstanceInclude(includeAllInstances, displayHierarchy, userPermissions, getPasswordExpired, getUserLocked);
        }

        #endregion // Constructors

        protected override string InternalMethodName
        {
            get
            {
                return "exportInstances";
            }
        }

        /// <summary>
        /// Gets or sets the include.
        /// </summary>
        /// <value>
        /// The include.
        /// </value>
        [XmlElement("include")]
        public InstanceInclude Include { get; set; }

        /// <summary>
        /// A null Include is not written, so the parameterless constructor sends just the call
        /// header.
        /// </summary>
        public bool ShouldSerializeInclude()
        {
            return this.Include != null;
        }
    }
}
