using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;
using XNA_Minesweeper;
using XNA_Minesweeper.Menus;

namespace XNA_Minesweeper.Tests
{
    // Game1 is a singleton that needs a GraphicsDevice: every test shares one initialised game.
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    public class GameFixture
    {
        /// <summary>
        /// The process id keeps the save folders of concurrent test runs apart.
        /// </summary>
        public static readonly string SaveRoot = Path.Combine(Path.GetTempPath(), "minesweeper-tests-" + Environment.ProcessId);
        TimeSpan total;

        public GameFixture()
        {
            // This is set before the first frame, so anything the game loads or saves goes to the
            // temporary folder.
            StorageDevice.RootPath = SaveRoot;
            // The first frame creates Game1.Instance, which every property below reads.
            Game.RunOneFrame();
        }

        public Game1 Game
        {
            get { return Game1.Instance; }
        }

        public GameManager Manager
        {
            get { return Game.GameManager; }
        }

        public MenuBase Menu
        {
            get { return Manager.CurrentMenu; }
        }

        public GameState State
        {
            get { return Manager.CurrentGameState; }
        }

        public GameBoard Board
        {
            get
            {
                SoloGameplay solo = Menu as SoloGameplay;
                // This throws InvalidCastException when the current menu is neither solo nor
                // online gameplay.
                return (solo != null) ? solo.GameBoard : ((BaseOnlineGameplay)Menu).GameBoard;
            }
        }

        // A private field of the game's own objects
        public static object Field(object owner, string name)
        {
            // Only fields declared on the runtime type itself are found. A wrong name gives null
            // from GetField, and so a NullReferenceException.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        // One frame of the game's own update and render, with the input states as the test set them.
        // Returns false when the game asks to quit.
        public bool Step(float seconds = 1f / 60f)
        {
            TimeSpan elapsed = TimeSpan.FromSeconds(seconds);
            // Total time accumulates across steps so the GameTime the game sees keeps moving
            // forward.
            total += elapsed;
            GameTime time = new GameTime(total, elapsed);

            // The frame start of the game loop (sounds that have ended are freed, a held A waits for its
            // release), keeping the test's input states
            GamePadHelper pad = Game.GamePadHelper;
            // pad.Update reads the real devices and would overwrite the states a test set. They
            // are saved here, with the arrays cloned because they are updated in place.
            KeyboardState prevKeyboard = pad.prevKeyboardState;
            KeyboardState keyboard = pad.currKeyboardState;
            GamePadState[] last = (GamePadState[])pad.LastGamePadState.Clone();
            GamePadState[] curr = (GamePadState[])pad.CurrGamePadState.Clone();
            FrameworkDispatcher.Update();
            pad.Update(time);
            pad.prevKeyboardState = prevKeyboard;
            pad.currKeyboardState = keyboard;
            // 4 is the number of controller slots.
            Array.Copy(last, pad.LastGamePadState, 4);
            Array.Copy(curr, pad.CurrGamePadState, 4);

            bool running = Manager.Update(time);
            Manager.Render();
            return running;
        }

        // Back to a fresh start screen, then through it (Enter) to the main menu.
        public void Home()
        {
            if (Menu is BaseOnlineGameplay)
            {
                ((BaseOnlineGameplay)Menu).Dispose();
            }
            Manager.GoToLobby(GameState.StartMenu);
            // Three seconds carries the start screen past its logo to the title.
            Wait(3f);
            Press(Keys.Enter);
            Assert.Equal(GameState.MainMenu, State);
        }

        // Right until the menu's selection is the one wanted.
        public void Choose(Func<int> selection, int wanted)
        {
            // At most eight presses, so an unreachable selection fails the assertion instead of
            // looping forever.
            for (int i = 0; i < 8 && selection() != wanted; i++)
            {
                Press(Keys.Right);
            }
            Assert.Equal(wanted, selection());
        }

        // Keys held down for some frames, then released.
        public void Hold(Keys key, int frames)
        {
            GamePadHelper pad = Game.GamePadHelper;
            for (int i = 0; i < frames; i++)
            {
                pad.prevKeyboardState = pad.currKeyboardState;
                pad.currKeyboardState = new KeyboardState(key);
                Step();
            }
            pad.prevKeyboardState = pad.currKeyboardState;
            pad.currKeyboardState = new KeyboardState();
            Step();
        }

        public void Wait(float seconds)
        {
            // This runs in 0.1 s steps. Float accumulation can add one step beyond the exact
            // count.
            for (float t = 0; t < seconds; t += 0.1f)
            {
                Step(0.1f);
            }
        }

        // Returns false when the press made the game ask to quit.
        public bool Press(params Keys[] keys)
        {
            GamePadHelper pad = Game.GamePadHelper;
            // An empty previous state and a held current state make a fresh press. The second step
            // releases the keys, so the next press is a new edge.
            pad.prevKeyboardState = new KeyboardState();
            pad.currKeyboardState = new KeyboardState(keys);
            bool running = Step();
            pad.prevKeyboardState = pad.currKeyboardState;
            pad.currKeyboardState = new KeyboardState();
            Step();
            return running;
        }

        public void Press(PlayerIndex player, Buttons button)
        {
            GamePadHelper pad = Game.GamePadHelper;
            // Same press-then-release pattern as the keyboard press, for one controller only.
            pad.LastGamePadState[(int)player] = new GamePadState();
            pad.CurrGamePadState[(int)player] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button);
            Step();
            pad.LastGamePadState[(int)player] = pad.CurrGamePadState[(int)player];
            pad.CurrGamePadState[(int)player] = new GamePadState();
            Step();
        }
    }
}
