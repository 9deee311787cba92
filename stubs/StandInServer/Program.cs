// Stand-in for the game's login service and its build storage, so that the launcher runs here.
// It is not the real service: one process on 127.0.0.1 answers the login chain under /gameLogin
// and serves the blobs that it makes at start from a folder of builds under /builds/
// (../../../shared/DESIGN.md gives both contracts).
// mono StandInServer.exe --port N --builds DIR --user NAME:PASSWORD [--user ...] [--launcher 187] [--chunk BYTES]
//   [--server NAME=ADDRESS ...] (the game servers GetServerList lists, in order; one, Stand-in=localhost:7777, without it)
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            int chunk = 256;
            string builds = null;
            string launcher = "187";
            Dictionary<string, string> accounts = new Dictionary<string, string>();
            List<KeyValuePair<string, string>> servers = new List<KeyValuePair<string, string>>();

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--builds": builds = args[i + 1]; break;
                    case "--launcher": launcher = args[i + 1]; break;
                    case "--chunk": chunk = int.Parse(args[i + 1]); break;
                    case "--user":
                        string[] account = args[i + 1].Split(new[] { ':' }, 2);
                        accounts[account[0]] = account[1];
                        break;
                    case "--server":
                        string[] gameServer = args[i + 1].Split(new[] { '=' }, 2);
                        servers.Add(new KeyValuePair<string, string>(gameServer[0], gameServer[1]));
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 2;
                }
            }

            if (port <= 0 || builds == null)
            {
                Console.Error.WriteLine("usage: StandInServer.exe --port N --builds DIR --user NAME:PASSWORD [--launcher 187] [--chunk BYTES] [--server NAME=ADDRESS ...]");
                return 2;
            }

            using (Server server = new Server(port, builds, accounts, launcher, chunk, servers.Count > 0 ? servers : null))
            {
                Console.WriteLine("Login service: " + server.LoginAddress);
                Console.WriteLine("Builds:        " + server.BuildsAddress + " (latest " + server.Builds.Latest + ")");
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
