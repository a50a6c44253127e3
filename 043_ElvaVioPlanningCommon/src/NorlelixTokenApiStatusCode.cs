namespace ElvaVio.Planning.Common
{
    /// <summary>Represents a status code</summary>
    internal enum NorlelixTokenApiStatusCode
    {
        /// Success
        Success = 0,
        // Unexpected error.
        UnexpectedError = 1000,
        // Time out in case of slow response.
        TimeoutError = 1001,
        // Unable to establish SSL connection or connection was unexpectedly closed.
        IOException = 1002,
        // Unable to communicate securely with the auth server due to invalid server certificate.
        InvalidCertificate = 1003,
        // Invalid response payload structure for token exchange with specified endpoints.
        XmlParseException = 1004,
        // [FinancialsServer]AuthenticationError: Invalid Properties of the Connection Object, or the connection to gateway fails.
        AuthenticationError = 1005,
        // [PlanningExceptions]Unexpected Exception happened in Planning (Server).
        UnexpectedExceptionInPlanning = 1006,
        // [PlanningExceptions] Empty norlelix_auth_ems property received from Sentinel (Required for auth).
        EmptyEmsProperty = 1007,
        // [FinancialsServer] Unable to find the client certificate for authenticating with api-gateway host.
        ApiClientCertificateError = 1008,
        // [FinancialsServer] Empty norlelix_session_timeout in response received from Sentinel (Required for WD auth).
        EmptySessionTimeout = 1009,
        // [FinancialsServer] Planning App Role not assigned to the user.
        PlanningRoleNotAssigned = 1010
    }
}
