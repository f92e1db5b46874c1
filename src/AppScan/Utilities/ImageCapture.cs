using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;

namespace AppScan.Utilities
{
    /*
         * This class is a wrapper class of the HtmlSnap2 component.
         * 
         * * How To Use?
         * 1. Prepare all input params, such as:
         *    - Width (for snap)
         *    - Delay (after page load)
         *    - Timeout
         * 
         * 2. Create a snap instance and set the parasm if any:
         *    ImageCapture snap = new ImageCapture();
         *    snap.SetDelayTime( 1000 );
         * 
         * 3. Snap the page...
         *    snap.SnapUrl( "http://127.0.0.1/somthing", "thePath" );
         * 
         * 4. Check is succeful:
         *    if( State.Successfull == snap.GetCurrentState() ) {}
         * 
         * 5. Re-snap if you want to snap the same page with different parameters. (ex. different delay time)
         *    snap.SetDelayTime( 2000 );
         *    snap.ReSnap();
         */
    public class ImageCapture
    {
        /// <summary>
        /// WinINet option numbers passed to InternetSetOption.
        /// </summary>
        private const int INTERNET_OPTION_PROXY = 38;
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        private const string INTERNAL_REQUEST = "http://appscan.internal.request/";

        private HtmlSnap2.CHtmlSnapClass snap = null;

        private int timeout = 0;
        private int delayTime = 0;

        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption,
           IntPtr lpBuffer, int dwBufferLength);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private System.Drawing.Size thumbSize = new System.Drawing.Size();

        public ImageCapture()
        {
            // Must run first, because every call below goes through the snap instance created
            // here.
            Register();

            snap.SetForceSnap(1);
            // Synchronous mode, so GetCurrentState after a snap reads the outcome of that snap.
            snap.SetAsync(0);
            snap.EnableSnapDimensionAsImageSize(1);
            snap.SetSmoothingMode(1);

            SetDelayTime(1000);
            SetTimeout(5000);
            SetSnapDimension(800, 0);

            thumbSize.Width = ThumbnailInfo.ThumbWidth;
            thumbSize.Height = ThumbnailInfo.ThumbHeight;
        }

        private void Register()
        {
            snap = new HtmlSnap2.CHtmlSnapClass();
            snap.SetCode("YOUR-HTMLSNAP-LICENSE-CODE");
        }

        private void configureProxy(int port)
        {
            // Register this process with a new proxy server info
            INTERNET_PROXY_INFO2 proxy = new INTERNET_PROXY_INFO2();
            // Access type 3 marks the block as naming an explicit proxy.
            proxy.dwAccessType = 3; // INTERNET_OPEN_TYPE_PROXY
            // Routes both http and https through the local port. Port 9000 gives
            // "http=localhost:9000 https=localhost:9000".
            proxy.lpszProxy = "http=localhost:" + port + " https=localhost:" + port;
            proxy.lpszProxyBypass = "";
            // Unmanaged copy because WinINet reads the struct through a pointer. It and its
            // strings are freed as soon as the call returns.
            IntPtr ipProxyInfo = Marshal.AllocHGlobal(Marshal.SizeOf(proxy));
            Marshal.StructureToPtr(proxy, ipProxyInfo, false);

            // A zero handle applies the option to this process's WinINet settings.
            InternetSetOptionWrapper(IntPtr.Zero, INTERNET_OPTION_PROXY, ipProxyInfo, Marshal.SizeOf(proxy));

            // Cleanup!!
            Marshal.DestroyStructure(ipProxyInfo, typeof(INTERNET_PROXY_INFO2));
            Marshal.FreeHGlobal(ipProxyInfo);
        }
        private static void InternetSetOptionWrapper(IntPtr hInternet, int dwOption,
           IntPtr lpBuffer, int dwBufferLength)
        {
            try
            {
                // The result is ignored, so failures here never reach the caller.
                InternetSetOption(hInternet, dwOption, lpBuffer, dwBufferLength);
            }
            catch (Exception)
            {
            }
        }

