using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace XNA_Minesweeper.Menus
{
    /// <summary>
    /// The solo menu: Easy, Medium or Hard, with the board size and the best time of the
    /// chosen difficulty. The game is played by the gamer signed in at the choosing controller.
    /// </summary>
    public class SoloMenu : ChoiceMenu
    {
        public enum SoloMenuSelection
        {
            EasySweeper,
            MediumSweeper,
            HardSweeper
        }

        private static readonly SoloModeDifficulty[] difficulties =
            { SoloModeDifficulty.EASY, SoloModeDifficulty.MEDIUM, SoloModeDifficulty.HARD };
        private static readonly int[,] sizes =
        {
            { SoloGameplay.easyWidth, SoloGameplay.easyHeight, SoloGameplay.easyBombs },
            { SoloGameplay.mediumWidth, SoloGameplay.mediumHeight, SoloGameplay.mediumBombs },
            { SoloGameplay.hardWidth, SoloGameplay.hardHeight, SoloGameplay.hardBombs },
        };

        private Game1 game;

        public SoloMenu(GraphicsDeviceManager gdm, Game1 game, MenuRenderer mr, SoloMenuSelection selection)
            : base(gdm, mr, (int)selection, "-SOLO-",
                new string[] { "EASY", "MEDIUM", "HARD" },
                new GameState[] { GameState.SoloEasy, GameState.SoloMedium, GameState.SoloHard },
                6, 2)
        {
            this.game = game;
            Show();
        }

        protected override void WriteDetails()
        {
            WriteCentered(8, sizes[selection, 0] + "X" + sizes[selection, 1] + "  " + sizes[selection, 2] + " BOMBS");

            List<float> bestScores = game.SaveDataManager.GetSoloHighScores(difficulties[selection]);
            if (bestScores.Count > 0)
            {
                WriteCentered(9, "BEST " + String.Format("{0,6:0.00}", bestScores[0]) + " SECONDS");
            }

            WriteSelectAndBack();
        }

        protected override bool CanPick(int controller)
        {
            if (Guide.IsVisible)
            {
                return false;
            }

            if (!IsControllerSignedIn((PlayerIndex)controller))
            {
                Guide.ShowSignIn(1, false);
            }

            return IsControllerSignedIn((PlayerIndex)controller);
        }

        /// <summary>
        /// The current difficulty (GameManager keeps it to show it again next time)
        /// </summary>
        public SoloMenuSelection Selection
        {
            get { return (SoloMenuSelection)selection; }
        }
    }
}
