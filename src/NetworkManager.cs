using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using Facebook.MiniJSON;

/// <summary>
/// The game's client of its server, found at the address of the setting GAME_SERVER_URL. Every
/// answer is handed to the code that reads it; replies are JSON objects with a numeric "status"
/// (non-zero = ok) and the server's clock in "time" (seconds).
/// </summary>
public class NetworkManager : MonoBehaviour
{
    private static NetworkManager instance;
    public static NetworkManager Instance { get { return instance; } }

    public delegate void LoginDelegate();
    public static event LoginDelegate OnDidLogin;
    public static event LoginDelegate OnLoginFailed;

    public delegate void LoadGameFailedDelegate();
    public static event LoadGameFailedDelegate OnLoadGameFailed;

    public static bool SF_DEBUG_UNLIMITED_CRYSTALS = false;

    private void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Sends a GET (no body) or a POST (a string as is, anything else as JSON); done gets null on a
    // transport failure.
    void Call(string path, object body, Action<HTTPResponse> done)
    {
        Uri uri;
        if (!Uri.TryCreate((Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "").TrimEnd('/') + path, UriKind.Absolute, out uri))
        {
            done(null);
            return;
        }
        HTTPRequest request = new HTTPRequest(uri, body == null ? HTTPMethods.Get : HTTPMethods.Post, (req, resp) => done(resp));
        if (body != null)
        {
            request.RawData = Encoding.UTF8.GetBytes(body as string ?? Json.Serialize(body));
        }
        request.Send();
    }

    // The reply when the server answered with a non-zero status, else null. The game clock is
    // taken from the first reply that carries the server's time.
    Dictionary<string, object> Reply(HTTPResponse resp)
    {
        Dictionary<string, object> dict = resp == null ? null : Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
        if (dict != null && dict.ContainsKey("time") && Game.Instance != null && Game.Instance.serverTimestampUpdateTime == 0)
        {
            SetServerTime(dict);
        }
        if (dict == null || !resp.IsSuccess || !dict.ContainsKey("status") || syUtils.GetAsInt(dict["status"]) == 0)
        {
            return null;
        }
        return dict;
    }

    static void SetServerTime(Dictionary<string, object> dict)
    {
        Game.Instance.serverTimeStamp = syUtils.GetAsLong(dict["time"]);
        Game.Instance.serverTimestampUpdateTime = (ulong)(DateTime.Now.Ticks / TimeSpan.TicksPerSecond);
    }

    static string Uid()
    {
        return Uri.EscapeDataString(PlayerInfo.Instance.uid ?? string.Empty);
    }

    public void GetGameDefinitions()
    {
        Call("/definitions", null, resp => {
            Reply(resp);    // takes the server's clock
            if (resp == null)
                GameManager.Instance.GotGameDefsFailed();
            else
                GameManager.Instance.InitGameDefinitions(resp.DataAsText);
        });
    }

    public void GetProductDefinitions()
    {
        Call("/products", null, resp => {
            if (resp != null)
                GameManager.Instance.InitProductDefinitions(resp.DataAsText);
        });
    }

    public void CheckForInternetConnection()
    {
        Call("/ping", null, resp => {
            if (Reply(resp) == null)
                GameManager.ShowCustomMessage("Unable to reach the server, please check your internet connection.", null, null);
        });
    }

    // Logs in as PlayerInfo's uid; the server creates the account when it has none yet (a new
    // game) and links the Facebook and Google Play ids. The reply carries the game settings and the server's clock.
    public void RequestLogin(bool isNewGame)
    {
        PlayerInfo player = PlayerInfo.Instance;
        Dictionary<string, object> body = new Dictionary<string, object> {
            { "uid", player.uid }, { "fbid", player.fbID }, { "gpgid", player.googlePlayID } };
        Call("/login", body, resp => {
            Dictionary<string, object> dict = Reply(resp);
            if (dict == null)
            {
                if (OnLoginFailed != null) OnLoginFailed();
                return;
            }
            if (Game.Instance != null) SetServerTime(dict);
            GameManager.Instance.InitGameSettings((Dictionary<string, object>)dict["settings"]);
            if (OnDidLogin != null) OnDidLogin();
        });
    }

    public void RequestCheckForExistingAccount(string email, string fbID, string gameCenterID, string googlePlayID, Action<List<object>> callback)
    {
        Dictionary<string, object> body = new Dictionary<string, object> { { "fbid", fbID }, { "gpgid", googlePlayID } };
        Call("/accounts/find", body, resp => {
            Dictionary<string, object> dict = Reply(resp);
            callback(dict == null ? null : (List<object>)dict["accounts"]);
        });
    }

