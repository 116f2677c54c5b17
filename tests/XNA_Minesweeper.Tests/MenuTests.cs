/*
 * Tests the start, main, solo and tutorial menus by driving the shared game fixture with key
 * presses, controller buttons and timed frames, then checking the resulting GameState, the menu
 * selection, the board, the saved times and the music. Every test runs against the one game held
 * by the "Game" collection, so each begins by returning to a known screen (GoToLobby or Home)
 * rather than relying on what an earlier test left. The first test also writes and then deletes a
 * save file in the fixture's save folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using XNA_Minesweeper.Menus;

namespace XNA_Minesweeper.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        /// <summary>
        /// Shared across the collection, so menu state, selections and signed-in gamers carry over
        /// from test to test.
        /// </summary>
        readonly GameFixture game;

        public MenuTests(GameFixture game)
        {
            this.game = game;
        }

        // The menu board's cells on screen, or those of the frame it is turning to
        int[,] Display(string name)
        {
            // Reads private state by reflection, first the manager's menuRenderer and then the
            // named array on it; the cast throws if the field is not an int[,].
            return (int[,])GameFixture.Field(GameFixture.Field(game.Manager, "menuRenderer"), name);
        }

        [Fact]
        public void StartShowsLogoThenTitleSignsInAndLoadsSavedTimes()
        {
            // Best times saved by an earlier run, in the storage device's folder
            string folder = Path.Combine(GameFixture.SaveRoot, "XNAMinesweeper");
            // The file has to exist before the title screen's Enter, because the 12.5 asserted
            // after sign-in can only come from it.
            Directory.CreateDirectory(folder);
            SaveGameData saved = new SaveGameData();
            // Five times per difficulty; only the first, 12.5, is checked later.
            saved.EasyScores = new List<float> { 12.5f, 20f, 999.99f, 999.99f, 999.99f };
            saved.MediumScores = new List<float>(saved.EasyScores);
            saved.HardScores = new List<float>(saved.EasyScores);
            using (FileStream stream = File.Create(Path.Combine(folder, "minesavegame.sav")))
            {
                new XmlSerializer(typeof(SaveGameData)).Serialize(stream, saved);
            }

            game.Manager.GoToLobby(GameState.StartMenu);
            Assert.True(((StartMenu)game.Menu).IsAtLogoScreen);
            game.Press(Keys.Enter);
            // Enter during the logo changes nothing, so the state is still StartMenu.
            Assert.Equal(GameState.StartMenu, game.State);

            // Three seconds of frames carry the start menu past its logo, so the next Enter
            // reaches the title's sign-in.
            game.Wait(3f);
            Assert.False(((StartMenu)game.Menu).IsAtLogoScreen);
            game.Press(Keys.Enter);

            Assert.Equal(GameState.MainMenu, game.State);
            Assert.Equal(PlayerIndex.One, Gamer.SignedInGamers[PlayerIndex.One].PlayerIndex);
            Assert.Equal(12.5f, game.Game.SaveDataManager.GetSoloHighScores(SoloModeDifficulty.EASY)[0]);

            // A save file cut short is not read, and not left open either
            string file = Path.Combine(folder, "minesavegame.sav");
            // A bare opening tag is not a complete XML document, so deserializing it fails.
            File.WriteAllText(file, "<SaveGameData>");
            game.Home();
            // Opening with FileShare.None throws if the game still holds the file, so this empty
            // block is itself the assertion.
            using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            // Removed so later tests in the collection do not load these times.
            File.Delete(file);
        }
        [Fact]
        public void MainMenuChoicesReachTheirScreensAndQuitEndsTheGame()
        {
            game.Home();
            MainMenu.MainMenuSelection[] choices =
                { MainMenu.MainMenuSelection.Solo, MainMenu.MainMenuSelection.Multiplayer,
                  MainMenu.MainMenuSelection.Tutorial, MainMenu.MainMenuSelection.Credits };
            GameState[] screens = { GameState.SoloMenu, GameState.MultiMenu, GameState.Tutorial, GameState.CreditsMenu };

            for (int i = 0; i < choices.Length; i++)
            {
                // The selection is read through a lambda, so Choose sees its current value each
                // time rather than a copy taken once.
                game.Choose(() => (int)((MainMenu)game.Menu).Selection, (int)choices[i]);
                game.Press(Keys.Enter);
                Assert.Equal(screens[i], game.State);

                // Back returns to the main menu with the same choice selected
                game.Press(Keys.Escape);
                Assert.Equal(GameState.MainMenu, game.State);
                Assert.Equal(choices[i], ((MainMenu)game.Menu).Selection);
            }

            // The loop ends on Credits, so one Left from there is expected to land on Tutorial.
            game.Press(Keys.Left);
            Assert.Equal(MainMenu.MainMenuSelection.Tutorial, ((MainMenu)game.Menu).Selection);

            game.Choose(() => (int)((MainMenu)game.Menu).Selection, (int)MainMenu.MainMenuSelection.Quit);
            // Press is expected to report false once Quit ends the game.
            Assert.False(game.Press(Keys.Enter));
            Assert.Equal(GameState.Quit, game.State);
        }

        [Fact]
        public void SoloMenuStartsEachDifficultyAtItsSizeAndRemembersIt()
        {
            game.Home();
            game.Choose(() => (int)((MainMenu)game.Menu).Selection, (int)MainMenu.MainMenuSelection.Solo);
            game.Press(Keys.Enter);

            // One long frame finishes the menu board's turn to the new screen
            game.Step(1f);
            // After one 1 s frame the renderer's on-screen cells match the target frame, so the
            // turn to the solo screen has finished.
            Assert.Equal(Display("nextTileDisplay"), Display("tileDisplay"));

            SoloMenu.SoloMenuSelection[] choices =
                { SoloMenu.SoloMenuSelection.EasySweeper, SoloMenu.SoloMenuSelection.MediumSweeper, SoloMenu.SoloMenuSelection.HardSweeper };
            GameState[] games = { GameState.SoloEasy, GameState.SoloMedium, GameState.SoloHard };
            // Rows of width, height and bomb count, e.g. easy is 9 by 9 with 10 bombs.
            int[,] sizes = { { 9, 9, 10 }, { 16, 16, 40 }, { 30, 16, 99 } };

            for (int i = 0; i < choices.Length; i++)
            {
                Assert.Equal(GameState.SoloMenu, game.State);
                game.Choose(() => (int)((SoloMenu)game.Menu).Selection, (int)choices[i]);
                // Controller A on player one starts the game just as Enter selects in the main
                // menu.
                game.Press(PlayerIndex.One, Buttons.A);

                Assert.Equal(games[i], game.State);
                Assert.Equal(sizes[i, 0], game.Board.Width);
                Assert.Equal(sizes[i, 1], game.Board.Height);
                Assert.Equal(sizes[i, 2], game.Board.BombsRemaining);

                // B on the controller abandons: game over, then Back to the solo menu
                game.Press(PlayerIndex.One, Buttons.B);
                // The abandoned game needs 1.5 s of frames before the state moves to SoloEnd.
                game.Wait(1.5f);
                Assert.Equal(GameState.SoloEnd, game.State);
                Assert.False(game.Menu.Players[0].IsAlive);
                game.Press(Keys.Escape);
                Assert.Equal(GameState.SoloMenu, game.State);
                Assert.Equal(choices[i], ((SoloMenu)game.Menu).Selection);
                // Assert.Same checks reference equality: the manager's own menu music object must
                // be the queue's active song again.
                Assert.Same(GameFixture.Field(game.Manager, "bgMenuMusic"), MediaPlayer.Queue.ActiveSong);
            }

            game.Press(Keys.Escape);
            Assert.Equal(GameState.MainMenu, game.State);
        }

        [Fact]
        public void TutorialTurnsItsPagesAndBackReturns()
        {
            game.Home();
            game.Choose(() => (int)((MainMenu)game.Menu).Selection, (int)MainMenu.MainMenuSelection.Tutorial);
            game.Press(Keys.Enter);
            Assert.Equal(GameState.Tutorial, game.State);

            TutorialMenu tutorial = (TutorialMenu)game.Menu;
            // The first page is recorded so that Right and then Left can be shown to return to it.
            TutorialMenu.TutorialMenuSelection first = tutorial.Selection;
            game.Press(Keys.Right);
            Assert.NotEqual(first, tutorial.Selection);
            game.Press(Keys.Left);
            Assert.Equal(first, tutorial.Selection);

            game.Press(Keys.Escape);
            Assert.Equal(GameState.MainMenu, game.State);
        }
    }
}
