/*
 * Serves one fixed body as JSON over HTTP on loopback. The constructor picks a free port, starts
 * an HttpListener on it and leaves a background task answering requests until Dispose stops the
 * listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Tests.Data
{
    /// <summary>
    /// A one-reply HTTP server on a free loopback port: answers every request with the given body.
    /// </summary>
    internal sealed class ReplyServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string Url { get; }

        public ReplyServer(string body)
        {
            // Port 0 makes the OS assign a free port. The probe is stopped at once so the
            // HttpListener can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            // HttpListener prefixes must end in a slash, while Url itself is kept without one.
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // After Dispose stops the listener, the pending wait throws, and returning
                    // here ends the loop.
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
