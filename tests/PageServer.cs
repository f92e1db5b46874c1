using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Answers every request on 127.0.0.1 with one page, after a delay, and keeps each request's
    /// first line. It serves as the web server or as the proxy of the ImageCapture tests.
    /// </summary>
    public sealed class PageServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string page;
        private readonly int delay;
        public readonly List<string> Requests = new List<string>();

        public PageServer(string page, int delay = 0)
        {
            this.page = page;
            this.delay = delay;
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream);
                        lock (Requests)
                            Requests.Add(reader.ReadLine());
                        while (reader.ReadLine() != "") { }
                        Thread.Sleep(delay);
                        byte[] body = Encoding.UTF8.GetBytes(page);
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nConnection: close\r\nContent-Length: " + body.Length + "\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped, or the client left before the answer.
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
