using System;
using System.IO;
using System.Threading;

namespace StandInServer
{
    /// <summary>
    /// StandInServer.exe [address] [data file] [token lifetime in seconds]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:5080/";
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            var lifetime = TimeSpan.FromSeconds(args.Length > 2 ? int.Parse(args[2]) : 3600);
            new StandInServer(prefix, dataFile, lifetime).Start();
            Console.WriteLine("Stand-in server listening on " + prefix);
            new ManualResetEvent(false).WaitOne();
        }
    }
}
