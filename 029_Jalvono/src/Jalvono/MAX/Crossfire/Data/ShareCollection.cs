using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// Converts paths on mapped network drives to the UNC paths of their shares, so that links to a
    /// file stay valid for other users and other drive mappings.
    /// </summary>
    public static class ShareCollection
    {
        private const int NoError = 0;

        /// <summary>
        /// Returns the UNC form of a path on a mapped network drive (for example Z:\Reports\a.xlsx
        /// becomes \\server\share\Reports\a.xlsx); other paths are returned as they are.
        /// </summary>
        public static string PathToUnc(string path)
        {
            if (string.IsNullOrEmpty(path) || !Path.IsPathRooted(path))
            {
                return path;
            }

            string root = Path.GetPathRoot(path);
            if (root.Length < 2 || root[1] != ':' || new DriveInfo(root).DriveType != DriveType.Network)
            {
                return path;
            }

            var share = new StringBuilder(512);
            int length = share.Capacity;
            if (NativeMethods.WNetGetConnection(root.Substring(0, 2), share, ref length) != NoError)
            {
                return path;
            }

            return Path.Combine(share.ToString(), path.Substring(root.Length));
        }

        private static class NativeMethods
        {
            [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
            public static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);
        }
    }
}
