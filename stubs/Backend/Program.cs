// Stands in for the app's backend servers: `dotnet run --project stubs/Backend -- --port 5080` (or BACKEND_PORT).
using System;

namespace DorveNo.Backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--port");
            var port = int.Parse(i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable("BACKEND_PORT") ?? "5080");
            using var server = BackendServer.Start(port, logRequests: true);
            Console.WriteLine("Backend stand-in on 127.0.0.1:" + server.Port + ". Point the app at it with HTTPS_PROXY=HTTP_PROXY=" +
                              server.ProxyUrl + " SSL_CERT_FILE=" + server.CaCertPath);
            server.WaitForShutdown();
        }
    }
}
