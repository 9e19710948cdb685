/*
 * Declares the Windows network-connection interop as protected members, so only subclasses can
 * build a NETRESOURCE and call the two mpr.dll functions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OptionManagement
{
    /// <summary>
    /// OptionManager の基底。Windows のネットワーク接続 API (mpr.dll) を持つ。
    /// </summary>
    public abstract class IOptionManager
    {
        /// <summary>
        /// Sequential layout with CharSet.Auto makes the field order and string marshalling match
        /// the native structure, so these eight fields must keep this order and these types.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        protected struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        /// <summary>
        /// Both imports return the native status code as an int; a zero means success, and any
        /// other value is a Windows error code left for the caller to inspect.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Auto)]
        protected static extern int WNetUseConnection(IntPtr hwndOwner, ref NETRESOURCE lpNetResource,
            string lpPassword, string lpUserID, int dwFlags, StringBuilder lpAccessName,
            ref int lpBufferSize, out UInt32 lpResult);

        [DllImport("mpr.dll", CharSet = CharSet.Auto)]
        protected static extern int WNetGetConnection(string lpLocalName, StringBuilder lpRemoteName,
            ref UInt32 lpnLength);
    }
}
