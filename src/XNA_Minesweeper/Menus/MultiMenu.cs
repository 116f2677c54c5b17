using Microsoft.Xna.Framework;

namespace XNA_Minesweeper.Menus
{
    /// <summary>
    /// The multiplayer menu: Team (co-op), Gems, Survivor and Zones, each leading to its lobby,
    /// where the gamer signed in at the choosing controller is put in first.
    /// </summary>
    public class MultiMenu : ChoiceMenu
    {
        public enum MultiMenuSelection
        {
            CoOp,
            Gem,
            Survivor,
            Zones
        }

        private static readonly string[] descriptions =
            { "CLEAR ONE BOARD TOGETHER", "FIND THE MOST BOMBS", "LAST PLAYER ALIVE WINS", "CLAIM THE MOST TILES" };

        public MultiMenu(GraphicsDeviceManager gdm, MenuRenderer mr, MultiMenuSelection selection)
            : base(gdm, mr, (int)selection, "-MULTIPLAYER-",
                new string[] { "TEAM", "GEMS", "SURVIVOR", "ZONES" },
                new GameState[] { GameState.CoOpMenu, GameState.GemMenu, GameState.SurvivorMenu, GameState.ZonesMenu },
                5, 2)
        {
            Show();
        }

        protected override void WriteDetails()
        {
            WriteCentered(8, descriptions[selection]);
            WriteCentered(9, "2 TO 4 PLAYERS");
            WriteSelectAndBack();
        }

        /// <summary>
        /// The current mode (GameManager keeps it to show it again next time)
        /// </summary>
        public MultiMenuSelection Selection
        {
            get { return (MultiMenuSelection)selection; }
        }
    }
}
