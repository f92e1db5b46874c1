using System.Runtime.InteropServices;

namespace AppScan.Utilities
{
    /// <summary>
    /// The WinINet proxy-info block passed to InternetSetOption with INTERNET_OPTION_PROXY.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct INTERNET_PROXY_INFO2
    {
        public int dwAccessType;
        public string lpszProxy;
        public string lpszProxyBypass;
    }
}
