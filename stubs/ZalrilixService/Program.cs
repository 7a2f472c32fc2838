// Stand-in for the Zalrilix service: starts ZalrilixServer on 127.0.0.1, at the port given on
// the command line (8180 by default), until the process is stopped.
using System;
using System.Threading;

namespace ZalrilixService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int port = (args.Length > 0) ? int.Parse(args[0]) : 8180;
            ZalrilixServer server = new ZalrilixServer(port);
            server.Start();
            Console.WriteLine("Zalrilix service stand-in on http://127.0.0.1:" + port + "/ (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
