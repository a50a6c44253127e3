namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// HRESULTs that Excel's COM calls fail with.
    /// </summary>
    internal enum ComHResult
    {
        /// <summary>
        /// Excel is busy (a cell or sheet name is being edited) and refuses the call.
        /// </summary>
        RPC_E_SERVERCALL_RETRYLATER = unchecked((int)0x8001010A),
    }
}