        private void ClearSessionCookies()
        {
            // Ends the WinINet session so session cookies from the internal request do not carry
            // into later snaps.
            InternetSetOptionWrapper(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }

        private bool ImageAbort()
        {
            // Abort callback for thumbnail creation. It never asks to abort.
            return false;
        }

        private void SetInternalProxy(int appScanPort)
        {
            configureProxy(appScanPort);
        }

        /// <summary>
        /// Remember to dispose the result.
        /// </summary>
        public object GetHtmlDocument()
        {
            return snap.GetHtmlDocument();
        }

        public Image GetThumbnailImage(Image image, int width, int height)
        {
            Image thumbnail = image.GetThumbnailImage(width, height, new Image.GetThumbnailImageAbort(ImageAbort), IntPtr.Zero);

            return thumbnail;
        }

        public Image GetThumbnailImage(string path, int width, int height)
        {
            System.IO.FileInfo info = new System.IO.FileInfo(path);
            // A missing file gives null rather than an exception.
            if (false == info.Exists)
                return null;

            using (Image image = Image.FromFile(path))
            {
                Image thumbnail = image.GetThumbnailImage(width, height, new Image.GetThumbnailImageAbort(ImageAbort), IntPtr.Zero);

                return thumbnail;
            }
        }

        /// <summary>
        /// Set the image size by setting the width and height of the page.
        /// Notes: 
        ///  1. The image size may not be as what we expected if the page is to complex.
        ///  2. You'll have to save or re-snap immediately after the SetSnapDimension since it will be reset when snapping
        ///     a different page.
        /// </summary>
        public void SetSnapDimension(int width, int height)
        {
            snap.SetSnapDimension(width, height);
        }

        public State SnapInternalURL(int id, int appScanPort, string path)
        {
            SetInternalProxy(appScanPort);

            string url = String.Format("{0}00000014{1}", INTERNAL_REQUEST, id.ToString("X8"));
            // The time-of-day suffix makes the request address differ between calls.
            url += "/" + DateTime.Now.ToLongTimeString();

            State result = SnapUrl(url, path);

            // Runs after the snap so the next snap starts without this session's cookies. The
            // proxy setting stays in effect.
            ClearSessionCookies();

            // Restores the size mode set in the constructor.
            snap.EnableSnapDimensionAsImageSize(1);
            return result;
        }

        /// <summary>
        /// Snap the given HTML and save the image to the given path.
        /// </summary>
        public State SnapHtmlString(string html, string path)
        {
            snap.SnapHtmlString(html, path);
            return GetCurrentState();
        }

        public State SnapUrl(string url, string path)
        {
            snap.SnapUrl(url, path);
            return GetCurrentState();
        }

        public State GetCurrentState()
        {
            // Maps the component's error codes. Unknown codes are reported as Normal, not as a
            // failure.
            switch (snap.GetErrorCode())
            {
                case 0:
                    return State.Normal;
                case 1:
                    return State.Successfull;
                case -1:
                    return State.FailToSnap;
                case -2:
                    return State.FailToSaveFile;
                case -3:
                    return State.FailToOpenUrl;
                case -4:
                    return State.Timeout;
                default:
                    return State.Normal;
            }
        }

        public void ReSnap()
        {
            snap.ReSnap();
        }

        /// <summary>
        /// Save the snapped page.
        /// The image will be saved it to a bitmap.
        /// </summary>
        public void SaveImage(string path)
        {
            snap.SaveImage(path);
        }

        public State SnapThumb(string inputImage, string outputThumb)
        {
            return SnapThumb(inputImage, outputThumb, thumbSize.Width, thumbSize.Height);
        }

        public State SnapThumb(string inputImage, string outputThumb, int width, int height)
        {
            try
            {
                // If the component throws, the result is reported as FailToSnap. Other outcomes
                // are read from its error code.
                snap.GetThumbnailImage(inputImage, outputThumb, width, height, 1);
                return GetCurrentState();
            }
            catch
            {
                return State.FailToSnap;
            }
        }

        /// <summary>
        /// Set the effective snap time, the unit has not been determined yet.
        /// </summary>
        public void SetTimeout(int timeout)
        {
            // Cached so the Timeout and DelayTime properties report the value last set.
            this.timeout = timeout;
            snap.SetTimeOut(timeout);
        }

        /// <summary>
        /// Set the delay time after page load, usually relates to the performance of computer, network.
        /// If you don't set this or the time is too short, the browser will take a snapshot of a semi-finished page.
        /// </summary>
        public void SetDelayTime(int delayTime)
        {
            this.delayTime = delayTime;
            snap.SetDelayTime(delayTime);
        }

        public int Timeout
        {
            get
            {
                return timeout;
            }
        }

        public int DelayTime
        {
            get
            {
                return delayTime;
            }
        }
    }

    /// <summary>
    /// Default thumbnail size of 90 by 70 pixels, used by the short SnapThumb overload.
    /// </summary>
    public static class ThumbnailInfo
    {
        public static int ThumbWidth
        {
            get
            {
                return 90;
            }
        }
        public static int ThumbHeight
        {
            get
            {
                return 70;
            }
        }
    }
}
