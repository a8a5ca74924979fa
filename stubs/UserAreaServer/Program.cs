// Stand-in for the vendor's user-area web service: starts UserAreaServer at the address given
// (default http://127.0.0.1:8089/) and serves until the process is stopped.
using System;
using System.Threading;

namespace UserAreaServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "http://127.0.0.1:8089/";
            var server = new UserAreaServer(address);
            server.Start();
            Console.WriteLine("User-area stand-in listening at " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
