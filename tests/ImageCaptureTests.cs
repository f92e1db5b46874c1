/*
 * Drives ImageCapture end to end against local PageServer instances, covering snaps of served
 * pages and HTML strings, failures mapped to State values, thumbnails, and snaps through a proxy.
 * Each test instance gets its own temporary folder, created in the constructor and deleted with
 * its contents in Dispose, and In builds paths inside it. Image sizes are read back from the
 * written files, so the checks cover what reached disk and not only the returned state.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using AppScan.Utilities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One class, so that its tests never run beside each other: SnapInternalURL sets the
    /// process's WinINet proxy.
    /// </summary>
    public class ImageCaptureTests : IDisposable
    {
        private const string Page = "<html><body>page</body></html>";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly ImageCapture capture = new ImageCapture();

        [DllImport("wininet")]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public ImageCaptureTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string In(string name)
        {
            return Path.Combine(folder, name);
        }

        private static int WidthOf(string path)
        {
            using (Image image = Image.FromFile(path))
                return image.Width;
        }

        [Fact]
        public void SnapsAServedPageAndHtml()
        {
            using (PageServer server = new PageServer(Page))
            {
                // Before any SetSnapDimension call, the test expects an 800-pixel width.
                Assert.Equal(State.Successfull, capture.SnapUrl("http://127.0.0.1:" + server.Port + "/page", In("page.png")));
                Assert.Equal(800, WidthOf(In("page.png")));
                Assert.Equal(Page, capture.GetHtmlDocument());

                capture.SetSnapDimension(400, 300);
                // ReSnap repeats the last snap, a URL, so page.png is rewritten at 400 wide and
                // the server sees a second request.
                capture.ReSnap();
                Assert.Equal(State.Successfull, capture.GetCurrentState());
                Assert.Equal(400, WidthOf(In("page.png")));
                Assert.Equal(2, server.Requests.Count);
                // SaveImage writes the image held from the last snap, here as a .bmp, so it is 400
                // wide as well.
                capture.SaveImage(In("copy.bmp"));
                Assert.Equal(400, WidthOf(In("copy.bmp")));
            }
            // The server is gone by now, but an HTML string needs no network and keeps the 400
            // width set earlier.
            Assert.Equal(State.Successfull, capture.SnapHtmlString("<p>html</p>", In("html.jpg")));
            Assert.Equal(400, WidthOf(In("html.jpg")));
            Assert.Equal("<p>html</p>", capture.GetHtmlDocument());

            capture.SetTimeout(1234);
            capture.SetDelayTime(56);
            Assert.Equal(1234, capture.Timeout);
            Assert.Equal(56, capture.DelayTime);
        }

        [Fact]
        public void GetCurrentStateTellsWhatFailed()
        {
            Assert.Equal(State.Normal, capture.GetCurrentState());
            int refused;
            // Disposing the server at once leaves a loopback port with no listener, so the
            // connection is refused and the snap reports FailToOpenUrl.
            using (PageServer closed = new PageServer(Page))
                refused = closed.Port;
            Assert.Equal(State.FailToOpenUrl, capture.SnapUrl("http://127.0.0.1:" + refused + "/", In("a.png")));
            // The server waits 3000 ms before answering, which is longer than the 300 ms timeout,
            // so the snap reports Timeout.
            using (PageServer slow = new PageServer(Page, 3000))
            {
                capture.SetTimeout(300);
                Assert.Equal(State.Timeout, capture.SnapUrl("http://127.0.0.1:" + slow.Port + "/", In("a.png")));
            }
            // The snap itself works, but the missing folder makes the save fail.
            Assert.Equal(State.FailToSaveFile, capture.SnapHtmlString(Page, In("missing/a.png")));
        }

        [Fact]
        public void MakesThumbnails()
        {
            capture.SnapHtmlString(Page, In("page.png"));
            using (Image image = Image.FromFile(In("page.png")))
            using (Image thumbnail = capture.GetThumbnailImage(image, 40, 30))
                Assert.Equal(new Size(40, 30), thumbnail.Size);
            using (Image thumbnail = capture.GetThumbnailImage(In("page.png"), 20, 10))
                Assert.Equal(new Size(20, 10), thumbnail.Size);
            Assert.Null(capture.GetThumbnailImage(In("missing.png"), 20, 10));

            // SnapThumb chooses the thumbnail size itself, and the test expects 90 by 70.
            Assert.Equal(State.Successfull, capture.SnapThumb(In("page.png"), In("thumb.png")));
            using (Image thumbnail = Image.FromFile(In("thumb.png")))
                Assert.Equal(new Size(90, 70), thumbnail.Size);
            Assert.Equal(State.FailToSnap, capture.SnapThumb(In("missing.png"), In("thumb.png")));
        }

        [Fact]
        public void SnapInternalUrlGoesThroughTheProxyOnThePort()
        {
            try
            {
                int port;
                using (PageServer proxy = new PageServer(Page))
                {
                    port = proxy.Port;
                    Assert.Equal(State.Successfull, capture.SnapInternalURL(0xABC, port, In("internal.png")));
                    Assert.True(File.Exists(In("internal.png")));
                    // A request sent to a proxy carries the absolute URL as the second field of
                    // its first line, so that field parses as a full Uri.
                    Uri requested = new Uri(proxy.Requests[0].Split(' ')[1]);
                    Assert.StartsWith("/0000001400000ABC/", requested.AbsolutePath);
                }
                // With the proxy closed, the same call fails to open, which shows the snap was
                // routed through that port.
                Assert.Equal(State.FailToOpenUrl, capture.SnapInternalURL(0xABC, port, In("internal.png")));
            }
            finally
            {
                // Back to a direct connection for the other tests.
                InternetSetOption(IntPtr.Zero, 38, IntPtr.Zero, 0);
            }
        }
    }
}
