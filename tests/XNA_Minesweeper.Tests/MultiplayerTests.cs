using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using XNA_Minesweeper.Menus;
using Mode = XNA_Minesweeper.Menus.MultiMenu.MultiMenuSelection;

namespace XNA_Minesweeper.Tests
{
    // Local multiplayer: the multiplayer menu, the lobby and the four modes, played
    // by two controllers through the game's own menus, input handlers and end screens.
    [Collection("Game")]
    public class MultiplayerTests
    {
        readonly GameFixture game;

        public MultiplayerTests(GameFixture game)
        {
            this.game = game;
        }

        // Main menu -> Multiplayer -> the mode: its lobby, with player one (who chose it) in it
        void OpenLobby(Mode mode)
        {
            game.Home();
            game.Choose(() => (int)((MainMenu)game.Menu).Selection, (int)MainMenu.MainMenuSelection.Multiplayer);
            game.Press(Keys.Enter);
            Assert.Equal(GameState.MultiMenu, game.State);
            game.Choose(() => (int)((MultiMenu)game.Menu).Selection, (int)mode);
            game.Press(Keys.Enter);
            // Lobby states follow CoOpMenu in the same order as the multiplayer menu's modes.
            Assert.Equal(GameState.CoOpMenu + (int)mode, game.State);
            Assert.Equal(PlayerIndex.One, Assert.Single(game.Menu.Players).ControllerIndex);
        }

        // The lobby of the mode, player two joining with A on controller Two, Start on controller One
        List<PlayerInfo> StartWithTwo(Mode mode)
        {
            OpenLobby(mode);
            game.Press(PlayerIndex.Two, Buttons.A);
            game.Press(PlayerIndex.One, Buttons.Start);
            // Gameplay states follow CoOp in that same mode order.
            Assert.Equal(GameState.CoOp + (int)mode, game.State);
            Assert.Equal(2, game.Menu.Players.Count);
            return game.Menu.Players;
        }

        // The text on a row of a menu board (the lobby's or the end screen's frame)
        string Row(string frame, int row)
        {
            // Cells are indexed [row, column].
            int[,] cells = (int[,])GameFixture.Field(game.Menu, frame);
            char[] text = new char[cells.GetLength(1)];
            for (int x = 0; x < text.Length; x++)
            {
                int v = cells[row, x];
                // 10–35 map to A–Z and 40–49 to 0–9; 36, 37 and 38 map to '*', '-' and '.'. For
                // example, 10 gives 'A' and 42 gives '2'.
                text[x] = (v >= 10 && v <= 35) ? (char)('A' + v - 10) : (v >= 40 && v <= 49) ? (char)('0' + v - 40)
                    : (v == 36) ? '*' : (v == 37) ? '-' : (v == 38) ? '.' : ' ';
            }
            return new string(text).Trim();
        }

        // The player's own D-pad held, frames of 0.1 s (a tile each), rows first, until the cursor is on the cell
        // (steered by the unclipped position's tile: a cursor handed on with the turn can swallow a step)
        void MoveTo(PlayerInfo player, Vector2 cell)
        {
            GamePadHelper pad = game.Game.GamePadHelper;
            // At most 60 frames, so an unreachable cell fails the assertion instead of looping
            // forever.
            for (int i = 0; i < 60 && player.CursorPos != cell; i++)
            {
                Vector2 at = new Vector2((int)player.NonclippedCursorPos.X, (int)player.NonclippedCursorPos.Y);
                // Rows are reached first, then columns.
                Buttons dpad = (at.Y < cell.Y) ? Buttons.DPadDown : (at.Y > cell.Y) ? Buttons.DPadUp
                    : (at.X < cell.X) ? Buttons.DPadRight : Buttons.DPadLeft;
                // Only the current state is set, so the D-pad reads as held and repeats each
                // frame.
                pad.CurrGamePadState[(int)player.ControllerIndex] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, dpad);
                game.Step(0.1f);
            }
            // A released frame follows, so a later press is a new edge.
            pad.CurrGamePadState[(int)player.ControllerIndex] = new GamePadState();
            game.Step();
            Assert.Equal(cell, player.CursorPos);
        }

