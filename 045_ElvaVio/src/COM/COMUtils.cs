namespace COM
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helpers for the COM objects handed out by Excel.
    /// </summary>
    public static class COMUtils
    {
        /// <summary>
        /// Releases the runtime callable wrapper of a COM object at once; any other object is left
        /// alone.
        /// </summary>
        public static void ifComRelease(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
    }
}
