// Stands in for the app's backend servers as one local program: Kestrel on 127.0.0.1 only, acting as the HTTP proxy
// the app is pointed at (Proxy.cs), routing each request by its Host to the file of that host under Hosts/.
// Tests start it in-process: using var server = BackendServer.Start(); then use server.Port, server.Log, server.State.
// The program prints one line per request it answered (logRequests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DorveNo.Backend
{
    public sealed class BackendServer : IDisposable
    {
        readonly WebApplication _app;

        public State State { get; }
        public int Port { get; }
        /// <summary>The value for HTTPS_PROXY / HTTP_PROXY.</summary>
        public string ProxyUrl => "http://127.0.0.1:" + Port;
        /// <summary>The local test CA certificate, the value for SSL_CERT_FILE.</summary>
        public string CaCertPath { get; }
        /// <summary>What the servers sent out (SMS, e-mail, push), one line each, oldest first.</summary>
        public IReadOnlyList<string> Log { get { lock (State.Outbox) return State.Outbox.ToArray(); } }

        BackendServer(WebApplication app, State state, int port, string caCertPath)
        {
            _app = app; State = state; Port = port; CaCertPath = caCertPath;
        }

        /// <summary>Starts the server on 127.0.0.1:port (0 picks a free port); dir holds ca.pem, ca.key.pem and Seed/.</summary>
        public static BackendServer Start(int port = 0, string dir = null, bool logRequests = false)
        {
            dir ??= Path.GetDirectoryName(typeof(BackendServer).Assembly.Location);
            var state = new State(dir);
            var proxy = new Proxy(Path.Combine(dir, "ca.pem"), Path.Combine(dir, "ca.key.pem"));
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = dir });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l =>
            {
                l.Protocols = HttpProtocols.Http1;
                l.Use(next => ctx => proxy.Handle(ctx, next));
            }));
            var app = builder.Build();
            if (logRequests)
                app.Use(async (c, next) => { await next(); Console.WriteLine(c.Request.Method + " " + c.Request.Host + c.Request.Path + " -> " + c.Response.StatusCode); });

            // Each host is one static class in Hosts/ with Map(WebApplication, State).
            foreach (var host in typeof(BackendServer).Assembly.GetTypes().Where(t => t.Namespace == "DorveNo.Backend.Hosts"))
                host.GetMethod("Map", new[] { typeof(WebApplication), typeof(State) })?.Invoke(null, new object[] { app, state });

            app.MapGet("/__admin/log", () => { lock (state.Outbox) return Results.Json(state.Outbox.ToArray()); });
            app.MapFallback((HttpContext c) =>
            {
                Console.WriteLine("No endpoint: " + c.Request.Method + " " + c.Request.Host + c.Request.Path + c.Request.QueryString);
                return Results.NotFound();
            });

            app.StartAsync().GetAwaiter().GetResult();
            return new BackendServer(app, state, new Uri(app.Urls.First()).Port, Path.Combine(dir, "ca.pem"));
        }

        /// <summary>The last code sent by SMS to a number (any written form), or null.</summary>
        public string LastSmsCode(string phone)
        {
            var prefix = "SMS to " + State.Phone(phone) + ": code ";
            return Log.LastOrDefault(l => l.StartsWith(prefix))?.Substring(prefix.Length);
        }

        public void WaitForShutdown() => _app.WaitForShutdownAsync().GetAwaiter().GetResult();

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }
    }
}
