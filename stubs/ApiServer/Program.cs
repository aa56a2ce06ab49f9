// Stand-in for the vendor's API server, written for this project; not the vendor's code.
using System;
using System.Threading;

namespace ApiServer
{
    /// <summary>
    /// Runs the stand-in: dotnet run --project stubs/ApiServer -- --port 8080 [--data folder] [--maintenance]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = 8080;
            string data = null;
            var maintenance = false;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[++i]);
                else if (args[i] == "--data")
                    data = args[++i];
                else if (args[i] == "--maintenance")
                    maintenance = true;
            }

            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            using (var standIn = new StandIn { MaintenanceMode = maintenance })
            {
                standIn.Start(port, data);
                Console.WriteLine("API server stand-in on " + standIn.BaseUrl + "/ with data from " + standIn.DataFolder + "; Ctrl+C stops it.");
                stopped.WaitOne();
            }
        }
    }
}