        // The player moves there, lets the turn run into its warning beeps, and presses A: the next
        // turn's first beep is due at 10 s again
        void OpenAfterTheBeeps(PlayerInfo player, Vector2 cell, Func<float> timeRemaining)
        {
            MoveTo(player, cell);
            // Under 4 s left is inside the warning beeps of the 15 s turn.
            while (timeRemaining() > 4f)
                game.Step(0.1f);
            game.Press(player.ControllerIndex, Buttons.A);
            // The beep time is in milliseconds, so 10000 means 10 s.
            Assert.Equal(10000f, GameFixture.Field(game.Menu, "m_nextBeepTime"));
        }

        // How many handlers an event of the networking singleton has
        static int Handlers(string name)
        {
            // An event with no handlers is null here, and this then throws.
            return ((Delegate)GameFixture.Field(Networking.Instance, name)).GetInvocationList().Length;
        }

        // A turn's 15 s run out without a move, in frames of 1 s
        void TimeOut()
        {
            // 16 one-second frames run past the 15 s turn limit.
            for (int s = 0; s < 16; s++)
                game.Step(1f);
        }

        // The player moves there and presses A on their controller
        void Open(PlayerInfo player, Vector2 cell)
        {
            MoveTo(player, cell);
            game.Press(player.ControllerIndex, Buttons.A);
        }

        IEnumerable<Vector2> Cells(Func<Vector2, bool> where)
        {
            GameBoard board = game.Board;
            for (int y = 0; y < board.Height; y++)
                for (int x = 0; x < board.Width; x++)
                    if (where(new Vector2(x, y)))
                        yield return new Vector2(x, y);
        }

        bool IsBomb(Vector2 at)
        {
            return game.Board.GetTile(at).Type == TileType.TileBomb;
        }

        bool IsClosed(Vector2 at)
        {
            return game.Board.GetTile(at).VisibleType == TileType.TileDefault;
        }

        bool IsNumber(Vector2 at)
        {
            TileType type = game.Board.GetTile(at).Type;
            return type >= TileType.TileOne && type <= TileType.TileEight;
        }

        // A closed number with no blank neighbour: opening the other safe tiles never opens it
        Vector2 LastSafe(Func<Vector2, bool> where)
        {
            // Opening a blank reveals its neighbours. A number next to no blank therefore stays
            // closed until opened itself. First throws when no such tile exists.
            return Cells(c => where(c) && IsNumber(c) && IsClosed(c)).First(c => Cells(n => Math.Abs(n.X - c.X) <= 1
                && Math.Abs(n.Y - c.Y) <= 1).All(n => game.Board.GetTile(n).Type != TileType.TileBlank));
        }

        // The board brought near its end through its own RevealTile: every closed safe tile but the last
        void OpenAllSafeBut(Vector2? last, int playerNum)
        {
            // ToList fixes the set before revealing, since Cells reads the board lazily.
            foreach (Vector2 cell in Cells(c => c != last && !IsBomb(c)).ToList())
            {
                // Earlier reveals may already have opened this tile through a cascade.
                if (IsClosed(cell))
                    game.Board.RevealTile(cell, playerNum);
            }
            Assert.Equal(last.HasValue ? new[] { last.Value } : new Vector2[0], Cells(c => !IsBomb(c) && IsClosed(c)));
        }

        [Fact]
        public void MultiplayerMenuOpensEachModesLobbyWithItsChooserAndBackReturns()
        {
            game.Home();
            game.Choose(() => (int)((MainMenu)game.Menu).Selection, (int)MainMenu.MainMenuSelection.Multiplayer);
            game.Press(Keys.Enter);
            string[] titles = { "-TEAM LOBBY-", "-GEMS LOBBY-", "-SURVIVOR LOBBY-", "-ZONES LOBBY-" };
            for (int mode = 0; mode < 4; mode++)
            {
                game.Choose(() => (int)((MultiMenu)game.Menu).Selection, mode);
                game.Press(Keys.Enter);
                Assert.Equal(GameState.CoOpMenu + mode, game.State);
                Assert.Equal(titles[mode], Row("lobbyFrame", 1));
                Assert.Equal(PlayerIndex.One, Assert.Single(game.Menu.Players).ControllerIndex);

                // The chooser's Back leaves the lobby for the multiplayer menu, on the same mode
                game.Press(Keys.Escape);
                Assert.Equal(GameState.MultiMenu, game.State);
                Assert.Equal(mode, (int)((MultiMenu)game.Menu).Selection);
            }
            game.Press(Keys.Escape);
            Assert.Equal(GameState.MainMenu, game.State);
        }

