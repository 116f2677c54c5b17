/*
 * Keeps one shared XNA network session for co-op Minesweeper and exposes it through a singleton:
 * hosting, matchmaking, invite joins and a per-frame message exchange. A client sends its local
 * players' cursor and button input to the host as ClientUpdate packets. The host settles each
 * tile's state and broadcasts ServerUpdate packets that every client applies to its own GameBoard.
 * Clients get the board seed through a SeedRequest/SeedResponse pair. Session events reach
 * subscribers through this class's own events, which HookSessionEvents wires up after each create
 * or join. Update must be pumped every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using XNA_Minesweeper.Menus;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using System.Diagnostics;
using System.Timers;
namespace XNA_Minesweeper
{
    public class Networking
    {
        /// <summary>
        /// Reported by InGame: NotConnected when there is no session, otherwise Private or Public
        /// from the session's PublicStatus property.
        /// </summary>
        public enum GameStatus
        {
            NotConnected,
            Private,
            Public,
        }

        /// <summary>
        /// Stored as an int in the session property slot PublicStatus. FindGame also uses Public as
        /// a search criterion, so only sessions holding that value are found.
        /// </summary>
        public enum PublicStatus
        {
            Private,
            Public,
        }

        public enum JoinResult
        {
            Succeeded,
            NoGames,
        }

        /// <summary>
        /// Every packet begins with one of these as an Int32, and the receiver branches on it; the
        /// trailing comments name the sending side.
        /// </summary>
        public enum NetworkMessage
        {
            SeedRequest, //Client
            SeedResponse, //Host
            ClientUpdate, //Client
            ServerUpdate, //Host
        }

        /// <summary>
        /// Used as indexes into NetworkSessionProperties; GameMode holds a GameState cast to int.
        /// </summary>
        public enum SessionProperty
        {
            GameMode,
            PublicStatus,
        }

        /// <summary>
        /// Passed to NetworkSession.Create as the session's total gamer limit.
        /// </summary>
        const int maxGamers = 4;
        const int maxLocalGamers = 4;

        /// <summary>
        /// Null means not connected. AllGamers, RemoteGamers, LocalGamers, IsEveryoneReady,
        /// StartGame, EndGame, RequestSeed and AddLocalGamer dereference it without a check, so
        /// they need a live session.
        /// </summary>
        static NetworkSession networkSession = null;
        /// <summary>
        /// One writer and one reader are shared by every message, so each message is written and
        /// sent in full before the next one is started.
        /// </summary>
        static PacketWriter packetWriter = new PacketWriter();
        static PacketReader packetReader = new PacketReader();

        #region Events
        /// <summary>
        /// Each event starts with an empty delegate, so raising it works with no subscribers.
        /// </summary>
        public event EventHandler GameFound = delegate { };
        public event EventHandler<GamerJoinedEventArgs> PlayerJoined = delegate { };
        public event EventHandler<GamerLeftEventArgs> PlayerLeft = delegate { };
        public event EventHandler<GameStartedEventArgs> GameStarted = delegate { };
        public event EventHandler<GameEndedEventArgs> GameEnded = delegate { };
        public event EventHandler<NetworkSessionEndedEventArgs> NetworkSessionEnded = delegate { };
        public event EventHandler<InviteAcceptedEventArgs> InvitedGameFull = delegate { };
        public event EventHandler SeedReceived = delegate { };

        public delegate void PlayerActionHandler(PlayerInfo playerInfo);
        /// <summary>
        /// Raised on the host when a remote client's ClientUpdate reports A or X pressed, before
        /// the resulting tile state is broadcast.
        /// </summary>
        public event PlayerActionHandler PlayerAction = delegate { };

        #endregion

        public bool FindingGame { get; private set; }

        public string CurrentMessage { get; private set; }

        public int Seed { get; set; }

        /// <summary>
        /// Counts local and remote gamers together, or returns 0 when there is no session.
        /// </summary>
        public int NumPlayers
        {
            get
            {
                if (networkSession == null)
                {
                    return 0;
                }
                return networkSession.AllGamers.Count;
            }
        }

        public GamerCollection<NetworkGamer> AllGamers
        {
            get
            {
                return networkSession.AllGamers;
            }
        }

        public GamerCollection<NetworkGamer> RemoteGamers
        {
            get
            {
                return networkSession.RemoteGamers;
            }
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get
            {
                return networkSession.LocalGamers;
            }
        }

        #region Events
        /// <summary>
        /// Source of Seed, drawn again in StartServer and in EndGame.
        /// </summary>
        private Random rand = new Random();

        /// <summary>
        /// Private so the static instance is the only one, which means the static InviteAccepted
        /// handler is attached just once.
        /// </summary>
        private Networking()
        {
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);
        }

        /// <summary>
        /// Drops any current session, moves the UI to the co-op lobby, joins the invited session
        /// and sets up the lobby for the invited gamer's controller, using the game mode the host
        /// stored. A SessionFull join error is forwarded as InvitedGameFull. Other failures are
        /// only traced, which can leave networkSession null while the lobby is already showing.
        /// </summary>
        void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            Reset();
            try
            {
                Game1 game = Game1.Instance;
                game.GameManager.GoToLobby(GameState.CoOpMenu);

                List<SignedInGamer> gamers = new List<SignedInGamer>();
                gamers.Add(e.Gamer);
                networkSession = NetworkSession.JoinInvited(gamers);
                GameState gameState;
                // Read after the join because the mode lives in the host's session properties.
                gameState = (GameState)networkSession.SessionProperties[(int)SessionProperty.GameMode];
                HookSessionEvents();
                game.GameManager.InitializeLobby(gameState, e.Gamer.PlayerIndex);
            }
            catch (NetworkSessionJoinException ex)
            {
                if (ex.JoinError == NetworkSessionJoinError.SessionFull)
                {
                    if (InvitedGameFull != null)
                    {
                        InvitedGameFull(sender, e);
                    }
                }
            }
            catch (Exception f)
            {
                Trace.WriteLine(f);
            }
        }
        #endregion

        static readonly Networking instance = new Networking();
        public static Networking Instance
        {
            get
            {
                return instance;
            }
        }

        public GameStatus InGame
        {
            get
            {
                if (networkSession == null)
                {
                    return GameStatus.NotConnected;
                }
                // The indexer yields a nullable int. A stored 0 (Private) gives Private; any other
                // value, including an unset null, gives Public.
                if (networkSession.SessionProperties[(int)SessionProperty.PublicStatus] == (int)PublicStatus.Private)
                {
                    return GameStatus.Private;
                }
                return GameStatus.Public;
            }
        }

        public bool IsHost
        {
            get
            {
                if (networkSession == null)
                {
                    return false;
                }
                return networkSession.IsHost;
            }
        }

        /// <summary>
        /// With no session, starts an asynchronous find and returns false; JoinGameEvent later
        /// clears FindingGame. With a private session, switches it to public so others can find it
        /// and returns true. When a session already exists and is public, nothing else happens and
        /// false is returned.
        /// </summary>
        public bool StartMatchmaking(GameState gameState, List<SignedInGamer> gamersPlaying)
        {
            FindingGame = true;
            if (networkSession != null)
            {
                if (networkSession.SessionProperties[(int)SessionProperty.PublicStatus] == (int)PublicStatus.Private)
                {
                    SetServerStatus(PublicStatus.Public);
                    return true;
                }
            }
            else
            {
                FindGame(gameState, gamersPlaying);
            }
            return false;
        }

        /// <summary>
        /// Does nothing if a session exists. The seed is drawn before creating, so it is the value
        /// clients later get through SeedRequest. The session is a PlayerMatch with zero private
        /// slots. A NetworkException is reported as NetworkSessionEnded with Disconnected, so
        /// callers handle a failed create like a dropped session.
        /// </summary>
        public void StartServer(GameState gameState, PublicStatus publicStatus, List<SignedInGamer> gamersPlaying)
        {
            if (networkSession != null)
            {
                return;
            }

            Seed = rand.Next();
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[(int)SessionProperty.GameMode] = (int)gameState;
            properties[(int)SessionProperty.PublicStatus] = (int)publicStatus;
            try
            {
                networkSession = NetworkSession.Create(
                    NetworkSessionType.PlayerMatch,
                    gamersPlaying,
                    maxGamers,
                    0,
                    properties);
                HookSessionEvents();
            }
            catch (NetworkException)
            {
                if (NetworkSessionEnded != null)
                {
                    NetworkSessionEnded(this, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.Disconnected));
                }
            }
        }

        public void SetServerStatus(PublicStatus publicStatus)
        {
            if (networkSession != null)
            {
                networkSession.SessionProperties[(int)SessionProperty.PublicStatus] = (int)publicStatus;
            }
        }

        /// <summary>
        /// The criteria match the game mode and Public, so private sessions and sessions with other
        /// modes are not returned. The mode and gamers travel as AsyncState so the callback can
        /// host a session with the same settings if nothing can be joined.
        /// </summary>
        private void FindGame(GameState gameState, List<SignedInGamer> gamersPlaying)
        {

            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[(int)SessionProperty.GameMode] = (int)gameState;
            properties[(int)SessionProperty.PublicStatus] = (int)PublicStatus.Public;

            KeyValuePair<GameState, List<SignedInGamer>> asyncState;
            asyncState = new KeyValuePair<GameState, List<SignedInGamer>>(gameState, gamersPlaying);

            NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, gamersPlaying, properties, JoinGameEvent, asyncState);

        }

        /// <summary>
        /// Completion callback for BeginFind. Tries the found sessions in order; the first
        /// successful join wins, and join failures (for example a full session) are swallowed so
        /// the next one is tried. If none joins, it hosts a new public session instead.
        /// </summary>
        private void JoinGameEvent(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                using (AvailableNetworkSessionCollection sessions = NetworkSession.EndFind(result))
                {
                    bool connected = false;
                    foreach (AvailableNetworkSession session in sessions)
                    {
                        try
                        {
                            networkSession = NetworkSession.Join(session);
                            connected = true;
                            break;
                        }
                        catch
                        {
                        }
                    }

                    //If "not connected to anything", then create a new game.
                    if (!connected)
                    {
                        var asyncState = (KeyValuePair<GameState, List<SignedInGamer>>)result.AsyncState;
                        StartServer(asyncState.Key, PublicStatus.Public, asyncState.Value);
                    }
                    else
                    {
                        // Only the joined branch hooks here, because StartServer hooks the session
                        // it creates.
                        HookSessionEvents();
                    }

                    // Raised for a joined session and for a newly hosted one alike. It is skipped
                    // only when StartServer failed and left no session.
                    if (networkSession != null && GameFound != null)
                    {
                        GameFound(this, EventArgs.Empty);
                    }
                }
            }
            FindingGame = false;
        }

        public bool IsEveryoneReady
        {
            get
            {
                return networkSession.IsEveryoneReady;
            }
        }

        /// <summary>
        /// Update straight after StartGame lets the state change and GameStarted event be processed
        /// in this call rather than on the next frame.
        /// </summary>
        public void StartGame()
        {
            networkSession.StartGame();
            networkSession.Update();
        }

        /// <summary>
        /// Draws a fresh seed for the next round. EndGame is called only while Playing, and the
        /// session itself stays open.
        /// </summary>
        public void EndGame()
        {
            Seed = rand.Next();
            if (networkSession.SessionState == NetworkSessionState.Playing)
            {
                networkSession.EndGame();
            }
            networkSession.Update();
        }

        /// <summary>
        /// Sends a packet holding only the type from the first local gamer to the host. The host
        /// answers in ServerReadInputFromClients, and the reply raises SeedReceived in
        /// ClientReadGameStateFromServer.
        /// </summary>
        public void RequestSeed()
        {
            var local = networkSession.LocalGamers[0];

            packetWriter.Write((int)NetworkMessage.SeedRequest);
            local.SendData(
                packetWriter,
                SendDataOptions.ReliableInOrder,
                networkSession.Host);
        }

        /// <summary>
        /// The host only ends the current round and keeps the session; a client disposes its
        /// session entirely.
        /// </summary>
        public void LeaveGame()
        {
            if (IsHost)
            {
                EndGame();
            }
            else
            {
                Reset();
            }
        }

        public void Reset()
        {
            FindingGame = false;
            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }
        }

        /// <summary>
        /// Per-frame pump. Outgoing input or updates are written first, then networkSession.Update
        /// sends and receives, then incoming packets are read. Returns false when there is no
        /// session or it ended during Update; returns true otherwise, even when an exception was
        /// caught and traced.
        /// </summary>
        public bool Update(bool inGame, GameBoard gameBoard)
        {
            if (networkSession == null)
            {
                return false;
            }
            try
            {
                if (inGame)
                {
                    // Each dirty local player sends type, cursor Vector2, A and X. The flags are
                    // cleared after sending, so each press is sent only once.
                    if (!networkSession.IsHost)
                    {
                        foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                        {
                            var info = gamer.Tag as PlayerInfo;
                            if (info.IsCursorPosDirty)
                            {
                                packetWriter.Write((int)NetworkMessage.ClientUpdate);
                                packetWriter.Write(info.LocalCursorPos);
                                packetWriter.Write(info.PressedA);
                                packetWriter.Write(info.PressedX);
                                gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder, networkSession.Host);
                                info.IsCursorPosDirty = false;
                                info.PressedA = false;
                                info.PressedX = false;
                            }
                        }
                    }

                    if (networkSession.IsHost)
                    {
                        UpdateServer(gameBoard);
                    }
                }
                networkSession.Update();

                // SessionEndedEventHandler can run inside Update and null the session.
                if (networkSession == null)
                {
                    return false;
                }

                if (networkSession.IsHost)
                {
                    // On the host, the Host gamer is local, and all client traffic is read through
                    // it.
                    ServerReadInputFromClients((LocalNetworkGamer)networkSession.Host, gameBoard);
                }
                else
                {
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        // Host updates are sent to all gamers, so each local gamer on this machine
                        // receives a copy. Only the first one's packets are parsed; the others are
                        // drained unread so an update is not applied several times.
                        bool shouldUpdate = gamer == networkSession.LocalGamers[0];

                        ClientReadGameStateFromServer(gamer, gameBoard, shouldUpdate);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
            return true;
        }

        /// <summary>
        /// Drains every pending packet. Packets from local senders are discarded unread; only
        /// remote clients' seed requests and input updates are handled.
        /// </summary>
        private void ServerReadInputFromClients(LocalNetworkGamer gamer, GameBoard gameBoard)
        {
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                gamer.ReceiveData(packetReader, out sender);

                if (!sender.IsLocal)
                {
                    NetworkMessage messageType = (NetworkMessage)packetReader.ReadInt32();
                    // The seed reply goes only to the gamer who asked.
                    if (messageType == NetworkMessage.SeedRequest)
                    {
                        packetWriter.Write((int)NetworkMessage.SeedResponse);
                        packetWriter.Write(Seed);
                        gamer.SendData(packetWriter,
                            SendDataOptions.ReliableInOrder,
                            sender);
                    }
                    else if (messageType == NetworkMessage.ClientUpdate)
                    {
                        var playerInfo = sender.Tag as PlayerInfo;
                        var cursorPos = packetReader.ReadVector2();
                        bool pressedA = packetReader.ReadBoolean();
                        bool pressedX = packetReader.ReadBoolean();

                        // The received position is stored as both the clipped and unclipped
                        // cursor.
                        playerInfo.CursorPos = cursorPos;
                        playerInfo.NonclippedCursorPos = cursorPos;
                        playerInfo.PressedA = pressedA;
                        playerInfo.PressedX = pressedX;
                        // PlayerAction runs synchronously before SendPlayerUpdate, so the host's
                        // game can apply the press to the board and the broadcast reflects its
                        // result.
                        if (pressedA || pressedX)
                        {
                            if (PlayerAction != null)
                            {
                                PlayerAction(playerInfo);
                            }
                        }

                        SendPlayerUpdate(sender, playerInfo, gameBoard);
                    }
                }
            }
        }

        /// <summary>
        /// Sent as an Int32 in ServerUpdate to tell clients how to show the tile under a player's
        /// cursor.
        /// </summary>
        private enum TileActionType : int
        {
            None,
            Flagged,
            Revealed,
        }

        /// <summary>
        /// Broadcasts the host's own local players' changes; remote players' changes go out as
        /// their ClientUpdates arrive.
        /// </summary>
        private void UpdateServer(GameBoard gameBoard)
        {
            foreach (NetworkGamer gamer in networkSession.LocalGamers)
            {
                var info = gamer.Tag as PlayerInfo;
                if (info.IsCursorPosDirty)
                {
                    SendPlayerUpdate(gamer, info, gameBoard);
                    info.PressedA = false;
                    info.PressedX = false;
                    info.IsCursorPosDirty = false;
                }
            }
        }

        /// <summary>
        /// Writes a ServerUpdate (type Int32, gamer Id byte, cursor Vector2, action Int32) and
        /// sends it from the host gamer with no recipient, so it goes to everyone. With no board,
        /// nothing is written and the input flags stay set.
        /// </summary>
        private void SendPlayerUpdate(NetworkGamer gamer, PlayerInfo playerInfo, GameBoard gameBoard)
        {
            if (gameBoard == null)
            {
                return;
            }
            packetWriter.Write((int)NetworkMessage.ServerUpdate);
            packetWriter.Write(gamer.Id);
            packetWriter.Write(playerInfo.CursorPos);
            Tile tile = gameBoard.GetTile(playerInfo.CursorPos);
            
            // Uses the tile's visible type after the host has handled the press. Default gives
            // None and Flag gives Flagged. Any other type gives Revealed only if A was pressed in
            // this update, otherwise None.
            TileActionType actionType = TileActionType.None;
            if (tile.VisibleType == TileType.TileDefault)
            {
                actionType = TileActionType.None;
            }
            else if (tile.VisibleType == TileType.TileFlag)
            {
                actionType = TileActionType.Flagged;
            }
            else if (playerInfo.PressedA)
            {
                actionType = TileActionType.Revealed;
            }
            packetWriter.Write((int)actionType);

            playerInfo.PressedA = false;
            playerInfo.PressedX = false;
            playerInfo.IsCursorPosDirty = false;

            var local = (LocalNetworkGamer)networkSession.Host;
            local.SendData(packetWriter, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// Drains this gamer's queue; when shouldUpdate is false, packets are thrown away. The type
        /// is read once, then records are read until the packet is used up. A ServerUpdate is
        /// 4+1+8+4 = 17 bytes, so after the 4-byte type one 13-byte record remains and the loop
        /// runs once.
        /// </summary>
        private void ClientReadGameStateFromServer(LocalNetworkGamer gamer, GameBoard gameBoard, bool shouldUpdate)
        {
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                gamer.ReceiveData(packetReader, out sender);
                if (shouldUpdate)
                {
                    NetworkMessage messageType = (NetworkMessage)packetReader.ReadInt32();
                    while (packetReader.Position < packetReader.Length)
                    {
                        if (messageType == NetworkMessage.SeedResponse)
                        {
                            Seed = packetReader.ReadInt32();
                            if (SeedReceived != null)
                            {
                                SeedReceived(this, EventArgs.Empty);
                            }
                        }
                        else if (messageType == NetworkMessage.ServerUpdate)
                        {
                            var gamerId = packetReader.ReadByte();
                            var cursorPos = packetReader.ReadVector2();
                            var tileAction = packetReader.ReadInt32();
                            
                            // Updates for the client's own local players arrive too, since the
                            // host broadcasts every player's state.
                            NetworkGamer remoteGamer = networkSession.FindGamerById(gamerId);
                            var playerInfo = remoteGamer.Tag as PlayerInfo;
                            playerInfo.CursorPos = cursorPos;

                            TileActionType actionType = (TileActionType)tileAction;
                            if (actionType == TileActionType.None)
                            {
                                gameBoard.SetDefault(playerInfo.CursorPos);
                            }
                            else if (actionType == TileActionType.Flagged)
                            {
                                gameBoard.SetFlagged(playerInfo.CursorPos);
                            }
                            else if (actionType == TileActionType.Revealed)
                            {
                                // RevealTile credits the player's number. PressedA is set only for
                                // the current gameplay screen's CheckPlayerPressedA, then cleared
                                // so it does not carry over.
                                gameBoard.RevealTile(playerInfo.CursorPos, playerInfo.PlayerNum);
                                playerInfo.PressedA = true;

                                if (Game1.Instance.GameManager.CurrentGameState == GameState.Gem)
                                {
                                    ((GemGameplay)Game1.Instance.GameManager.CurrentMenu).CheckPlayerPressedA(playerInfo);
                                }
                                else if (Game1.Instance.GameManager.CurrentGameState == GameState.Survivor)
                                {
                                    ((SurvivorGameplay)Game1.Instance.GameManager.CurrentMenu).CheckPlayerPressedA(playerInfo);
                                }
                                
                                playerInfo.PressedA = false;
                            }
                        }
                    }
                }
            }
        }
        #region Events

        public void AddLocalGamer(SignedInGamer gamer)
        {
            networkSession.AddLocalGamer(gamer);
        }

        /// <summary>
        /// Needed once per new session, and is called after create, join and invite join. Hooking
        /// the same session twice would raise each forwarded event twice.
        /// </summary>
        private void HookSessionEvents()
        {
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
            networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(GamerLeftEventHandler);
            networkSession.GameStarted += new EventHandler<GameStartedEventArgs>(GameStartedEventHandler);
            networkSession.GameEnded += new EventHandler<GameEndedEventArgs>(GameEndedEventHandler);
        }

        private void GameEndedEventHandler(object sender, GameEndedEventArgs e)
        {
            if (GameEnded != null)
            {
                GameEnded(sender, e);
            }
        }

        private void GameStartedEventHandler(object sender, GameStartedEventArgs e)
        {
            if (GameStarted != null)
            {
                GameStarted(sender, e);
            }
        }

        private void GamerLeftEventHandler(object sender, GamerLeftEventArgs e)
        {
            if (PlayerLeft != null)
            {
                PlayerLeft(sender, e);
            }
        }

        private void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            if (PlayerJoined != null)
            {
                PlayerJoined(sender, e);
            }
        }

        private void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // Disposed and nulled before forwarding, so subscribers already see NotConnected and
            // the Update methods return false.
            networkSession.Dispose();
            networkSession = null;

            if (NetworkSessionEnded != null)
            {
                NetworkSessionEnded(sender, e);
            }
        }
        #endregion

        /// <summary>
        /// Lobby pump without game traffic. Returns false when there is no session or the session
        /// ended during this update.
        /// </summary>
        public bool Update()
        {
            if (networkSession == null)
            {
                return false;
            }
            networkSession.Update();
            return networkSession != null;
        }
    }
}
