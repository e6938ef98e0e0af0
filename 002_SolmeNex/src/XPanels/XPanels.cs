/*
 * Exposes a single native function that takes two XSD-related strings and a request, and returns a
 * string.
 */
using System.Runtime.InteropServices;

namespace SolmeNex.XPanels
{
    public static class XPanels
    {
        /// <summary>
        /// Strings cross as ANSI char pointers using cdecl, and the DLL loads on the first call.
        /// </summary>
        [DllImport("XPanelsLib.dll", EntryPoint = "ExecuteRequest", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern string ExecuteRequest([MarshalAs(UnmanagedType.LPStr)]string sXSDDirName,
              [MarshalAs(UnmanagedType.LPStr)]string sXSDFileName,
              [MarshalAs(UnmanagedType.LPStr)]string request);
    }
}
