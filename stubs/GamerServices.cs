// Stand-in for Microsoft.Xna.Framework.GamerServices, the Xbox sign-in and marketplace service
// that MonoGame lacks. A plain stand-in: local profiles signed in by ShowSignIn, no Live service,
// no overlay, no profile pictures, no friends list, and a copy that stays unpaid (trial).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public enum GamerPresenceMode
    {
        None,
        AtMenu,
        TutorialMode,
        WatchingCredits,
        WaitingInLobby,
        DifficultyEasy,
        DifficultyMedium,
        DifficultyHard,
        GameOver,
        Multiplayer,
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public class GamerProfile
    {
        public Texture2D GamerPicture { get; internal set; }
    }

    public class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        protected internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; protected internal set; }

        public object Tag { get; set; }

        // There is no profile service behind the stand-in: callers fall back to their own picture.
        public GamerProfile GetProfile()
        {
            throw new InvalidOperationException("No profile service is available.");
        }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(PlayerIndex playerIndex)
            : base("Player" + ((int)playerIndex + 1))
        {
            PlayerIndex = playerIndex;
            Presence = new GamerPresence();
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsGuest
        {
            get { return false; }
        }

        public bool IsSignedInToLive
        {
            get { return true; }
        }

        public GamerPresence Presence { get; private set; }

        internal static void RaiseSignedIn(SignedInGamer gamer)
        {
            if (SignedIn != null)
            {
                SignedIn(null, new SignedInEventArgs(gamer));
            }
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        readonly List<SignedInGamer> gamers = new List<SignedInGamer>();

        public int Count
        {
            get { return gamers.Count; }
        }

        public SignedInGamer this[PlayerIndex playerIndex]
        {
            get { return gamers.Find(g => g.PlayerIndex == playerIndex); }
        }

        internal void Add(SignedInGamer gamer)
        {
            gamers.Add(gamer);
            gamers.Sort((a, b) => a.PlayerIndex.CompareTo(b.PlayerIndex));
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            return gamers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class Guide
    {
        // An unpaid copy: the marketplace never changes this; only a test's own call may.
        public static bool IsTrialMode { get; set; } = true;

        // There is no Guide overlay.
        public static bool IsVisible
        {
            get { return false; }
        }

        // No purchase can be made here: the copy stays in trial.
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        // Signs in one local profile at the lowest controller index that has none.
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (Gamer.SignedInGamers[index] == null)
                {
                    SignedInGamer gamer = new SignedInGamer(index);
                    Gamer.SignedInGamers.Add(gamer);
                    SignedInGamer.RaiseSignedIn(gamer);
                    return;
                }
            }
        }

        // There is no friends list to invite from.
        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }

        // The only device there is, picked at once.
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            TaskCompletionSource<StorageDevice> selection = new TaskCompletionSource<StorageDevice>(state);
            selection.SetResult(new StorageDevice());
            if (callback != null)
            {
                callback(selection.Task);
            }
            return selection.Task;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }
    }
}
