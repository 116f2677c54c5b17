using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace XNA_Minesweeper.Menus
{
    /// <summary>
    /// The solo menu: Easy, Medium or Hard, with the board size and the best
    /// time of the chosen difficulty.  Left/Right choose, Start/A plays, Back returns.
    /// </summary>
    public class SoloMenu : MenuBase
    {
        public enum SoloMenuSelection
        {
            EasySweeper,
            MediumSweeper,
            HardSweeper
        }

        private static readonly string[] names = { "EASY", "MEDIUM", "HARD" };
        private static readonly GameState[] states =
            { GameState.SoloEasy, GameState.SoloMedium, GameState.SoloHard };
        private static readonly SoloModeDifficulty[] difficulties =
            { SoloModeDifficulty.EASY, SoloModeDifficulty.MEDIUM, SoloModeDifficulty.HARD };

        private Game1 game;
        private MenuRenderer menuRenderer;
        private int[,] soloFrame = new int[12, 28];
        private SoloMenuSelection selection;

        public SoloMenu(GraphicsDeviceManager gdm, Game1 game, MenuRenderer mr, SoloMenuSelection selection)
            : base(gdm)
        {
            this.game = game;
            menuRenderer = mr;
            this.selection = selection;

            menuRenderer.DrawArrow = true;
            BuildFrame();
            menuRenderer.LoadNextFrame(soloFrame);
        }

        private void BuildFrame()
        {
            Array.Clear(soloFrame, 0, soloFrame.Length);
            WriteCentered(1, "-SOLO-");

            // Three blocks of 6x3 tiles; the chosen one in its menu colour, pulsing
            int count = names.Length;
            int width = 6;
            int gap = 2;
            int left = (28 - (count * width + (count - 1) * gap)) / 2;
            int code = 2 + (int)selection;
            for (int i = 0; i < count; i++)
            {
                for (int y = 3; y <= 5; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        soloFrame[y, left + i * (width + gap) + x] = (i == (int)selection) ? code : 1;
                    }
                }
            }
            menuRenderer.SelectedTile = code;

            int boardWidth, boardHeight, bombs;
            switch (selection)
            {
                case SoloMenuSelection.EasySweeper:
                    boardWidth = SoloGameplay.easyWidth;
                    boardHeight = SoloGameplay.easyHeight;
                    bombs = SoloGameplay.easyBombs;
                    break;
                case SoloMenuSelection.MediumSweeper:
                    boardWidth = SoloGameplay.mediumWidth;
                    boardHeight = SoloGameplay.mediumHeight;
                    bombs = SoloGameplay.mediumBombs;
                    break;
                default:
                    boardWidth = SoloGameplay.hardWidth;
                    boardHeight = SoloGameplay.hardHeight;
                    bombs = SoloGameplay.hardBombs;
                    break;
            }

            WriteCentered(7, names[(int)selection]);
            WriteCentered(8, boardWidth + "X" + boardHeight + "  " + bombs + " BOMBS");

            List<float> bestScores = game.SaveDataManager.GetSoloHighScores(difficulties[(int)selection]);
            if (bestScores.Count > 0)
            {
                WriteCentered(9, "BEST " + String.Format("{0,6:0.00}", bestScores[0]) + " SECONDS");
            }

            soloFrame[11, 5] = -1;
            MenuRenderer.WriteTextToDisplay(soloFrame, 7, 11, "SELECT");
            soloFrame[11, 16] = -2;
            MenuRenderer.WriteTextToDisplay(soloFrame, 18, 11, "BACK");
        }

        private void WriteCentered(int row, string text)
        {
            MenuRenderer.WriteTextToDisplay(soloFrame, (28 - text.Length) / 2, row, text);
        }

        private void Move(int step)
        {
            int count = names.Length;
            selection = (SoloMenuSelection)(((int)selection + step + count) % count);
            menuMove.Play();
            BuildFrame();
            menuRenderer.LoadNextFrame(soloFrame, true);
        }

        public override bool Update(GameTime gameTime)
        {
            if (CheckQuitTriggered())
            {
                menuBack.Play();
                GameManager.GameStateData.GameState = GameState.MainMenu;
                return false;
            }

            int id = GetStartTriggered();
            if (id >= 0 && !Guide.IsVisible)
            {
                // The game is played by the gamer signed in at that controller
                if (!IsControllerSignedIn((PlayerIndex)id))
                {
                    Guide.ShowSignIn(1, false);
                }

                if (IsControllerSignedIn((PlayerIndex)id))
                {
                    menuSelect.Play();
                    GameManager.GameStateData.TriggeredBy = id;
                    GameManager.GameStateData.GameState = states[(int)selection];
                    return false;
                }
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
        /// The current difficulty (GameManager keeps it to show it again next time)
        /// </summary>
        public SoloMenuSelection Selection
        {
            get { return selection; }
        }
    }
}
