// Stand-in for the Xbox Live network session service (Microsoft.Xna.Framework.Net), which
// MonoGame lacks; it works in-process. Each NetworkSession object is one machine's view of a
// shared session: its own gamers are local, the others remote. Several views can live in one
// process, so a test can play the other machine.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    // What the service keeps for one session, shared by all its views.
    internal class SharedSession
    {
        public NetworkSessionType Type;
        public int MaxGamers;
        public NetworkSessionProperties Properties = new NetworkSessionProperties();
        public NetworkSessionState State = NetworkSessionState.Lobby;
        public bool Ended;
        public NetworkSession HostView;
        public LocalNetworkGamer HostGamer;
        public readonly List<NetworkSession> Views = new List<NetworkSession>();
        public readonly List<LocalNetworkGamer> Gamers = new List<LocalNetworkGamer>();
    }

    public sealed class NetworkSession : IDisposable
    {
        static readonly List<SharedSession> openSessions = new List<SharedSession>();
        static readonly Dictionary<SignedInGamer, SharedSession> invites = new Dictionary<SignedInGamer, SharedSession>();

        internal readonly SharedSession Shared;
        readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        readonly GamerCollection<NetworkGamer> allCollection;
        readonly GamerCollection<NetworkGamer> remoteCollection;
        readonly GamerCollection<LocalNetworkGamer> localCollection;
        readonly Queue<Action> pendingEvents = new Queue<Action>();
        bool disposed;

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        NetworkSession(SharedSession shared, List<SignedInGamer> gamers)
        {
            Shared = shared;
            allCollection = new GamerCollection<NetworkGamer>(allGamers);
            remoteCollection = new GamerCollection<NetworkGamer>(remoteGamers);
            localCollection = new GamerCollection<LocalNetworkGamer>(localGamers);
            shared.Views.Add(this);
            foreach (LocalNetworkGamer gamer in shared.Gamers)
            {
                AddView(gamer);
            }
            foreach (SignedInGamer gamer in gamers)
            {
                AddLocalGamer(gamer);
            }
        }

        public GamerCollection<NetworkGamer> AllGamers
        {
            get { return allCollection; }
        }

        public GamerCollection<NetworkGamer> RemoteGamers
        {
            get { return remoteCollection; }
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get { return localCollection; }
        }

        public NetworkGamer Host
        {
            get { return ViewOf(Shared.HostGamer); }
        }

        public bool IsHost
        {
            get { return Shared.HostView == this; }
        }

        public bool IsEveryoneReady
        {
            get { return Shared.Gamers.TrueForAll(g => g.IsReady); }
        }

        public NetworkSessionProperties SessionProperties
        {
            get { return Shared.Properties; }
        }

        public NetworkSessionState SessionState
        {
            get { return Shared.State; }
        }

        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            SharedSession shared = new SharedSession();
            shared.Type = sessionType;
            shared.MaxGamers = maxGamers;
            shared.Properties.CopyFrom(sessionProperties);
            NetworkSession view = Attach(shared, localGamers);
            shared.HostView = view;
            shared.HostGamer = view.localGamers[0];
            openSessions.Add(shared);
            return view;
        }

        // Finds the sessions in their lobby with room for these gamers. The search is done at
        // once: the callback runs before BeginFind returns.
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (SharedSession shared in openSessions)
            {
                // Only sessions created in this process are found here, whereas XNA finds sessions
                // over System Link or Xbox Live.
                if (shared.Type == sessionType && shared.State == NetworkSessionState.Lobby
                    && shared.Gamers.Count + gamers.Count <= shared.MaxGamers
                    && shared.Properties.Matches(searchProperties))
                {
                    found.Add(new AvailableNetworkSession(shared, gamers));
                }
            }
            TaskCompletionSource<AvailableNetworkSessionCollection> search =
                new TaskCompletionSource<AvailableNetworkSessionCollection>(asyncState);
            search.SetResult(new AvailableNetworkSessionCollection(found));
            if (callback != null)
            {
                callback(search.Task);
            }
            return search.Task;
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return ((Task<AvailableNetworkSessionCollection>)result).Result;
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            return Attach(availableSession.Shared, availableSession.Gamers);
        }

        // Joins the session of the last invite accepted by one of these gamers.
        public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
        {
            foreach (SignedInGamer gamer in localGamers)
            {
                SharedSession shared;
                if (invites.TryGetValue(gamer, out shared))
                {
                    invites.Remove(gamer);
                    return Attach(shared, localGamers);
                }
            }
            throw new InvalidOperationException("None of these gamers has accepted an invite.");
        }

        // Test hook, in place of the Guide's invite: the gamer accepts an invite to the session
        // seen by invitingView; InviteAccepted is raised and JoinInvited will join that session.
        public static void AcceptInvite(SignedInGamer gamer, NetworkSession invitingView)
        {
            invites[gamer] = invitingView.Shared;
            bool isCurrentSession = invitingView.Shared.Gamers.Exists(g => g.SignedInGamer == gamer);
            if (InviteAccepted != null)
            {
                InviteAccepted(null, new InviteAcceptedEventArgs(gamer, isCurrentSession));
            }
        }

        static NetworkSession Attach(SharedSession shared, IEnumerable<SignedInGamer> localGamers)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            if (gamers.Count == 0)
            {
                throw new ArgumentException("At least one local gamer is needed.");
            }
            if (shared.Ended)
            {
                throw new NetworkSessionJoinException("The session has ended.", NetworkSessionJoinError.SessionNotFound);
            }
            if (shared.Gamers.Count + gamers.Count > shared.MaxGamers)
            {
                throw new NetworkSessionJoinException("The session is full.", NetworkSessionJoinError.SessionFull);
            }
            return new NetworkSession(shared, gamers);
        }

        public void AddLocalGamer(SignedInGamer gamer)
        {
            if (Shared.Gamers.Count >= Shared.MaxGamers)
            {
                throw new InvalidOperationException("The session is full.");
            }
            byte id = 0;
            while (Shared.Gamers.Exists(g => g.Id == id))
            {
                id++;
            }
            LocalNetworkGamer localGamer = new LocalNetworkGamer(this, gamer, id);
            Shared.Gamers.Add(localGamer);
            foreach (NetworkSession view in Shared.Views)
            {
                view.AddView(localGamer);
            }
        }

        // Shows a gamer in this view: as itself on its own machine, as a remote gamer elsewhere.
        void AddView(LocalNetworkGamer origin)
        {
            NetworkGamer gamer = origin;
            if (origin.Session == this)
            {
                localGamers.Add(origin);
            }
            else
            {
                gamer = new NetworkGamer(this, origin, origin.Gamertag, origin.Id);
                remoteGamers.Add(gamer);
            }
            allGamers.Add(gamer);
            pendingEvents.Enqueue(() => Raise(GamerJoined, new GamerJoinedEventArgs(gamer)));
        }

        void RemoveView(LocalNetworkGamer origin)
        {
            NetworkGamer gamer = ViewOf(origin);
            allGamers.Remove(gamer);
            remoteGamers.Remove(gamer);
            pendingEvents.Enqueue(() => Raise(GamerLeft, new GamerLeftEventArgs(gamer)));
        }

        // How this view shows the gamer whose own object is origin (null once it has left).
        internal NetworkGamer ViewOf(LocalNetworkGamer origin)
        {
            return allGamers.Find(g => g.Origin == origin);
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            return allGamers.Find(g => g.Id == gamerId);
        }

        public void StartGame()
        {
            ChangeState(NetworkSessionState.Lobby, NetworkSessionState.Playing);
            foreach (NetworkSession view in Shared.Views)
            {
                view.pendingEvents.Enqueue(() => view.Raise(view.GameStarted, new GameStartedEventArgs()));
            }
        }

        public void EndGame()
        {
            ChangeState(NetworkSessionState.Playing, NetworkSessionState.Lobby);
            foreach (NetworkSession view in Shared.Views)
            {
                view.pendingEvents.Enqueue(() => view.Raise(view.GameEnded, new GameEndedEventArgs()));
            }
        }

        void ChangeState(NetworkSessionState from, NetworkSessionState to)
        {
            if (!IsHost || Shared.State != from || Shared.Ended)
            {
                throw new InvalidOperationException("Only the host can move the session from " + from + " to " + to + ".");
            }
            Shared.State = to;
        }

        // Raises this view's pending events, in order; a handler may dispose the view.
        public void Update()
        {
            // In XNA, Update also sends and receives the session's network data. In this stub it
            // only runs the queued events.
            while (!disposed && pendingEvents.Count > 0)
            {
                pendingEvents.Dequeue()();
            }
        }

        void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        // The host leaving ends the session for everyone; anyone else takes their gamers away.
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            Shared.Views.Remove(this);
            if (IsHost)
            {
                // This stub has no host migration, so a departing host always ends the session. In
                // XNA, setting AllowHostMigration lets another machine become host instead.
                Shared.Ended = true;
                openSessions.Remove(Shared);
                foreach (NetworkSession view in Shared.Views)
                {
                    view.pendingEvents.Enqueue(() => view.Raise(view.SessionEnded,
                        new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession)));
                }
                return;
            }
            foreach (LocalNetworkGamer gamer in localGamers)
            {
                Shared.Gamers.Remove(gamer);
                foreach (NetworkSession view in Shared.Views)
                {
                    view.RemoveView(gamer);
                }
            }
        }
    }

    public class AvailableNetworkSession
    {
        internal readonly SharedSession Shared;
        internal readonly List<SignedInGamer> Gamers;

        internal AvailableNetworkSession(SharedSession shared, List<SignedInGamer> gamers)
        {
            Shared = shared;
            Gamers = gamers;
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        public void Dispose()
        {
        }
    }
}
