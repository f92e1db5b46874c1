using System;
using System.IO;
using AppScan.Utilities;

namespace Example
{
    /// <summary>
    /// Snaps a page (a URL or an .html file) to an image, writes a thumbnail beside it and prints both states.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Example <url or .html file> <image.png>");
                return;
            }
            string page = File.Exists(args[0]) ? new Uri(Path.GetFullPath(args[0])).AbsoluteUri : args[0];
            string thumb = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[1])), "thumb-" + Path.GetFileName(args[1]));

            ImageCapture capture = new ImageCapture();
            Console.WriteLine("snap: " + capture.SnapUrl(page, args[1]));
            Console.WriteLine("thumbnail " + thumb + ": " + capture.SnapThumb(args[1], thumb));
        }
    }
}
