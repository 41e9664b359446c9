// Part of the stand-in for the Unity engine: UnityEngine.Social and UnityEngine.SocialPlatforms. A platform
// (the Google Play Games stand-in) plugs in through Social.Active; with none, nobody is signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        IUserProfile[] friends { get; }
        void Authenticate(Action<bool> callback);
        void LoadFriends(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>No platform: sign-in fails, nothing is reported.</summary>
        class NoPlatform : ISocialPlatform, ILocalUser
        {
            public string id => "0";
            public string userName => "";
            public Texture2D image => null;
            public bool authenticated => false;
            public IUserProfile[] friends => new IUserProfile[0];
            public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
            public void LoadFriends(Action<bool> callback) => callback?.Invoke(false);
            public ILocalUser localUser => this;
            public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
            public void ShowAchievementsUI() => Console.WriteLine("Social.ShowAchievementsUI: no platform");
            public void ShowLeaderboardUI() => Console.WriteLine("Social.ShowLeaderboardUI: no platform");
        }

        static ISocialPlatform active;
        /// <summary>The platform in use; the Google Play Games stand-in sets it in Activate().</summary>
        public static ISocialPlatform Active { get => active ??= new NoPlatform(); set => active = value; }
        public static ILocalUser localUser => Active.localUser;
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}
