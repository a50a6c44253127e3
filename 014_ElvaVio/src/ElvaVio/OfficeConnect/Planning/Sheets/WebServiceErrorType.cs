namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Various webservice error types that can be returned from the server.
    /// </summary>
    public enum WebServiceErrorType
    {
        /// <summary>
        /// unknown error.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// A timeout when accessing our models.
        /// </summary>
        ModelTimeOut = 1,
        RESOURCE_OUTDATED = 2
    }
}
