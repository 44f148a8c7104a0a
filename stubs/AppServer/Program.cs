// A working replacement of the chat app's HTTP server, for local runs and tests (see README.md).
using System;
using Microsoft.Extensions.Hosting;

namespace AppServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = 8089;
            int i = Array.IndexOf(args, "--port");
            if (i >= 0 && i + 1 < args.Length)
            {
                port = int.Parse(args[i + 1]);
            }
            var app = AppServerHost.Start(port);
            Console.WriteLine("AppServer listening on http://127.0.0.1:" + port);
            app.WaitForShutdown();
        }
    }
}
