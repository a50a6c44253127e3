namespace ElvaVio.OfficeConnect.Clients.Helpers
{
    /// <summary>
    /// Converts sizes between screen pixels (at 96 dots per inch) and points.
    /// </summary>
    internal static class SizeUtility
    {
        private const float PointsPerInch = 72f;
        private const float PixelsPerInch = 96f;

        /// <summary>
        /// Converts a size in pixels to points: 96 pixels are 72 points.
        /// </summary>
        public static float PixelSizeToPoints(float pixels)
        {
            return pixels * PointsPerInch / PixelsPerInch;
        }
    }
}
