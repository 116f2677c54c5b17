/*
 * Drives solo Easy games through the shared GameFixture and checks the board's rules: numbers,
 * blank-area reveal, flags, highlighting, number chording, losing, and winning with a saved best
 * time. Menus are walked with Choose and Press, and the cursor is moved by writing keyboard states
 * straight into the game's GamePadHelper, one frame per Step. The board is read through Tiles and
 * GetTile. Some setups call RevealTile and PlaceFlag directly so that only the move under test
 * goes through player input. A separate test drives an explosion particle system on its own render
 * target.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using XNA_Minesweeper.Menus;

namespace XNA_Minesweeper.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so this class and OnlineTests never
    /// drive the shared game at the same time.
    /// </summary>
    [Collection("Game")]
    public class SoloTests
    {
        readonly GameFixture game;

        public SoloTests(GameFixture game)
        {
            this.game = game;
        }

        // Main menu -> Solo -> Easy
        void StartEasyGame()
        {
            game.Home();
            game.Choose(() => (int)((MainMenu)game.Menu).Selection, (int)MainMenu.MainMenuSelection.Solo);
            game.Press(Keys.Enter);
            game.Choose(() => (int)((SoloMenu)game.Menu).Selection, (int)SoloMenu.SoloMenuSelection.EasySweeper);
            game.Press(Keys.Enter);
            Assert.Equal(GameState.SoloEasy, game.State);
        }

        // Arrow keys held, one frame at a time, until the cursor stands on (x, y)
        void MoveTo(int x, int y)
        {
            GamePadHelper pad = game.Game.GamePadHelper;
            PlayerInfo player = game.Menu.Players[0];
            // The 300-frame cap ends the loop if the cursor never arrives, and the assertion below
            // then reports it. X is matched before Y, so going from (0,0) to (2,1) holds Right,
            // Right, then Down.
            for (int i = 0; i < 300 && player.CursorPos != new Vector2(x, y); i++)
            {
                Keys key = (player.CursorPos.X < x) ? Keys.Right : (player.CursorPos.X > x) ? Keys.Left
                    : (player.CursorPos.Y < y) ? Keys.Down : Keys.Up;
                // Shifting the current state into the previous one before setting a new key makes
                // each Step look like one frame of polled input.
                pad.prevKeyboardState = pad.currKeyboardState;
                pad.currKeyboardState = new KeyboardState(key);
                game.Step();
            }
            // One frame with no keys held, so no direction is still down when the next test input
            // arrives.
            pad.prevKeyboardState = pad.currKeyboardState;
            pad.currKeyboardState = new KeyboardState();
            game.Step();
            Assert.Equal(new Vector2(x, y), player.CursorPos);
        }

        /// <summary>
        /// Clipped at the board's edges: a corner yields three cells, an edge cell five, and an
        /// inner cell eight.
        /// </summary>
        IEnumerable<Vector2> Neighbours(Vector2 at)
        {
            GameBoard board = game.Board;
            for (int y = (int)at.Y - 1; y <= at.Y + 1; y++)
                for (int x = (int)at.X - 1; x <= at.X + 1; x++)
                    if ((x != at.X || y != at.Y) && x >= 0 && y >= 0 && x < board.Width && y < board.Height)
                        yield return new Vector2(x, y);
        }

        /// <summary>
        /// Row-major order, the same order as Tiles, where a tile's index is y * Width + x.
        /// </summary>
        IEnumerable<Vector2> Cells()
        {
            for (int y = 0; y < game.Board.Height; y++)
                for (int x = 0; x < game.Board.Width; x++)
                    yield return new Vector2(x, y);
        }

        bool IsBomb(Vector2 at)
        {
            return game.Board.GetTile(at).Type == TileType.TileBomb;
        }

        [Fact]
        public void RevealOpensBlankAreasNumbersCountBombsFlagsAndHighlight()
        {
            StartEasyGame();
            GameBoard board = game.Board;

            // Every number counts its neighbouring bombs
            foreach (Vector2 cell in Cells().Where(c => !IsBomb(c)))
            {
                int bombs = Neighbours(cell).Count(IsBomb);
                // The number types follow one another from TileOne, so three neighbouring bombs
                // give TileOne + 2.
                Assert.Equal(bombs == 0 ? TileType.TileBlank : TileType.TileOne + bombs - 1, board.GetTile(cell).Type);
            }

            // A blank tile opens its whole area
            Vector2 blank = Cells().First(c => board.GetTile(c).Type == TileType.TileBlank);
            MoveTo((int)blank.X, (int)blank.Y);
            game.Press(Keys.Space);
            // More than one revealed tile shows that the reveal spread past the pressed tile.
            Assert.True(board.RevealedTiles > 1);
            Assert.All(Neighbours(blank), n => Assert.NotEqual(TileType.TileDefault, board.GetTile(n).VisibleType));

            // LeftShift flags a closed tile and takes it off the bombs left; again unflags
            Vector2 closed = Cells().First(c => board.GetTile(c).VisibleType == TileType.TileDefault);
            MoveTo((int)closed.X, (int)closed.Y);
            game.Press(Keys.LeftShift);
            Assert.Equal(TileType.TileFlag, board.GetTile(closed).VisibleType);
            // Easy starts with 10 bombs left. A flag lowers this to 9, and removing it returns it
            // to 10.
            Assert.Equal(9, board.BombsRemaining);
            game.Press(Keys.LeftShift);
            Assert.Equal(TileType.TileDefault, board.GetTile(closed).VisibleType);
            Assert.Equal(10, board.BombsRemaining);

            // Holding B highlights the closed neighbours, letting go hides them
            GamePadHelper pad = game.Game.GamePadHelper;
            // Only the current state is set, so B reads as held. Clearing it on the next frame
            // reads as a release.
            pad.currKeyboardState = new KeyboardState(Keys.B);
            game.Step();
            Assert.True(board.GetTile(closed).Highlighted);
            pad.currKeyboardState = new KeyboardState();
            game.Step();
            Assert.False(board.GetTile(closed).Highlighted);

            // B abandons the game, and the wait gives it time to leave the board before the next
            // test drives the game.
            game.Press(PlayerIndex.One, Buttons.B);
            game.Wait(1.5f);
        }

        [Fact]
        public void RevealingANumberWithItsFlagsClearsTheRestAndAWrongFlagExplodes()
        {
            StartEasyGame();
            GameBoard board = game.Board;

            // A number with at least one safe closed neighbour, shown
            Vector2 number = Cells().First(c => !IsBomb(c) && board.GetTile(c).Type != TileType.TileBlank
                && Neighbours(c).Any(n => !IsBomb(n) && board.GetTile(n).Type != TileType.TileBlank));
            // Revealing the number and placing its flags through the board leaves the Space press
            // as the only player input. With the flag count matching the number, that press opens
            // every safe neighbour.
            board.RevealTile(number, 0);
            foreach (Vector2 bomb in Neighbours(number).Where(IsBomb))
            {
                board.PlaceFlag(bomb);
            }
            MoveTo((int)number.X, (int)number.Y);
            game.Press(Keys.Space);
            Assert.All(Neighbours(number).Where(n => !IsBomb(n)),
                n => Assert.NotEqual(TileType.TileDefault, board.GetTile(n).VisibleType));
            Assert.Equal(GameState.SoloEasy, game.State);

            // Flags in the wrong place: the number's bomb goes off and the game is lost
            StartEasyGame();
            board = game.Board;
            // A TileOne has exactly one bomb neighbour, so a single flag on a safe neighbour
            // matches the count. The chord then opens the unflagged bomb.
            number = Cells().First(c => !IsBomb(c) && board.GetTile(c).Type == TileType.TileOne
                && Neighbours(c).Any(n => !IsBomb(n) && board.GetTile(n).Type != TileType.TileBlank));
            Vector2 bombNext = Neighbours(number).First(IsBomb);
            board.RevealTile(number, 0);
            board.PlaceFlag(Neighbours(number).First(n => !IsBomb(n) && board.GetTile(n).VisibleType == TileType.TileDefault));
            MoveTo((int)number.X, (int)number.Y);
            game.Press(Keys.Space);
            Assert.Equal(TileType.TileBombWrong, board.GetTile(bombNext).VisibleType);
            // The test expects 10 bombs minus the misplaced flag minus the exploded bomb, which is
            // 8.
            Assert.Equal(8, board.BombsRemaining);
            Assert.False(game.Menu.Players[0].IsAlive);

            // A copy taken before the loss, so the test can show that a lost game leaves the high
            // scores unchanged.
            List<float> before = new List<float>(game.Game.SaveDataManager.GetSoloHighScores(SoloModeDifficulty.EASY));
            game.Wait(3.5f);
            Assert.Equal(GameState.SoloEnd, game.State);
            Assert.Equal(before, game.Game.SaveDataManager.GetSoloHighScores(SoloModeDifficulty.EASY));
        }

        [Fact]
        public void ClearingTheBoardWinsAndSavesTheBestTimeThenPlaysAgain()
        {
            StartEasyGame();
            GameBoard board = game.Board;

            // Open all but the last safe tiles through the board, numbers first
            List<Vector2> safe = Cells().Where(c => !IsBomb(c)).OrderBy(c => board.GetTile(c).Type == TileType.TileBlank).ToList();
            // OrderBy puts false before true, so numbered tiles come before blanks. Blanks are
            // never revealed here.
            foreach (Vector2 cell in safe)
            {
                // The count is taken again on every pass and stops with one closed safe tile left,
                // so the winning reveal comes from the player's own Space press.
                if (safe.Count(c => board.GetTile(c).VisibleType == TileType.TileDefault) <= 1)
                    break;
                if (board.GetTile(cell).Type != TileType.TileBlank)
                    board.RevealTile(cell, 0);
            }
            game.Wait(1f);

            // ... and the rest through the player's own moves
            while (!board.GameWin)
            {
                // A blank pressed here can open several tiles at once, so the loop asks for the
                // first closed safe tile again each round until GameWin is set.
                Vector2 next = safe.First(c => board.GetTile(c).VisibleType == TileType.TileDefault);
                MoveTo((int)next.X, (int)next.Y);
                game.Press(Keys.Space);
            }
            Assert.True(game.Menu.Players[0].IsAlive);

            game.Wait(3.5f);
            Assert.Equal(GameState.SoloEnd, game.State);
            float time = GameManager.GameStateData.TimePassed;
            Assert.True(time > 0);
            List<float> best = game.Game.SaveDataManager.GetSoloHighScores(SoloModeDifficulty.EASY);
            // The Easy high-score list holds five entries, and the new time must be one of them.
            Assert.Equal(5, best.Count);
            Assert.Contains(time, best);

            // Saved on the storage device, where the next run loads it from
            using (FileStream stream = File.OpenRead(Path.Combine(GameFixture.SaveRoot, "XNAMinesweeper", "minesavegame.sav")))
            {
                // Reading the XML save file under the fixture's SaveRoot shows the score was
                // written to storage, not only kept in memory.
                SaveGameData saved = (SaveGameData)new XmlSerializer(typeof(SaveGameData)).Deserialize(stream);
                Assert.Contains(time, saved.EasyScores);
            }

            // A plays again
            game.Press(PlayerIndex.One, Buttons.A);
            // A on the end screen starts another game of the same difficulty, which B and the wait
            // then abandon.
            Assert.Equal(GameState.SoloEasy, game.State);
            game.Press(PlayerIndex.One, Buttons.B);
            game.Wait(1.5f);
        }

        [Fact]
        public void AnExplosionBurstShowsAgesOutAndIsClearedByReset()
        {
            GraphicsDevice device = game.Game.GraphicsDevice;
            ExplosionParticleSystem explosion = new ExplosionParticleSystem(game.Game, 1);
            // A 200 by 200 target, with the bursts placed at its centre, (100, 100).
            RenderTarget2D target = new RenderTarget2D(device, 200, 200);
            Color[] pixels = new Color[200 * 200];

            // Draws the particles onto a transparent-cleared target and counts the pixels with
            // non-zero alpha, so any drawn particle makes the result positive.
            System.Func<int> lit = () =>
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                explosion.Render(Color.White);
                device.SetRenderTarget(null);
                target.GetData(pixels);
                return pixels.Count(p => p.A > 0);
            };

            explosion.AddParticles(new Vector2(100, 100));
            // The second GameTime argument is the elapsed time. At 0.1 seconds the new burst is
            // still visible.
            explosion.Update(new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.1)));
            Assert.True(lit() > 0);

            // Another full second of elapsed time ages every particle out, leaving nothing drawn.
            explosion.Update(new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(1)));
            Assert.Equal(0, lit());

            explosion.AddParticles(new Vector2(100, 100));
            explosion.Update(new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.1)));
            // Reset removes the live particles, so the same 0.1-second burst that was visible
            // before now draws nothing.
            explosion.Reset();
            Assert.Equal(0, lit());
        }
    }
}
