// Stand-in for the vendor's API server, written for this project; not the vendor's code.
using System;
using System.Threading;

namespace ApiServer
{
    /// <summary>
    /// Runs the stand-in: dotnet run --project stubs/ApiServer -- --port 8080 [--data folder]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = 8080;
            string data = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--data")
                    data = args[i + 1];
            }

            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            using (var standIn = new StandIn())
            {
                standIn.Start(port, data);
                Console.WriteLine("API server stand-in on " + standIn.BaseUrl + "/ with data from " + standIn.DataFolder + "; Ctrl+C stops it.");
                stopped.WaitOne();
            }
        }
    }
}
