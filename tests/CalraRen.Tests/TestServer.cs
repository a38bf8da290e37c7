using System;
using System.Net;
using System.Net.Sockets;
using CalraRen.Server;
using Microsoft.AspNetCore.Builder;

namespace CalraRen.Tests
{
    // The server stand-in started in the test process on a free loopback port, with an empty store.
    sealed class TestServer : IDisposable
    {
        readonly WebApplication app;

        public TestServer(params string[] options)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var args = new string[options.Length + 2];
            args[0] = "--urls";
            args[1] = "http://127.0.0.1:" + port;
            options.CopyTo(args, 2);
            app = ServerApp.Build(args);
            app.StartAsync().GetAwaiter().GetResult();
            Url = "http://127.0.0.1:" + port + "/appserver?";
        }

        // What the app's CALRAREN_SERVER takes: the base every request is appended to.
        public string Url { get; }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
        }
    }
}
