/*
 * Sets up the base choice menu with five blocks 4 wide and 1 apart, each leading to its own game
 * state, and looks after the music around the credits. Picking Credits starts the credits song
 * just before the state changes, and building the menu with Credits as the starting choice puts
 * the menu song back on. Back is turned off, so only SELECT is shown under the description.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace XNA_Minesweeper.Menus
{
    /// <summary>
    /// The main menu: Solo, Multiplayer, Tutorial, Credits and Quit.
    /// </summary>
    public class MainMenu : ChoiceMenu
    {
        public enum MainMenuSelection
        {
            Solo,
            Multiplayer,
            Tutorial,
            Credits,
            Quit
        }

        private static readonly string[] descriptions =
            { "PLAY ON YOUR OWN", "2 TO 4 PLAYERS", "HOW TO PLAY", "WHO MADE THE GAME", "LEAVE THE GAME" };

        private Song bgCreditsMusic;

        public MainMenu(GraphicsDeviceManager gdm, MenuRenderer mr, MainMenuSelection selection,
            Song bgMenuMusic, Song bgCreditsMusic)
            : base(gdm, mr, (int)selection, "-MAIN MENU-",
                new string[] { "SOLO", "MULTIPLAYER", "TUTORIAL", "CREDITS", "QUIT" },
                new GameState[] { GameState.SoloMenu, GameState.MultiMenu, GameState.Tutorial, GameState.CreditsMenu, GameState.Quit },
                4, 1)
        {
            this.bgCreditsMusic = bgCreditsMusic;

            // Back from the credits: the menu song again
            if (selection == MainMenuSelection.Credits)
            {
                MediaPlayer.Play(bgMenuMusic);
            }

            Show();
        }

        protected override void WriteDetails()
        {
            WriteCentered(8, descriptions[selection]);

            // With no BACK, the button tile at column 10 and the six letters at columns 12 to 17
            // span 8 columns, centred in the 28-column row since (28 - 8) / 2 = 10.
            frame[11, 10] = -1;
            MenuRenderer.WriteTextToDisplay(frame, 12, 11, "SELECT");
        }

        protected override bool HasBack
        {
            get { return false; }
        }

        protected override void OnPick()
        {
            // ChoiceMenu.Update calls OnPick before it sets the new game state, so the song
            // changes as Credits is picked.
            if (Selection == MainMenuSelection.Credits)
            {
                MediaPlayer.Play(bgCreditsMusic);
            }
        }

        /// <summary>
        /// The current choice (GameManager keeps it to show it again next time)
        /// </summary>
        public MainMenuSelection Selection
        {
            get { return (MainMenuSelection)selection; }
        }
    }
}
