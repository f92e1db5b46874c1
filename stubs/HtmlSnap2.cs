// Stand-in for the HtmlSnap2 COM component, an HTML-to-image renderer that can't be had here.
// It loads the page as the component would (through WinINet's proxy, within the timeout) but
// draws no HTML: every snap is a blank white page of the snap size. It has no licensing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace HtmlSnap2
{
    public class CHtmlSnapClass
    {
        /// <summary>
        /// The image height used when SetSnapDimension is given 0, the page's own height.
        /// </summary>
        public const int PageHeight = 600;

        private const int INTERNET_OPTION_PROXY = 38;

        [DllImport("wininet")]
        private static extern bool InternetQueryOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, ref int lpdwBufferLength);

        private string code;
        private int forceSnap, async, dimensionAsImageSize, smoothingMode, delayTime;
        private int timeOut = 5000, width = 800, height = PageHeight;
        private int errorCode = 0;
        private bool lastIsUrl;
        private string lastInput, lastPath, html;
        private Bitmap image;

        public void SetCode(string code)
        {
            this.code = code;
        }

        public void SetForceSnap(int value)
        {
            forceSnap = value;
        }

        public void SetAsync(int value)
        {
            async = value;
        }

        public void EnableSnapDimensionAsImageSize(int value)
        {
            dimensionAsImageSize = value;
        }

        public void SetSmoothingMode(int value)
        {
            smoothingMode = value;
        }

        public void SetDelayTime(int value)
        {
            delayTime = value;
        }

        public void SetTimeOut(int value)
        {
            timeOut = value;
        }

        public void SetSnapDimension(int width, int height)
        {
            this.width = width;
            this.height = height == 0 ? PageHeight : height;
        }

        public int GetErrorCode()
        {
            return errorCode;
        }

        public object GetHtmlDocument()
        {
            return html;
        }

        public void SnapUrl(string url, string path)
        {
            lastIsUrl = true;
            lastInput = url;
            lastPath = path;
            try
            {
                html = Load(new Uri(url));
            }
            catch (WebException e)
            {
                errorCode = e.Status == WebExceptionStatus.Timeout ? -4 : -3;
                return;
            }
            catch (Exception)
            {
                errorCode = -3;
                return;
            }
            Snap(path);
        }

        public void SnapHtmlString(string html, string path)
        {
            lastIsUrl = false;
            lastInput = html;
            lastPath = path;
            this.html = html;
            Snap(path);
        }

        public void ReSnap()
        {
            if (lastIsUrl)
                SnapUrl(lastInput, lastPath);
            else
                SnapHtmlString(lastInput, lastPath);
        }

        public void SaveImage(string path)
        {
            errorCode = Save(image, path);
        }

        public void GetThumbnailImage(string input, string output, int width, int height, int flag)
        {
            Image source;
            try
            {
                source = Image.FromFile(input);
            }
            catch (Exception)
            {
                errorCode = -1;
                return;
            }
            using (source)
            using (Bitmap thumbnail = new Bitmap(source, width, height))
                errorCode = Save(thumbnail, output);
        }

        private string Load(Uri uri)
        {
            if (uri.IsFile)
                return File.ReadAllText(uri.LocalPath);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Timeout = timeOut;
            request.ReadWriteTimeout = timeOut;
            string proxy = QueryProxy(uri.Scheme);
            request.Proxy = proxy == null ? null : new WebProxy("http://" + proxy);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The proxy that WinINet holds for the scheme ("http=host:port https=host:port"), or null.
        /// </summary>
        private static string QueryProxy(string scheme)
        {
            int length = 3 * IntPtr.Size;
            IntPtr info = Marshal.AllocHGlobal(length);
            try
            {
                if (!InternetQueryOption(IntPtr.Zero, INTERNET_OPTION_PROXY, info, ref length))
                    return null;
                string list = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(info, IntPtr.Size));
                foreach (string entry in list.Split(' '))
                    if (entry.StartsWith(scheme + "="))
                        return entry.Substring(scheme.Length + 1);
                return null;
            }
            finally
            {
                Marshal.FreeHGlobal(info);
            }
        }

        private void Snap(string path)
        {
            if (image != null)
                image.Dispose();
            image = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(image))
                graphics.Clear(Color.White);
            errorCode = Save(image, path);
        }

        private static int Save(Image image, string path)
        {
            try
            {
                ImageFormat format = ImageFormat.Png;
                switch (Path.GetExtension(path).ToLowerInvariant())
                {
                    case ".jpg": format = ImageFormat.Jpeg; break;
                    case ".bmp": format = ImageFormat.Bmp; break;
                    case ".gif": format = ImageFormat.Gif; break;
                }
                image.Save(path, format);
                return 1;
            }
            catch (Exception)
            {
                return -2;
            }
        }
    }
}
