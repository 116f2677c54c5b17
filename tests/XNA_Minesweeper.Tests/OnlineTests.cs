using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;
using XNA_Minesweeper.Menus;
using Message = XNA_Minesweeper.Networking.NetworkMessage;

namespace XNA_Minesweeper.Tests
{
    // Online play and the trial. The game's own Networking is one machine; the
    // test plays the other machine with a NetworkSession view of its own in the same process,
    // speaking Networking's packet formats.
    [Collection("Game")]
    public class OnlineTests
    {
        /// <summary>
        /// These must match Networking's TileActionType values, which travel as Int32.
        /// </summary>
        const int Flagged = 1, Revealed = 2;    // Networking's TileActionType in a ServerUpdate

        readonly GameFixture game;
        /// <summary>
        /// Reused for every message. Each Send writes a fresh message into it and then sends it.
        /// </summary>
        readonly PacketWriter writer = new PacketWriter();
        readonly PacketReader reader = new PacketReader();
        readonly List<NetworkSession> views = new List<NetworkSession>();

        public OnlineTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// A single instance shared by every test, which is why CleanUp resets it.
        /// </summary>
        Networking Net
        {
            get { return Networking.Instance; }
        }

        [Fact]
        public void HostedPrivateSessionSendsTheSeedPlaysMovesBothWaysAndHandlesTheFriendLeaving()
        {
            game.Home();
            SignedInGamer friend = Friends(1)[0];
            Guide.IsTrialMode = false;
            try
            {
                EnterLobby();
                game.Press(PlayerIndex.One, Buttons.Y);
                Assert.Equal(Networking.GameStatus.Private, Net.InGame);
                Assert.True(Net.IsHost);

                // The friend finds the private session of this mode and joins it
                NetworkSession view = Join(Find(friend, Networking.PublicStatus.Private));
                LocalNetworkGamer me = view.LocalGamers[0];
                game.Step();
                Assert.Equal(2, game.Menu.Players.Count);

                Send(me, view.Host, Message.SeedRequest);
                game.Step();
                Assert.Equal(Net.Seed, Next(me, Message.SeedResponse).ReadInt32());
                me.IsReady = true;

                game.Press(Keys.Enter);
                Assert.Equal(GameState.CoOp, game.State);
                Assert.Equal(NetworkSessionState.Playing, view.SessionState);
                GameBoard board = game.Board;

                // The host flags the tile under its cursor: the friend is told
                game.Press(Keys.LeftShift);
                Assert.Equal(TileType.TileFlag, board.GetTile(Vector2.Zero).VisibleType);
                PacketReader update = Next(me, Message.ServerUpdate);
                // A ServerUpdate after its type carries the acting gamer's id (byte), the tile
                // (Vector2) and the action (Int32).
                Assert.Equal(view.Host.Id, update.ReadByte());
                Assert.Equal(Vector2.Zero, update.ReadVector2());
                Assert.Equal(Flagged, update.ReadInt32());

                // The friend reveals a safe number: the host's board opens it and says so
                int index = board.Tiles.FindIndex(t => t.Type >= TileType.TileOne && t.Type <= TileType.TileEight
                    && t.VisibleType == TileType.TileDefault);
                // Index to coordinates: with width 30, index 47 gives column 17, row 1.
                Vector2 tile = new Vector2(index % board.Width, index / board.Width);
                // The same two flags the game sends for the client's A (see the invite test).
                Send(me, view.Host, Message.ClientUpdate, tile, true, false);
                game.Step();
                Assert.Equal(board.Tiles[index].Type, board.Tiles[index].VisibleType);
                update = Next(me, Message.ServerUpdate);
                Assert.Equal(me.Id, update.ReadByte());
                Assert.Equal(tile, update.ReadVector2());
                Assert.Equal(Revealed, update.ReadInt32());

                // The friend leaves mid-game: the host plays on without them
                PlayerInfo gone = game.Menu.Players.Single(p => p.NetworkPlayer);
                view.Dispose();
                game.Step();
                // The player entry stays in the list, only marked out of the game.
                Assert.False(gone.InGame);
                Assert.False(gone.IsAlive);
                Assert.Equal(1, Net.NumPlayers);
                Assert.Equal(GameState.CoOp, game.State);
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void FindOnlineHostsAPublicSessionWhenNoneIsOpenElseJoinsJustOne()
        {
            game.Home();
            SignedInGamer[] friends = Friends(2);
            Guide.IsTrialMode = false;
            try
            {
                EnterLobby();

                // Nobody plays this mode online: X hosts a public session, which others then find,
                // each join told to the lobby once
                int joins = 0;
                // Only remote gamers count: the lobby must report the friend's join exactly once.
                EventHandler<GamerJoinedEventArgs> countJoins = (sender, e) => joins += e.Gamer.IsLocal ? 0 : 1;
                Net.PlayerJoined += countJoins;
                game.Press(PlayerIndex.One, Buttons.X);
                Assert.Equal(Networking.GameStatus.Public, Net.InGame);
                Assert.True(Net.IsHost);
                NetworkSession view = Join(Find(friends[0], Networking.PublicStatus.Public));
                game.Step();
                // The handler is removed before asserting, so a failure cannot leave it attached
                // to the shared instance.
                Net.PlayerJoined -= countJoins;
                Assert.Equal(1, joins);
                Assert.Equal(2, game.Menu.Players.Count);
                view.Dispose();
                game.Step();
                Assert.Single(game.Menu.Players);

                // Leaving the lobby leaves the session
                game.Press(Keys.Escape);
                Assert.Equal(GameState.MultiMenu, game.State);
                Assert.Equal(Networking.GameStatus.NotConnected, Net.InGame);
                game.Press(Keys.Enter);
                Assert.Equal(GameState.CoOpMenu, game.State);

                // Two public sessions of this mode are open: X joins one of them, not both
                NetworkSession first = Host(friends[0], Networking.PublicStatus.Public);
                NetworkSession second = Host(friends[1], Networking.PublicStatus.Public);
                game.Press(PlayerIndex.One, Buttons.X);
                Assert.Equal(Networking.GameStatus.Public, Net.InGame);
                Assert.False(Net.IsHost);
                // Across both sessions exactly one remote gamer exists, so the game joined one
                // session and not both.
                Assert.Equal(1, first.RemoteGamers.Count + second.RemoteGamers.Count);
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void AcceptedInviteJoinsAsClientPlaysThroughTheHostAndReturnsToTheLobbyWhenTheHostEnds()
        {
            game.Home();
            SignedInGamer[] friends = Friends(2);
            Guide.IsTrialMode = false;
            try
            {
                // An invite to a session that is full: player one is in the lobby, offline, told so
                NetworkSession.AcceptInvite(Gamer.SignedInGamers[PlayerIndex.One], Host(friends[1], Networking.PublicStatus.Private, 1));
                Assert.Equal(GameState.CoOpMenu, game.State);
                Assert.Equal(Networking.GameStatus.NotConnected, Net.InGame);
                Color gameFull = Pixel(640, 541);
                // Loose colour bounds: the test only checks that red text is present at that spot.
                Assert.True(gameFull.R > 120 && gameFull.G < 60, "game full is not shown: " + gameFull);
                game.Press(Keys.Escape);
                game.Press(Keys.Escape);
                Assert.Equal(GameState.MainMenu, game.State);

                // The test hosts; player one accepts its invite from the main menu
                NetworkSession view = Host(friends[0], Networking.PublicStatus.Private);
                LocalNetworkGamer host = view.LocalGamers[0];
                host.IsReady = true;
                NetworkSession.AcceptInvite(Gamer.SignedInGamers[PlayerIndex.One], view);
                Assert.Equal(GameState.CoOpMenu, game.State);
                Assert.Equal(Networking.GameStatus.Private, Net.InGame);
                Assert.False(Net.IsHost);
                game.Step();
                NetworkGamer client = Assert.Single(view.RemoteGamers);
                Assert.Equal(2, game.Menu.Players.Count);

                // The client asks for the seed and builds its board from the answer
                Next(host, Message.SeedRequest);
                const int seed = 20240611;
                writer.Write((int)Message.SeedResponse);
                writer.Write(seed);
                host.SendData(writer, SendDataOptions.ReliableInOrder, client);
                game.Step();
                Assert.Equal(seed, Net.Seed);
                view.StartGame();
                // The game follows the session into play only over the next frames, so it is
                // stepped twice before the check.
                game.Step();
                game.Step();
                Assert.Equal(GameState.CoOp, game.State);
                GameBoard expected = new GameBoard(game.Game, new List<PlayerInfo>(), 30, 16, 75, seed);
                expected.Initialize();
                // Built with the same values and seed, the tile types must match. This shows the
                // seed alone fixes the layout.
                Assert.Equal(expected.Tiles.Select(t => t.Type), game.Board.Tiles.Select(t => t.Type));

                // The client's A goes to the host (the host decides) ...
                Vector2 corner = new Vector2(game.Board.Width - 1, 0);
                game.Press(Keys.Space);
                // The client's own board does not change until the host answers.
                Assert.Equal(TileType.TileDefault, game.Board.GetTile(corner).VisibleType);
                PacketReader input = Next(host, Message.ClientUpdate);
                Assert.Equal(corner, input.ReadVector2());
                Assert.True(input.ReadBoolean());
                Assert.False(input.ReadBoolean());

                // ... and the host's updates, for the client and for itself, reach the client's board
                Send(host, null, Message.ServerUpdate, client.Id, corner, Revealed);
                Send(host, null, Message.ServerUpdate, host.Id, Vector2.Zero, Flagged);
                game.Step();
                Assert.NotEqual(TileType.TileDefault, game.Board.GetTile(corner).VisibleType);
                Assert.Equal(TileType.TileFlag, game.Board.GetTile(Vector2.Zero).VisibleType);

                // The host ends the session: the client is back in the lobby, offline
                view.Dispose();
                game.Step();
                game.Step();
                Assert.Equal(GameState.CoOpMenu, game.State);
                Assert.Equal(Networking.GameStatus.NotConnected, Net.InGame);
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void TrialOffersToBuyOnCreditsEndAndLobbyAndKeepsOnlinePlayLocked()
        {
            game.Home();
            Assert.True(Guide.IsTrialMode);
            try
            {
                game.Choose(() => (int)((MainMenu)game.Menu).Selection, (int)MainMenu.MainMenuSelection.Credits);
                game.Press(Keys.Enter);
                Assert.Equal(GameState.CreditsMenu, game.State);
                AssertBuyOffered(GameState.CreditsMenu);
                game.Press(Keys.Escape);

                // A solo game abandoned with B ends on the solo end screen
                game.Choose(() => (int)((MainMenu)game.Menu).Selection, (int)MainMenu.MainMenuSelection.Solo);
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);
                game.Press(PlayerIndex.One, Buttons.B);
                // The end screen is checked only after 1.5 seconds of game time.
                game.Wait(1.5f);
                Assert.Equal(GameState.SoloEnd, game.State);
                AssertBuyOffered(GameState.SoloEnd);
                game.Press(Keys.Escape);
                game.Press(Keys.Escape);

                EnterLobby();
                AssertBuyOffered(GameState.CoOpMenu);    // X: no session either
                game.Wait(1f);
                // Rows start at y 216 and are 24 pixels apart, so the sample lands half a row into
                // row 3, at (316, 300).
                Assert.Equal(Cream, Pixel(304 + 12, 216 + 3 * 24 + 12));    // "*ONLINE UNAVAILABLE IN TRIAL", row 3
                game.Press(PlayerIndex.One, Buttons.Y);
                Assert.Equal(Networking.GameStatus.NotConnected, Net.InGame);
            }
            finally
            {
                CleanUp();
            }
        }

        // "Press X to buy" is drawn; X by the signed-in player one opens the marketplace, which
        // leaves the copy unpaid, and the screen stays.
        void AssertBuyOffered(GameState screen)
        {
            Color xToBuy = Pixel(890, 540);
            // Loose bounds for green text at the prompt's spot.
            Assert.True(xToBuy.G > 100 && xToBuy.R < 80 && xToBuy.B < 80, "press X to buy is not shown: " + xToBuy);
            game.Press(PlayerIndex.One, Buttons.X);
            Assert.True(Guide.IsTrialMode);
            Assert.Equal(screen, game.State);
        }

        static readonly Color Cream = new Color(250, 240, 200);

        // The colour of one pixel of the next frame, drawn into a render target of the screen's size.
        Color Pixel(int x, int y)
        {
            // Pixel coordinates assume this 1280x720 target. Clearing to black makes undrawn
            // pixels read black. The device is switched back to the screen before GetData, because
            // a target cannot be read while it is still set.
            GraphicsDevice device = game.Game.GraphicsDevice;
            using (RenderTarget2D target = new RenderTarget2D(device, 1280, 720))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                game.Step();
                device.SetRenderTarget(null);
                Color[] pixel = new Color[1];
                target.GetData(0, new Rectangle(x, y, 1, 1), pixel, 0, 1);
                return pixel[0];
            }
        }

        void EnterLobby()
        {
            game.Choose(() => (int)((MainMenu)game.Menu).Selection, (int)MainMenu.MainMenuSelection.Multiplayer);
            game.Press(Keys.Enter);
            game.Choose(() => (int)((MultiMenu)game.Menu).Selection, (int)MultiMenu.MultiMenuSelection.CoOp);
            game.Press(Keys.Enter);
            Assert.Equal(GameState.CoOpMenu, game.State);
        }

        // Signed-in gamers other than player one, to play the other machines (signed in before this
        // test enters a lobby, so the game does not take them as its own players).
        static SignedInGamer[] Friends(int count)
        {
            // Prompts sign-ins until enough gamers other than player one exist. The gamers are
            // taken from the end of SignedInGamers.
            while (Gamer.SignedInGamers.Count(g => g.PlayerIndex != PlayerIndex.One) < count)
            {
                Guide.ShowSignIn(1, true);
            }
            return Gamer.SignedInGamers.Where(g => g.PlayerIndex != PlayerIndex.One).Reverse().Take(count).ToArray();
        }

        static NetworkSessionProperties Properties(Networking.PublicStatus status)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            // GameMode is keyed to the lobby's GameState value. That is what makes a session count
            // as "this mode".
            properties[(int)Networking.SessionProperty.GameMode] = (int)GameState.CoOpMenu;
            properties[(int)Networking.SessionProperty.PublicStatus] = (int)status;
            return properties;
        }

        NetworkSession Host(SignedInGamer gamer, Networking.PublicStatus status, int maxGamers = 4)
        {
            // The session carries the same mode and public-status properties the game searches
            // with. Otherwise neither Find nor the game's X would see it.
            NetworkSession view = NetworkSession.Create(NetworkSessionType.PlayerMatch, new[] { gamer }, maxGamers, 0, Properties(status));
            views.Add(view);
            return view;
        }

        static AvailableNetworkSession Find(SignedInGamer gamer, Networking.PublicStatus status)
        {
            // Exactly one match is required. A leftover session from another test, or a duplicate
            // hosted by the game, fails here.
            return Assert.Single(NetworkSession.EndFind(NetworkSession.BeginFind(
                NetworkSessionType.PlayerMatch, new[] { gamer }, Properties(status), null, null)));
        }

        NetworkSession Join(AvailableNetworkSession session)
        {
            NetworkSession view = NetworkSession.Join(session);
            views.Add(view);
            return view;
        }

        // A message in Networking's format: its type, then the values.
        void Send(LocalNetworkGamer from, NetworkGamer to, Message message, params object[] values)
        {
            writer.Write((int)message);
            foreach (object value in values)
            {
                // The byte branch must come before the int fallback: a NetworkGamer.Id arrives
                // boxed as a byte, and unboxing it as int would throw InvalidCastException. Plain
                // int literals and the Flagged/Revealed constants take the fallback and go out as
                // Int32.
                if (value is Vector2) writer.Write((Vector2)value);
                else if (value is bool) writer.Write((bool)value);
                else if (value is byte) writer.Write((byte)value);
                else writer.Write((int)value);
            }
            from.SendData(writer, SendDataOptions.ReliableInOrder, to);
        }

        // The gamer's next received message of that type (others before it are skipped).
        PacketReader Next(LocalNetworkGamer gamer, Message message)
        {
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                gamer.ReceiveData(reader, out sender);
                // Messages from local gamers are skipped, since a send to null may come back to
                // the sender's own gamer. Reading the type here leaves the reader at the payload
                // for the caller. Skipped messages are consumed, not requeued.
                if (!sender.IsLocal && (Message)reader.ReadInt32() == message)
                {
                    return reader;
                }
            }
            Assert.Fail("No " + message + " received.");
            return null;
        }

        void CleanUp()
        {
            // The other tests rely on trial mode being the default (see the trial test's first
            // assert), so it is restored whatever happened. The sessions are disposed so that
            // later finds see none of this test's leftovers.
            Guide.IsTrialMode = true;
            Net.Reset();
            foreach (NetworkSession view in views)
            {
                view.Dispose();
            }
        }
    }
}
