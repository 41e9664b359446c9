using System;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Runtime.CompilerServices;

/// <summary>
/// Starts the game-server stand-in in-process on a free loopback port with an empty store, and
/// points the game at it (GAME_SERVER_URL) and at a fresh device folder (UNITY_PERSISTENT_DATA_PATH).
/// </summary>
public sealed class ServerFixture : IDisposable
{
    public readonly GameServer.Server Server;
    public readonly string Store = Temp("store"), Device = Temp("device");

    public ServerFixture([CallerFilePath] string here = "")
    {
        Server = GameServer.Server.Start(0, Store, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "../../data")));
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.Url);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Device);
    }

    /// <summary>A request of a test's own to the server: GET without a body, else POST.</summary>
    public JsonObject Call(string path, string body = null)
    {
        using (var http = new HttpClient())
        {
            var answer = body == null ? http.GetAsync(Server.Url + path).Result : http.PostAsync(Server.Url + path, new StringContent(body)).Result;
            return (JsonObject)JsonNode.Parse(answer.Content.ReadAsStringAsync().Result);
        }
    }

    static string Temp(string what)
    {
        string dir = Path.Combine(Path.GetTempPath(), "farm-" + what + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public void Dispose()
    {
        Server.Dispose();
        foreach (string dir in new[] { Store, Device })
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }
}
