using System;
using Microsoft.Xna.Framework;

namespace XNA_Minesweeper.Menus
{
    /// <summary>
    /// The multiplayer menu: Team (co-op), Gems, Survivor and Zones, each leading to
    /// its lobby.  Left/Right choose, Start/A opens the lobby, Back returns.
    /// </summary>
    public class MultiMenu : MenuBase
    {
        public enum MultiMenuSelection
        {
            CoOp,
            Gem,
            Survivor,
            Zones
        }

        private static readonly string[] names = { "TEAM", "GEMS", "SURVIVOR", "ZONES" };
        private static readonly string[] descriptions =
            { "CLEAR ONE BOARD TOGETHER", "FIND THE MOST BOMBS", "LAST PLAYER ALIVE WINS", "CLAIM THE MOST TILES" };
        private static readonly GameState[] states =
            { GameState.CoOpMenu, GameState.GemMenu, GameState.SurvivorMenu, GameState.ZonesMenu };

        private MenuRenderer menuRenderer;
        private int[,] multiFrame = new int[12, 28];
        private MultiMenuSelection selection;

        public MultiMenu(GraphicsDeviceManager gdm, MenuRenderer mr, MultiMenuSelection selection)
            : base(gdm)
        {
            menuRenderer = mr;
            this.selection = selection;

            menuRenderer.DrawArrow = true;
            BuildFrame();
            menuRenderer.LoadNextFrame(multiFrame);
        }

        private void BuildFrame()
        {
            Array.Clear(multiFrame, 0, multiFrame.Length);
            WriteCentered(1, "-MULTIPLAYER-");

            // Four blocks of 5x3 tiles, one menu colour each; the chosen one pulses
            int count = names.Length;
            int width = 5;
            int gap = 2;
            int left = (28 - (count * width + (count - 1) * gap)) / 2;
            for (int i = 0; i < count; i++)
            {
                for (int y = 3; y <= 5; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        multiFrame[y, left + i * (width + gap) + x] = (i == (int)selection) ? 2 + i : 1;
                    }
                }
            }
            menuRenderer.SelectedTile = 2 + (int)selection;

            WriteCentered(7, names[(int)selection]);
            WriteCentered(8, descriptions[(int)selection]);
            WriteCentered(9, "2 TO 4 PLAYERS");

            multiFrame[11, 5] = -1;
            MenuRenderer.WriteTextToDisplay(multiFrame, 7, 11, "SELECT");
            multiFrame[11, 16] = -2;
            MenuRenderer.WriteTextToDisplay(multiFrame, 18, 11, "BACK");
        }

        private void WriteCentered(int row, string text)
        {
            MenuRenderer.WriteTextToDisplay(multiFrame, (28 - text.Length) / 2, row, text);
        }

        private void Move(int step)
        {
            int count = names.Length;
            selection = (MultiMenuSelection)(((int)selection + step + count) % count);
            menuMove.Play();
            BuildFrame();
            menuRenderer.LoadNextFrame(multiFrame, true);
        }

        public override bool Update(GameTime gameTime)
        {
            if (CheckQuitTriggered())
            {
                menuBack.Play();
                GameManager.GameStateData.GameState = GameState.MainMenu;
                return false;
            }

            // The lobby puts the gamer signed in at this controller in first
            int id = GetStartTriggered();
            if (id >= 0)
            {
                menuSelect.Play();
                GameManager.GameStateData.TriggeredBy = id;
                GameManager.GameStateData.GameState = states[(int)selection];
                return false;
            }

            if (IsLeftTriggered())
            {
                Move(-1);
            }
            else if (IsRightTriggered())
            {
                Move(1);
            }

            base.Update(gameTime);
            menuRenderer.Update((float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000);

            return true;
        }

        public override void Render()
        {
            spriteBatch.Begin();
            menuRenderer.Draw(spriteBatch);
            spriteBatch.End();

            base.Render();
        }

        /// <summary>
        /// The current mode (GameManager keeps it to show it again next time)
        /// </summary>
        public MultiMenuSelection Selection
        {
            get { return selection; }
        }
    }
}
