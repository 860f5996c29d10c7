// Stand-in for Unity's Social API (Game Center / Google sign-in): a sign-in service, so the local user never signs in.
// Written for this project, not Unity's code.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : SocialPlatforms.ILocalUser
        {
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { callback(false); }
        }
        public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();
    }
}
