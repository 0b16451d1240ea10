// Stand-in for the game's server: plain, players in memory, answers the client's wire protocol. This is its command line.
using System;
using System.Globalization;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// dotnet run --project stubs/GameServer -- PORT [DATAFILE]
    /// Serves on 127.0.0.1:PORT and prints each request's action and each reply's first 200
    /// characters. Commands on standard input: "fatal CODE" (answer the next request with that
    /// error code), "push LINE" (send a raw line to every client), "quit". At the end of the
    /// input it keeps serving until killed, so it can run in the background with &lt;/dev/null.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("usage: GameServer PORT [DATAFILE]");
                return 2;
            }
            Server server = new Server(args.Length > 1 ? args[1] : null);
            server.Log = Console.WriteLine;
            port = server.Start(port);
            Console.WriteLine("GameServer listening on 127.0.0.1:" + port + " (data version " + server.DataVersion + ")");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                int code;
                if (line == "quit")
                {
                    server.Stop();
                    return 0;
                }
                else if (line.StartsWith("fatal ") && int.TryParse(line.Substring(6).Trim(), out code))
                {
                    server.FailNextWith = code;
                    Console.WriteLine("next request gets error " + code);
                }
                else if (line.StartsWith("push "))
                {
                    server.Push(line.Substring(5));
                    Console.WriteLine("pushed");
                }
                else if (line.Length > 0)
                {
                    Console.WriteLine("commands: fatal CODE | push LINE | quit");
                }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
