using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace XNA_Minesweeper.Menus
{
    /// <summary>
    /// The main menu: a row of choice tiles on the menu board (Solo, Multiplayer,
    /// Tutorial, Credits, Quit).  Left/Right choose, Start/A picks.
    /// </summary>
    public class MainMenu : MenuBase
    {
        public enum MainMenuSelection
        {
            Solo,
            Multiplayer,
            Tutorial,
            Credits,
            Quit
        }

        private static readonly string[] names =
            { "SOLO", "MULTIPLAYER", "TUTORIAL", "CREDITS", "QUIT" };
        private static readonly string[] descriptions =
            { "PLAY ON YOUR OWN", "2 TO 4 PLAYERS", "HOW TO PLAY", "WHO MADE THE GAME", "LEAVE THE GAME" };
        private static readonly GameState[] states =
            { GameState.SoloMenu, GameState.MultiMenu, GameState.Tutorial, GameState.CreditsMenu, GameState.Quit };

        private MenuRenderer menuRenderer;
        private int[,] mainFrame = new int[12, 28];
        private MainMenuSelection selection;
        private Song bgCreditsMusic;

        public MainMenu(GraphicsDeviceManager gdm, MenuRenderer mr, MainMenuSelection selection,
            Song bgMenuMusic, Song bgCreditsMusic)
            : base(gdm)
        {
            menuRenderer = mr;
            this.selection = selection;
            this.bgCreditsMusic = bgCreditsMusic;

            // Back from the credits: the menu song again
            if (selection == MainMenuSelection.Credits)
            {
                MediaPlayer.Play(bgMenuMusic);
            }

            menuRenderer.DrawArrow = true;
            BuildFrame();
            menuRenderer.LoadNextFrame(mainFrame);
        }

        private void BuildFrame()
        {
            Array.Clear(mainFrame, 0, mainFrame.Length);
            WriteCentered(1, "-MAIN MENU-");

            // Five blocks of 4x3 tiles; the chosen one in its menu colour, pulsing
            int count = names.Length;
            int width = 4;
            int gap = 1;
            int left = (28 - (count * width + (count - 1) * gap)) / 2;
            int code = 2 + (int)selection % 4;
            for (int i = 0; i < count; i++)
            {
                for (int y = 3; y <= 5; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        mainFrame[y, left + i * (width + gap) + x] = (i == (int)selection) ? code : 1;
                    }
                }
            }
            menuRenderer.SelectedTile = code;

            WriteCentered(7, names[(int)selection]);
            WriteCentered(8, descriptions[(int)selection]);

            mainFrame[11, 10] = -1;
            MenuRenderer.WriteTextToDisplay(mainFrame, 12, 11, "SELECT");
        }

        private void WriteCentered(int row, string text)
        {
            MenuRenderer.WriteTextToDisplay(mainFrame, (28 - text.Length) / 2, row, text);
        }

        private void Move(int step)
        {
            int count = names.Length;
            selection = (MainMenuSelection)(((int)selection + step + count) % count);
            menuMove.Play();
            BuildFrame();
            menuRenderer.LoadNextFrame(mainFrame, true);
        }

        public override bool Update(GameTime gameTime)
        {
            int id = GetStartTriggered();
            if (id >= 0)
            {
                menuSelect.Play();
                if (selection == MainMenuSelection.Credits)
                {
                    MediaPlayer.Play(bgCreditsMusic);
                }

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
        /// The current choice (GameManager keeps it to show it again next time)
        /// </summary>
        public MainMenuSelection Selection
        {
            get { return selection; }
        }
    }
}
