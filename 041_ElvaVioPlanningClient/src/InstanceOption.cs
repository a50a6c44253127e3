namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Features or functionality with client-side control that can be enabled or disabled on an instance. 
    /// Contact customer support to update an instance option configuration.
    /// </summary>
    public static class InstanceOption
    {
        /// <summary>
        /// The instance can use the OfficeConnect add-in to Microsoft Excel with enhanced options for creating new financial models, adding users and workbooks, refreshing data, 
        /// easily setting read and write actions, and enabling users to work offline.
        /// </summary>
        public static readonly string OfficeConnect = "OFFICECONNECT";

        /// <summary>
        /// The instance can enhance team performance with nuanced user and group security controls over read, write, and cell-locking permissions.
        /// </summary>
        public static readonly string ElementAccessControlOption = "DIMENSION_ACCESS_CONTROL";

        /// <summary>
        /// The instance can use model versions to enforce conditional and single sign-on (SSO) authorization controls.
        /// </summary>
        public static readonly string ModelVersioning = "MODEL_VERSIONING";
    }
}
