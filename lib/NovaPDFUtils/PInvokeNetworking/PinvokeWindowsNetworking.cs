using System.Runtime.InteropServices;

namespace NovaPDFUtils.PInvokeNetworking
{
    /// <summary>
    /// Connects to and disconnects from a network share (mpr.dll), so files on it can be read
    /// </summary>
    public static class PinvokeWindowsNetworking
    {
        private const int RESOURCETYPE_DISK = 0x00000001;
        private const int CONNECT_TEMPORARY = 0x00000004;
        private const int NO_ERROR = 0;

        [StructLayout(LayoutKind.Sequential)]
        private class NETRESOURCE
        {
            public int dwScope = 0;
            public int dwType = 0;
            public int dwDisplayType = 0;
            public int dwUsage = 0;
            public string lpLocalName = "";
            public string lpRemoteName = "";
            public string lpComment = "";
            public string lpProvider = "";
        }

        [DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(NETRESOURCE lpNetResource, string lpPassword, string lpUsername, int dwFlags);

        [DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(string lpName, int dwFlags, bool fForce);

        /// <summary>
        /// Connects to a share with the given user
        /// </summary>
        /// <param name="remoteUNC">the share, \\server\folder</param>
        /// <param name="username">user name</param>
        /// <param name="password">password</param>
        /// <returns>null when connected, else the Windows error code</returns>
        public static string connectToRemote(string remoteUNC, string username, string password)
        {
            NETRESOURCE nr = new NETRESOURCE();
            nr.dwType = RESOURCETYPE_DISK;
            nr.lpRemoteName = remoteUNC;

            int ret = WNetAddConnection2(nr, password, username, CONNECT_TEMPORARY);
            if (ret == NO_ERROR)
            {
                return null;
            }
            return "Error " + ret;
        }

        /// <summary>
        /// Disconnects from a share
        /// </summary>
        /// <param name="remoteUNC">the share, \\server\folder</param>
        /// <returns>null when disconnected, else the Windows error code</returns>
        public static string disconnectRemote(string remoteUNC)
        {
            int ret = WNetCancelConnection2(remoteUNC, 0, false);
            if (ret == NO_ERROR)
            {
                return null;
            }
            return "Error " + ret;
        }
    }
}
