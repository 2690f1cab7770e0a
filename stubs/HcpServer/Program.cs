// Replacement for an HCP server: HcpServer <port> <namespace folder> <user> <password> [--no-versioning]
using System;
using System.Threading;

namespace HcpServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: HcpServer <port> <namespace folder> <user> <password> [--no-versioning]");
                Environment.Exit(2);
            }
            var server = new HcpNamespaceServer(args[1], int.Parse(args[0]), args[2], args[3], Array.IndexOf(args, "--no-versioning") < 0);
            server.Start();
            Console.WriteLine("HCP namespace {0} served on http://localhost:{1}/", args[1], args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