        [Fact]
        public void LobbyNeedsTwoPlayersAJoinsBLeavesAndStartBegins()
        {
            OpenLobby(Mode.Gem);
            List<PlayerInfo> players = game.Menu.Players;
            // Counted before and after a round trip to prove that re-entering the lobby adds no
            // duplicate handlers.
            int[] handlers = { Handlers("InvitedGameFull"), Handlers("GameEnded") };
            Assert.Equal("YOU NEED 2 OR MORE PLAYERS", Row("lobbyFrame", 8));
            // With a single player, Start leaves the lobby as it is.
            game.Press(PlayerIndex.One, Buttons.Start);
            Assert.Equal(GameState.GemMenu, game.State);

            // A on controller Two signs a profile in there if there is none, and joins it
            game.Press(PlayerIndex.Two, Buttons.A);
            Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.Two]);
            Assert.Equal(2, players.Count);
            Assert.Equal(PlayerIndex.Two, players[1].ControllerIndex);
            // Player numbers start at 0, so the second player is 1.
            Assert.Equal(1, players[1].PlayerNum);
            Assert.Equal("START GAME", Row("lobbyFrame", 8));

            // A again changes nothing; B leaves (the lobby stays), A joins again
            game.Press(PlayerIndex.Two, Buttons.A);
            Assert.Equal(GameState.GemMenu, game.State);
            Assert.Equal(2, players.Count);
            game.Press(PlayerIndex.Two, Buttons.B);
            Assert.Equal(GameState.GemMenu, game.State);
            Assert.Equal(PlayerIndex.One, Assert.Single(players).ControllerIndex);
            Assert.Equal("YOU NEED 2 OR MORE PLAYERS", Row("lobbyFrame", 8));
            game.Press(PlayerIndex.Two, Buttons.A);
            Assert.Equal(2, players.Count);

            // Start begins, with both
            game.Press(PlayerIndex.Two, Buttons.Start);
            Assert.Equal(GameState.Gem, game.State);
            Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Two }, game.Menu.Players.Select(p => p.ControllerIndex));

            // B leaves the game for its end screen, A there returns to the lobby with both, where
            // the chooser's Back (after player two's B) still leaves for the multiplayer menu
            game.Press(PlayerIndex.One, Buttons.B);
            game.Wait(1.5f);
            Assert.Equal(GameState.GemEnd, game.State);
            game.Press(PlayerIndex.Two, Buttons.A);
            Assert.Equal(GameState.GemMenu, game.State);
            Assert.Equal(2, game.Menu.Players.Count);
            Assert.Equal(handlers, new[] { Handlers("InvitedGameFull"), Handlers("GameEnded") });
            game.Press(Keys.Escape);
            Assert.Equal(GameState.MultiMenu, game.State);
        }

        [Fact]
        public void CoOpABombPutsItsFinderOutAClearedBoardWinsTheSessionBestAndAllOutLoses()
        {
            // The session best is static and the game is shared by every test, so it is reset
            // here.
            EndGameMenu.sessionBestCoop = 999.99f;
            List<PlayerInfo> players = StartWithTwo(Mode.CoOp);
            PlayerInfo one = players[0], two = players[1];
            GameBoard board = game.Board;
            // Co-op uses the hard board size but with 75 bombs rather than 99.
            Assert.Equal(new[] { 30, 16, 75, 75 }, new[] { board.Width, board.Height, board.BombsRemaining, Cells(IsBomb).Count() });
            // The cursors start at the opposite top corners.
            Assert.Equal(new[] { Vector2.Zero, new Vector2(29, 0) }, players.Select(p => p.CursorPos));

            // Player two finds a bomb: out; the team plays on
            Open(two, Cells(c => IsBomb(c) && c != one.CursorPos).First());
            Assert.False(two.IsAlive);
            Assert.True(one.IsAlive);
            Assert.Equal(GameState.CoOp, game.State);

            // Player one opens the last safe tile: the team wins, its time the session best
            Vector2 last = LastSafe(c => true);
            OpenAllSafeBut(last, 0);
            Open(one, last);
            Assert.True(board.GameWin);
            game.Wait(3.5f);
            Assert.Equal(GameState.CoOpEnd, game.State);
            float time = GameManager.GameStateData.TimePassed;
            Assert.True(time > 0);
            Assert.Equal(time, EndGameMenu.sessionBestCoop);
            Assert.Equal(new[] { "TEAM RESULTS", "WINNERS" }, new[] { Row("endGameFrame", 0), Row("endGameFrame", 1) });

            // A: the lobby, both still in; a new game where both find a bomb is lost, the best kept
            game.Press(PlayerIndex.One, Buttons.A);
            Assert.Equal(GameState.CoOpMenu, game.State);
            Assert.Equal(2, game.Menu.Players.Count);
            game.Press(PlayerIndex.One, Buttons.Start);
            Assert.Equal(GameState.CoOp, game.State);
            Open(one, Cells(c => IsBomb(c) && c != two.CursorPos).First());
            Assert.False(one.IsAlive);
            // The game is lost only when every player is out.
            Assert.False(((CoOpGameplay)game.Menu).GameLost);
            Open(two, Cells(c => IsBomb(c) && IsClosed(c)).First());
            Assert.True(((CoOpGameplay)game.Menu).GameLost);
            game.Wait(3.5f);
            Assert.Equal(GameState.CoOpEnd, game.State);
            Assert.Equal("TRY AGAIN", Row("endGameFrame", 2));
            Assert.Equal(time, EndGameMenu.sessionBestCoop);

            // B: the multiplayer menu
            game.Press(PlayerIndex.Two, Buttons.B);
            Assert.Equal(GameState.MultiMenu, game.State);
        }

        [Fact]
        public void GemsABombScoresAndKeepsTheTurnASafeTilePassesItATimeoutOpensOneAndMostGemsRankFirst()
        {
            List<PlayerInfo> players = StartWithTwo(Mode.Gem);
            PlayerInfo one = players[0], two = players[1];
            GemGameplay gems = (GemGameplay)game.Menu;
            GameBoard board = game.Board;
            Assert.Equal(0, gems.CurrPlayerTurn);

            // Player one finds a bomb: a gem, and the turn stays; controller Two is not in turn
            Open(one, Cells(IsBomb).First());
            Assert.Equal(1, one.Score);
            // A found bomb lowers the count from 75 to 74.
            Assert.Equal(74, board.BombsRemaining);
            Assert.Equal(0, gems.CurrPlayerTurn);
            int closed = Cells(IsClosed).Count();
            // Controller Two is out of turn, so its A opens nothing.
            game.Press(PlayerIndex.Two, Buttons.A);
            Assert.Equal(closed, Cells(IsClosed).Count());

            // A safe tile passes the turn, and the cursor with it
            OpenAfterTheBeeps(one, Cells(c => !IsBomb(c) && IsClosed(c)).First(), gems.GetCurrPlayerTimeRemaining);
            Assert.Equal(1, gems.CurrPlayerTurn);
            Assert.Equal(one.CursorPos, two.CursorPos);

            // Only bombs left closed: 15 s without a move opens one at random, a gem for the player
            // in turn, and passes the turn
            OpenAllSafeBut(null, 0);
            closed = Cells(IsClosed).Count();
            TimeOut();
            Assert.Equal(closed - 1, Cells(IsClosed).Count());
            // The first timeout falls in player two's turn, so two scores. The second falls in
            // player one's turn and gives [2, 1].
            Assert.Equal(new[] { 1, 1 }, players.Select(p => p.Score));
            Assert.Equal(0, gems.CurrPlayerTurn);
            TimeOut();
            Assert.Equal(new[] { 2, 1 }, players.Select(p => p.Score));
            Assert.Equal(1, gems.CurrPlayerTurn);

            // Player two finds two bombs, the last of them ending the game: the most gems rank first
            Open(two, Cells(IsClosed).First());
            Assert.Equal(2, two.Score);
            Assert.Equal(1, gems.CurrPlayerTurn);
            List<Vector2> bombs = Cells(IsClosed).ToList();
            // All bombs but the first are revealed directly, so opening the first one ends the
            // game.
            foreach (Vector2 bomb in bombs.Skip(1))
            {
                board.RevealTile(bomb, 1);
            }
            Open(two, bombs[0]);
            // Three gems against two puts player two first.
            Assert.Equal(3, two.Score);
            Assert.Equal(0, board.BombsRemaining);
            game.Wait(3.5f);
            Assert.Equal(GameState.GemEnd, game.State);
            Assert.Equal(new[] { "GEMS SCORE", "1. PLAYER2", "2. PLAYER1" },
                new[] { Row("endGameFrame", 0), Row("endGameFrame", 3), Row("endGameFrame", 4) });
            game.Press(Keys.Escape);
            Assert.Equal(GameState.MultiMenu, game.State);
        }

        [Fact]
        public void SurvivorABombCostsALifeEveryTileEndsTheTurnAndTheLastAliveWins()
        {
            List<PlayerInfo> players = StartWithTwo(Mode.Survivor);
            PlayerInfo one = players[0], two = players[1];
            SurvivorGameplay survivor = (SurvivorGameplay)game.Menu;
            Assert.Equal(new[] { 3, 3 }, players.Select(p => p.Lives));

            for (int lives = 2; lives >= 0; lives--)
            {
                // Each bomb costs one of three lives and passes the turn. Player two's safe tile
                // hands it back.
                Open(one, Cells(c => IsBomb(c) && IsClosed(c)).First());
                Assert.Equal(lives, one.Lives);
                if (lives > 0)
                {
                    Assert.Equal(1, survivor.CurrPlayerTurn);
                    OpenAfterTheBeeps(two, Cells(c => !IsBomb(c) && IsClosed(c)).First(), survivor.GetCurrPlayerTimeRemaining);
                    Assert.Equal(0, survivor.CurrPlayerTurn);
                }
            }
            Assert.False(one.IsAlive);
            Assert.True(two.IsAlive);
            game.Wait(3.5f);
            Assert.Equal(GameState.SurvivorEnd, game.State);
            Assert.Equal(new[] { "SURVIVOR SCORE", "1. PLAYER2", "2. PLAYER1" },
                new[] { Row("endGameFrame", 0), Row("endGameFrame", 3), Row("endGameFrame", 4) });
            game.Press(Keys.Escape);
            Assert.Equal(GameState.MultiMenu, game.State);
        }

        [Fact]
        public void SurvivorTimeoutOpensARandomTileThatCanTakeTheLastLife()
        {
            List<PlayerInfo> players = StartWithTwo(Mode.Survivor);
            SurvivorGameplay survivor = (SurvivorGameplay)game.Menu;

            // Only bombs left closed: each 15 s timeout opens one on the player in turn and passes the turn
            OpenAllSafeBut(null, 0);
            // Turns alternate starting with player one, who loses a life at turns 0, 2 and 4 and
            // so reaches 0, while player two drops to 1.
            for (int turn = 0; turn < 5; turn++)
            {
                PlayerInfo player = players[turn % 2];
                int lives = player.Lives;
                Assert.Equal(turn % 2, survivor.CurrPlayerTurn);
                TimeOut();
                Assert.Equal(lives - 1, player.Lives);
            }
            Assert.Equal(new[] { 0, 1 }, players.Select(p => p.Lives));
            Assert.False(players[0].IsAlive);
            game.Wait(3.5f);
            Assert.Equal(GameState.SurvivorEnd, game.State);
            Assert.Equal("1. PLAYER2", Row("endGameFrame", 3));
            game.Press(Keys.Escape);
        }

        [Fact]
        public void ZonesEveryonePlaysAtOnceTilesOpenedAreCountedPerPlayerAndMostTilesRankFirst()
        {
            List<PlayerInfo> players = StartWithTwo(Mode.Zones);
            PlayerInfo one = players[0], two = players[1];
            GameBoard board = game.Board;
            Assert.Equal(new[] { 3, 3 }, players.Select(p => p.Lives));

            // Both hold B: each sees the tiles around their own cursor, until they let go
            GamePadHelper pad = game.Game.GamePadHelper;
            // B is in both the last and current state, so it reads as held rather than as a new
            // press.
            pad.LastGamePadState[0] = pad.LastGamePadState[1] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.B);
            pad.CurrGamePadState[0] = pad.CurrGamePadState[1] = pad.LastGamePadState[0];
            game.Step();
            Assert.True(board.GetTile(one.CursorPos).Highlighted && board.GetTile(two.CursorPos).Highlighted);
            pad.CurrGamePadState[0] = pad.CurrGamePadState[1] = new GamePadState();
            game.Step();
            Assert.DoesNotContain(board.Tiles, t => t.Highlighted);

            // Both flick their sticks at once, let go, and flick again: half a tile each time, for each
            for (int flick = 0; flick < 2; flick++)
            {
                float oneX = one.NonclippedCursorPos.X, twoX = two.NonclippedCursorPos.X;
                // A full stick for one frame moves half a tile. Releasing between flicks makes
                // each flick count separately.
                pad.CurrGamePadState[0] = new GamePadState(Vector2.UnitX, Vector2.Zero, 0, 0, 0);
                pad.CurrGamePadState[1] = new GamePadState(-Vector2.UnitX, Vector2.Zero, 0, 0, 0);
                game.Step();
                pad.CurrGamePadState[0] = pad.CurrGamePadState[1] = new GamePadState();
                game.Step();
                Assert.Equal(new[] { oneX + 0.5f, twoX - 0.5f }, new[] { one.NonclippedCursorPos.X, two.NonclippedCursorPos.X });
            }

            // Player one on a number in the left half, player two in the right half, A at once
            Vector2 left = Cells(c => c.X < 15 && c.Y > 0 && IsNumber(c)).First();
            Vector2 right = Cells(c => c.X >= 15 && c.Y > 0 && IsNumber(c)).First();
            MoveTo(one, left);
            MoveTo(two, right);
            pad.LastGamePadState[0] = pad.LastGamePadState[1] = new GamePadState();
            // Both controllers press A in the same frame.
            pad.CurrGamePadState[0] = pad.CurrGamePadState[1] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A);
            game.Step();
            pad.LastGamePadState[0] = pad.LastGamePadState[1] = pad.CurrGamePadState[0];
            pad.CurrGamePadState[0] = pad.CurrGamePadState[1] = new GamePadState();
            game.Step();
            Assert.Equal(new[] { 0, 1 }, new[] { board.GetTile(left).ClickedByPlayerNum, board.GetTile(right).ClickedByPlayerNum });
            // Each scores 1 because a number opens only its own tile.
            Assert.Equal(new[] { 1, 1 }, players.Select(p => p.Score));

            // A bomb costs player one a life; they play on
            Open(one, Cells(c => c.X < 15 && IsBomb(c) && IsClosed(c)).First());
            Assert.Equal(2, one.Lives);
            Assert.True(one.IsAlive);

            // Player two opens the rest: the board is cleared and the most tiles rank first
            Vector2 last = LastSafe(c => c.X >= 15);
            OpenAllSafeBut(last, 1);
            int twoTiles = two.Score;
            Open(two, last);
            Assert.Equal(twoTiles + 1, two.Score);
            Assert.Equal(1, board.GetTile(last).ClickedByPlayerNum);
            Assert.True(board.GameWin);
            game.Wait(3.5f);
            Assert.Equal(GameState.ZonesEnd, game.State);
            Assert.Equal(new[] { "ZONES SCORE", "1. PLAYER2", "2. PLAYER1" },
                new[] { Row("endGameFrame", 0), Row("endGameFrame", 3), Row("endGameFrame", 4) });
            game.Press(Keys.Escape);
            Assert.Equal(GameState.MultiMenu, game.State);
        }

        [Fact]
        public void AHeldOverAResetIsIgnoredTillReleasedAndNoOtherButtonIs()
        {
            GamePadHelper pad = game.Game.GamePadHelper;
            // A and B are held across the Reset: A must not count until released, while B still
            // does.
            pad.CurrGamePadState[1] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A | Buttons.B);
            pad.Reset();
            bool[] pressed = { pad.IsButtonPressed(PlayerIndex.Two, Buttons.A), pad.IsButtonPressed(PlayerIndex.Two, Buttons.B) };
            // Released and stepped twice so no held button carries into later tests.
            pad.CurrGamePadState[1] = new GamePadState();
            game.Step();
            game.Step();
            Assert.Equal(new[] { false, true }, pressed);
        }

        [Fact]
        public void ZonesThreeBombsPutAPlayerOutAndAllOutEndsTheGame()
        {
            List<PlayerInfo> players = StartWithTwo(Mode.Zones);
            foreach (PlayerInfo player in players)
            {
                for (int lives = 2; lives >= 0; lives--)
                {
                    // Player 0 takes bombs from the left half and player 1 from the right.
                    Open(player, Cells(c => (c.X < 15) == (player.PlayerNum == 0) && IsBomb(c) && IsClosed(c)).First());
                    Assert.Equal(lives, player.Lives);
                }
                Assert.False(player.IsAlive);
            }
            game.Wait(3.5f);
            Assert.Equal(GameState.ZonesEnd, game.State);
            game.Press(Keys.Escape);
        }
    }
}