    public void RequestFetchSaveGame(string uid)
    {
        Call("/save?uid=" + Uri.EscapeDataString(uid), null, resp => {
            Dictionary<string, object> dict = Reply(resp);
            if (dict != null && GameManager.Instance.LoadFarmData((Dictionary<string, object>)dict["save"]))
                GameManager.Instance.GameLoaded(false);
            else if (OnLoadGameFailed != null)
                OnLoadGameFailed();
        });
    }

    public void UpdateData(string saveData, Action<bool> callback)
    {
        Call("/save?uid=" + Uid(), saveData, resp => callback(Reply(resp) != null));
    }

    public void RequestGetInbox()
    {
        if (string.IsNullOrEmpty(PlayerInfo.Instance.uid))
            return;
        Call("/inbox?uid=" + Uid(), null, resp => {
            Dictionary<string, object> dict = Reply(resp);
            if (dict == null)
                return;
            GameManager.Instance.inboxItems = (List<object>)dict["inbox"];
            if (GameManager.Instance.inboxItems.Count > 0 && HUD.Instance != null)
                HUD.Instance.ShowInboxAlert();
        });
    }

    // Accepted requests leave the local inbox at once and the server's with this request.
    public void RequestUserAcceptRequest(List<string> ids)
    {
        if (GameManager.Instance.inboxItems != null)
            GameManager.Instance.inboxItems.RemoveAll(o => ids.Contains(((Dictionary<string, object>)o)["id"].ToString()));
        Dictionary<string, object> body = new Dictionary<string, object> { { "uid", PlayerInfo.Instance.uid }, { "ids", ids } };
        Call("/inbox/accept", body, resp => Reply(resp));
    }

    // A gift from the player to a friend found by Facebook id; the friend's inbox shows it as from
    // the player's own Facebook id.
    public void SendGift(string friendFbId, int giftId)
    {
        Dictionary<string, object> body = new Dictionary<string, object> { { "fbid", friendFbId }, { "fr", FacebookHelper.fbID }, { "giftid", giftId } };
        Call("/inbox/send", body, resp => Reply(resp));
    }

    static int s_spends;   // spends answered so far: a balance asked before one of them is out of date

    public static void UpdateCrystalBalance(Action<int> balanceCallback)
    {
        int spends = s_spends;
        Instance.Call("/crystals?uid=" + Uid(), null, resp => {
            Dictionary<string, object> dict = Instance.Reply(resp);
            if (dict != null)
                balanceCallback(spends == s_spends ? syUtils.GetAsInt(dict["balance"]) : PlayerInfo.GetCrystalCount());
        });
    }

    static int s_spendsInFlight;

    // The server refuses to spend more than the balance; onFailure may be null. Replies to spends
    // in flight together may come back in any order, so once the last one is answered the cached
    // balance is asked again.
    public void SpendCrystals(int amount, Action onSuccess, Action onFailure)
    {
        Dictionary<string, object> body = new Dictionary<string, object> { { "uid", PlayerInfo.Instance.uid }, { "amount", amount } };
        s_spendsInFlight++;
        Call("/crystals/spend", body, resp => {
            Dictionary<string, object> dict = Reply(resp);
            if (dict != null)
            {
                s_spends++;
                PlayerInfo.UpdateCachedCrystalBalance(syUtils.GetAsInt(dict["balance"]));
            }
            if (--s_spendsInFlight == 0)
                PlayerInfo.UpdateCrystalBalance(null);
            if (dict != null)
                onSuccess();
            else if (onFailure != null)
                onFailure();
        });
    }

    public void VisitFacebookUser(string fbId)
    {
        Visit("fbid=" + Uri.EscapeDataString(fbId));
    }

    public void VisitGooglePlayUser(string gpgId)
    {
        Visit("gpgid=" + Uri.EscapeDataString(gpgId));
    }

    // The friend's saved game goes to LoadFriendFarm; without one, its error path returns home.
    void Visit(string query)
    {
        if (HUD.Instance != null)
            HUD.Instance.loadingPanel.SetActive(true);
        Call("/visit?" + query, null, resp => {
            Dictionary<string, object> dict = Reply(resp);
            GameManager.Instance.LoadFriendFarm(dict == null ? new Dictionary<string, object>() : (Dictionary<string, object>)dict["save"]);
        });
    }
}
