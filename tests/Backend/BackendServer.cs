/*
 * Starts the backend web app once, lazily, on a free loopback port, and hands tests its base URL
 * to build their requests on.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Melnoza.BrinoTra.Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Melnoza.BrinoTra.Tests.Backend
{
    /// <summary>
    /// The backend stand-in, started once per test run in this process on a free loopback port,
    /// from its own seed file.
    /// </summary>
    internal static class BackendServer
    {
        /// <summary>
        /// Lazy runs Start only on the first read of Url, and its default mode lets only one thread
        /// run it, so every test in the process shares one server.
        /// </summary>
        private static readonly Lazy<string> _url = new Lazy<string>(Start);

        public static string Url => _url.Value;

        private static string Start()
        {
            // Binding port 0 lets the OS choose a free port; the probe is stopped so that Kestrel
            // can bind that same port below.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            BackendApp.Configure(app, Path.Combine(AppContext.BaseDirectory, "seed.json"));
            app.StartAsync().GetAwaiter().GetResult();
            return $"http://127.0.0.1:{port}";
        }
    }
}
