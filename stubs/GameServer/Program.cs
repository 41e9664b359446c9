// Stand-in for the game's server: runs it from the settings GAME_SERVER_PORT, GAME_SERVER_STORE and GAME_DATA_DIR until killed.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            string store = Environment.GetEnvironmentVariable("GAME_SERVER_STORE");
            string data = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
            data = string.IsNullOrEmpty(data) ? Server.FindDataDir() : data;
            if (data == null)
            {
                Console.Error.WriteLine("No data/ folder found: set GAME_DATA_DIR.");
                return 1;
            }
            using (Server server = Server.Start(string.IsNullOrEmpty(port) ? 8085 : int.Parse(port), string.IsNullOrEmpty(store) ? "server-store" : store, data))
            {
                Console.WriteLine("Game server stand-in at " + server.Url + ", data " + data);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
