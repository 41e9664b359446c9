// Stand-in for the game's server: HTTP on 127.0.0.1, accounts, saves, crystals and inboxes kept as JSON files, definitions served from data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// Every answer is a JSON object with a numeric "status" (1 ok, 0 refused) and the server's clock
    /// "time" (Unix seconds). Accounts live in STORE/accounts/UID.json (fbid, gpgid, crystals,
    /// lastSaveTime, inbox), saved games in STORE/saves/UID.json. Requests (POST bodies are JSON):
    ///   GET /ping, GET /definitions (data/definitions/*.json), GET /products (data/products.json)
    ///   POST /login {uid, fbid, gpgid}: creates the account if new (crystals from data/newaccount.json);
    ///        answers data/settings.json plus lastSaveTime in "settings"
    ///   POST /accounts/find {fbid, gpgid} -> accounts [{id}];  GET /visit?fbid=|gpgid= -> a friend's save
    ///   GET /save?uid= -> save;  POST /save?uid= (body: the save, keeps its save_timestamp as lastSaveTime)
    ///   GET /crystals?uid= -> balance;  POST /crystals/spend {uid, amount}: refused (409) above the balance
    ///   GET /inbox?uid= -> inbox [{id, fr, giftid:[n]}];  POST /inbox/accept {uid, ids}
    ///   POST /inbox/send {uid | fbid | gpgid, fr, giftid}: a friend's gift, e.g.
    ///        curl -d '{"uid":"UID","fr":"0","giftid":27}' http://127.0.0.1:8085/inbox/send
    /// </summary>
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string store, data;
        readonly object gate = new object();

        public string Url { get; }

        Server(int port, string storeDir, string dataDir)
        {
            store = storeDir;
            data = dataDir;
            Directory.CreateDirectory(Path.Combine(store, "accounts"));
            Directory.CreateDirectory(Path.Combine(store, "saves"));
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>Starts serving on 127.0.0.1:port (0 picks a free port; see Url).</summary>
        public static Server Start(int port, string storeDir, string dataDir)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new Server(port, storeDir, dataDir);
        }

        /// <summary>The data/ folder found walking up from the current directory, or null.</summary>
        public static string FindDataDir()
        {
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "data", "definitions")))
                    return Path.Combine(dir.FullName, "data");
            return null;
        }

        public void Stop() { if (listener.IsListening) listener.Stop(); }
        public void Dispose() { Stop(); listener.Close(); }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                int code = 200;
                JsonObject reply;
                try
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (gate) reply = Handle(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, ctx.Request.QueryString, body, ref code);
                }
                catch (Exception e)
                {
                    code = 400;
                    reply = Refuse(e.Message);
                }
                reply["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
                // A reply after Dispose (a test ended with a request in flight) has no listener left to go to.
                try { ctx.Response.StatusCode = code; ctx.Response.ContentType = "application/json"; ctx.Response.OutputStream.Write(bytes, 0, bytes.Length); ctx.Response.Close(); } catch { }
            }
        }

        static JsonObject Ok() { return new JsonObject { ["status"] = 1 }; }
        static JsonObject Refuse(string why) { return new JsonObject { ["status"] = 0, ["error"] = why }; }

        JsonObject Handle(string method, string path, System.Collections.Specialized.NameValueCollection query, string body, ref int code)
        {
            JsonObject req = method == "POST" && path != "/save" ? (JsonObject)JsonNode.Parse(body) : null;
            string uid = query["uid"] ?? (string)req?["uid"];
            JsonObject reply = Ok();
            switch (method + " " + path)
            {
                case "GET /ping":
                    return reply;
                case "GET /definitions":
                    foreach (string file in Directory.GetFiles(Path.Combine(data, "definitions"), "*.json"))
                        reply[Path.GetFileNameWithoutExtension(file)] = ReadJson(file);
                    return reply;
                case "GET /products":
                    foreach (var kv in ReadJson(Path.Combine(data, "products.json")).AsObject().ToList())
                        reply[kv.Key] = kv.Value.DeepClone();
                    return reply;
                case "POST /login":
                    {
                        if (string.IsNullOrEmpty(uid)) { code = 400; return Refuse("no uid"); }
                        JsonObject account = Account(uid) ?? new JsonObject {
                            ["uid"] = uid, ["crystals"] = ReadJson(Path.Combine(data, "newaccount.json"))["crystals"].GetValue<int>(),
                            ["lastSaveTime"] = 0UL, ["nextInboxId"] = 1, ["inbox"] = new JsonArray() };
                        foreach (string key in new[] { "fbid", "gpgid" })
                            if (!string.IsNullOrEmpty((string)req[key])) account[key] = (string)req[key];
                        SaveAccount(account);
                        var settings = ReadJson(Path.Combine(data, "settings.json")).AsObject();
                        settings["lastSaveTime"] = account["lastSaveTime"].GetValue<ulong>();
                        reply["uid"] = uid;
                        reply["settings"] = settings;
                        return reply;
                    }
                case "POST /accounts/find":
                    reply["accounts"] = new JsonArray(Accounts().Where(a => Links(a, (string)req["fbid"], (string)req["gpgid"]))
                        .Select(a => (JsonNode)new JsonObject { ["id"] = (string)a["uid"] }).ToArray());
                    return reply;
                case "GET /visit":
                    {
                        JsonObject friend = Accounts().FirstOrDefault(a => Links(a, query["fbid"], query["gpgid"]));
                        if (friend == null || !File.Exists(SavePath((string)friend["uid"]))) { code = 404; return Refuse("no such farm"); }
                        reply["uid"] = (string)friend["uid"];
                        reply["save"] = ReadJson(SavePath((string)friend["uid"]));
                        return reply;
                    }
            }
            // The account by uid, or (for a friend's gift) by its Facebook or Google Play id.
            JsonObject acct = uid != null ? Account(uid) : Accounts().FirstOrDefault(a => Links(a, (string)req?["fbid"], (string)req?["gpgid"]));
            if (acct == null) { code = 404; return Refuse("no such account"); }
            switch (method + " " + path)
            {
                case "GET /save":
                    if (!File.Exists(SavePath(uid))) { code = 404; return Refuse("no saved game"); }
                    reply["save"] = ReadJson(SavePath(uid));
                    return reply;
                case "POST /save":
                    {
                        JsonObject save = (JsonObject)JsonNode.Parse(body);
                        File.WriteAllText(SavePath(uid), body);
                        acct["lastSaveTime"] = save["save_timestamp"].GetValue<ulong>();
                        SaveAccount(acct);
                        return reply;
                    }
                case "GET /crystals":
                    reply["balance"] = acct["crystals"].GetValue<int>();
                    return reply;
                case "POST /crystals/spend":
                    {
                        int amount = req["amount"].GetValue<int>(), balance = acct["crystals"].GetValue<int>();
                        if (amount < 0) { code = 400; return Refuse("negative amount"); }
                        if (amount > balance) { code = 409; reply = Refuse("not enough crystals"); }
                        else { acct["crystals"] = balance -= amount; SaveAccount(acct); }
                        reply["balance"] = balance;
                        return reply;
                    }
                case "GET /inbox":
                    reply["inbox"] = acct["inbox"].DeepClone();
                    return reply;
                case "POST /inbox/accept":
                    {
                        var ids = req["ids"].AsArray().Select(i => (string)i).ToList();
                        var inbox = acct["inbox"].AsArray();
                        foreach (var gift in inbox.Where(g => ids.Contains((string)g["id"])).ToList())
                            inbox.Remove(gift);
                        SaveAccount(acct);
                        return reply;
                    }
                case "POST /inbox/send":
                    {
                        int giftId = req["giftid"].GetValue<int>();
                        bool known = ReadJson(Path.Combine(data, "definitions", "giftTypes.json")).AsArray().Any(g => g["uid"].GetValue<int>() == giftId);
                        if (!known) { code = 400; return Refuse("no such gift"); }
                        int id = acct["nextInboxId"].GetValue<int>();
                        acct["nextInboxId"] = id + 1;
                        acct["inbox"].AsArray().Add(new JsonObject {
                            ["id"] = id.ToString(), ["fr"] = (string)req["fr"] ?? "0", ["giftid"] = new JsonArray(giftId) });
                        SaveAccount(acct);
                        reply["id"] = id.ToString();
                        return reply;
                    }
            }
            code = 404;
            return Refuse("unknown request " + method + " " + path);
        }

        static bool Links(JsonObject account, string fbid, string gpgid)
        {
            return (!string.IsNullOrEmpty(fbid) && (string)account["fbid"] == fbid) || (!string.IsNullOrEmpty(gpgid) && (string)account["gpgid"] == gpgid);
        }

        static JsonNode ReadJson(string file) { return JsonNode.Parse(File.ReadAllText(file)); }

        string SavePath(string uid) { return Path.Combine(store, "saves", Safe(uid) + ".json"); }
        string AccountPath(string uid) { return Path.Combine(store, "accounts", Safe(uid) + ".json"); }

        // A uid becomes a file name, so it may hold no path characters.
        static string Safe(string uid)
        {
            if (uid.Length == 0 || uid.Any(c => !char.IsLetterOrDigit(c) && c != '-' && c != '_')) throw new ArgumentException("bad uid");
            return uid;
        }

        JsonObject Account(string uid) { return File.Exists(AccountPath(uid)) ? (JsonObject)ReadJson(AccountPath(uid)) : null; }
        void SaveAccount(JsonObject account) { File.WriteAllText(AccountPath((string)account["uid"]), account.ToJsonString()); }
        IEnumerable<JsonObject> Accounts()
        {
            return Directory.GetFiles(Path.Combine(store, "accounts"), "*.json").Select(f => (JsonObject)ReadJson(f));
        }
    }
}
