// Stand-in entry point: runs the local replacement for the MelnoDor site, session and grid servers.
using System;
using System.IO;
using System.Threading;

namespace MelnoDor.StandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data.txt");
            int port = 18080;
            int rate = 0;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--data" && value != null)
                {
                    data = value;
                }
                else if (args[i] == "--port" && int.TryParse(value, out port))
                {
                }
                else if (args[i] == "--rate" && int.TryParse(value, out rate))
                {
                }
                else
                {
                    Console.Error.WriteLine("usage: MelnoDorServer [--data FILE] [--port N] [--rate KBPS]");
                    return 2;
                }
                i++;
            }

            using (StandInServer server = new StandInServer(data, port, rate))
            {
                Console.WriteLine($"stand-in server: http_proxy=http://127.0.0.1:{server.HttpPort} session=127.0.0.1:{server.SessionPort}");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
