namespace ElvaVio.OfficeConnect.Windows
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Helpers for sizing controls on displays with other than 96 dots per inch.
    /// </summary>
    public static class GraphicsUtility
    {
        private const float DefaultDpi = 96f;

        /// <summary>
        /// Gets the factor by which sizes designed for 96 dots per inch are scaled on the device
        /// of the graphics, for example 1.5 at 144 dots per inch.
        /// </summary>
        public static float GetScaleFactor(Graphics graphics)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }

            return graphics.DpiX / DefaultDpi;
        }
    }
}
