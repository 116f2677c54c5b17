using System;
using System.IO;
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
        public static readonly string SaveRoot = Path.Combine(Path.GetTempPath(), "minesweeper-tests-" + Environment.ProcessId);
        TimeSpan total;

        public GameFixture()
        {
            StorageDevice.RootPath = SaveRoot;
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

        // One frame of the game's own update and render, with the input states as the test set them.
        public void Step(float seconds = 1f / 60f)
        {
            TimeSpan elapsed = TimeSpan.FromSeconds(seconds);
            total += elapsed;
            GameTime time = new GameTime(total, elapsed);
            Manager.Update(time);
            Manager.Render();
        }

        public void Wait(float seconds)
        {
            for (float t = 0; t < seconds; t += 0.1f)
            {
                Step(0.1f);
            }
        }

        public void Press(params Keys[] keys)
        {
            GamePadHelper pad = Game.GamePadHelper;
            pad.prevKeyboardState = new KeyboardState();
            pad.currKeyboardState = new KeyboardState(keys);
            Step();
            pad.prevKeyboardState = pad.currKeyboardState;
            pad.currKeyboardState = new KeyboardState();
            Step();
        }

        public void Press(PlayerIndex player, Buttons button)
        {
            GamePadHelper pad = Game.GamePadHelper;
            pad.LastGamePadState[(int)player] = new GamePadState();
            pad.CurrGamePadState[(int)player] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button);
            Step();
            pad.LastGamePadState[(int)player] = pad.CurrGamePadState[(int)player];
            pad.CurrGamePadState[(int)player] = new GamePadState();
            Step();
        }
    }
}
