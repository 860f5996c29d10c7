// Stand-in for Unity's Social API (Game Center / Google sign-in): a sign-in service, so the local user never signs in, has no
// friends and loads no scores. Written for this project, not Unity's code.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }
    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        IUserProfile[] friends { get; }
        void Authenticate(Action<bool> callback);
        void LoadFriends(Action<bool> callback);
    }
    public interface IScore
    {
        string userID { get; }
        long value { get; }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    // The namespace is imported by the game; nothing from it is used.
    internal static class NamespacePlaceholder { }
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : SocialPlatforms.ILocalUser
        {
            public bool authenticated { get { return false; } }
            public string userName { get { return ""; } }
            public string id { get { return ""; } }
            public SocialPlatforms.IUserProfile[] friends { get { return new SocialPlatforms.IUserProfile[0]; } }
            public void Authenticate(Action<bool> callback) { callback(false); }
            public void LoadFriends(Action<bool> callback) { callback(false); }
        }
        public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();
        public static void LoadScores(string leaderboardID, Action<SocialPlatforms.IScore[]> callback) { callback(new SocialPlatforms.IScore[0]); }
    }
}
