/*
 * Shows one fixed page of rules for each way to play, picked by the enum value, on a 12-by-28
 * frame handed to the shared MenuRenderer. The constructor builds the first page and loads it.
 * Update checks Back first and leaves for the main menu. Otherwise Left or Right turns the page
 * with wrap-around, rebuilds the whole frame and loads it again. The base class and the renderer
 * are then advanced by the elapsed seconds. Render only draws the renderer's frame between Begin
 * and End.
 */
using System;
using Microsoft.Xna.Framework;

namespace XNA_Minesweeper.Menus
{
    /// <summary>
    /// The tutorial: one page of plain text on the menu board for each way to play.
    /// Left/Right turn the pages, Back returns to the main menu.
    /// </summary>
    public class TutorialMenu : MenuBase
    {
        public enum TutorialMenuSelection
        {
            Solo,
            Team,
            Gems,
            Survivor,
            Zones
        }

        /// <summary>
        /// Indexed by the TutorialMenuSelection value, as pages is, so both arrays must keep the
        /// enum's order and length.
        /// </summary>
        private static readonly string[] titles = { "-SOLO-", "-TEAM-", "-GEMS-", "-SURVIVOR-", "-ZONES-" };

        // Rows 1 to 10 of each page, at most 28 letters each
        private static readonly string[][] pages =
        {
            new string[]
            {
                "OPEN EVERY SAFE TILE TO WIN",
                "BUT A BOMB LOSES. NUMBERS",
                "COUNT THE BOMBS AROUND.",
                "MOVE: STICK DPAD OR ARROWS",
                "OPEN: A OR SPACE",
                "FLAG: X OR LEFT SHIFT",
                "HOLD B KEY: SHOW NEIGHBOURS",
                "OPEN A NUMBER WITH ALL ITS",
                "FLAGS SET TO CLEAR AROUND IT",
                "B BUTTON: GIVE UP",
            },
            new string[]
            {
                "2 TO 4 PLAYERS SHARE ONE",
                "30X16 BOARD WITH 75 BOMBS",
                "EACH WITH A CURSOR.",
                "A BOMB PUTS ITS FINDER OUT.",
                "CLEAR THE BOARD TO WIN. IF",
                "ALL ARE OUT THE TEAM LOSES.",
                "MOVE: STICK DPAD OR ARROWS",
                "OPEN: A    FLAG: X",
                "HOLD B KEY: SHOW NEIGHBOURS",
                "B BUTTON: LEAVE THE GAME",
            },
            new string[]
            {
                "TAKE TURNS OF 15 SECONDS.",
                "BEEPS WARN AS TIME RUNS OUT.",
                "FIND A BOMB TO WIN A GEM",
                "AND KEEP YOUR TURN. A SAFE",
                "TILE PASSES THE TURN ON.",
                "TIMEOUT OPENS A RANDOM TILE.",
                "WHEN ALL BOMBS ARE FOUND",
                "THE MOST GEMS WINS.",
                "MOVE: STICK DPAD OR ARROWS",
                "OPEN: A    B BUTTON: LEAVE",
            },
            new string[]
            {
                "TAKE TURNS OF 15 SECONDS.",
                "EVERYONE HAS 3 LIVES.",
                "EVERY TILE OPENED ENDS THE",
                "TURN. A BOMB COSTS A LIFE.",
                "TIMEOUT OPENS A RANDOM TILE.",
                "NO LIVES LEFT: YOU ARE OUT.",
                "THE LAST PLAYER ALIVE WINS.",
                "",
                "MOVE: STICK DPAD OR ARROWS",
                "OPEN: A    B BUTTON: LEAVE",
            },
            new string[]
            {
                "EVERYONE PLAYS AT ONCE WITH",
                "3 LIVES. A BOMB COSTS ONE.",
                "EVERY TILE YOU OPEN IS YOURS",
                "IN YOUR COLOUR.",
                "THE MOST TILES WINS.",
                "",
                "MOVE: STICK DPAD OR ARROWS",
                "OPEN: A    FLAG: X",
                "HOLD B KEY: SHOW NEIGHBOURS",
                "B BUTTON: LEAVE THE GAME",
            },
        };

        private MenuRenderer menuRenderer;
        /// <summary>
        /// Rebuilt in place on every page turn and handed to the renderer again.
        /// </summary>
        private int[,] pageFrame = new int[12, 28];
        private TutorialMenuSelection selection;

        public TutorialMenu(GraphicsDeviceManager gdm, Game1 game, MenuRenderer mr, TutorialMenuSelection selection)
            : base(gdm)
        {
            menuRenderer = mr;
            this.selection = selection;

            menuRenderer.DrawArrow = true;
            menuRenderer.SelectedTile = -1;
            BuildFrame();
            menuRenderer.LoadNextFrame(pageFrame);
        }

        private void BuildFrame()
        {
            // Pages have lines of different lengths, so without clearing, the end of a longer line
            // on the previous page would stay on screen.
            Array.Clear(pageFrame, 0, pageFrame.Length);

            string title = titles[(int)selection];
            // Centres the title on row 0. For example, "-SURVIVOR-" has 10 letters, so it starts
            // at (28 - 10) / 2 = 9.
            MenuRenderer.WriteTextToDisplay(pageFrame, (28 - title.Length) / 2, 0, title);

            string[] lines = pages[(int)selection];
            for (int i = 0; i < lines.Length; i++)
            {
                // Line i goes to row 1 + i, so the ten lines of a page fill rows 1 to 10 and leave
                // row 11 for BACK and the page number.
                MenuRenderer.WriteTextToDisplay(pageFrame, 0, 1 + i, lines[i]);
            }

            // The same tile code ChoiceMenu.WriteSelectAndBack puts before BACK.
            pageFrame[11, 0] = -2;
            MenuRenderer.WriteTextToDisplay(pageFrame, 2, 11, "BACK");
            // Numbers the pages from 1. For example, "3/5" takes columns 25 to 27, the last three
            // of the row.
            MenuRenderer.WriteTextToDisplay(pageFrame, 25, 11, ((int)selection + 1) + "/" + pages.Length);
        }

        private void Move(int step)
        {
            int count = pages.Length;
            // Adding count keeps the sum from going negative before the modulo. Going back from
            // Solo (0) gives (0 - 1 + 5) % 5 = 4, which is Zones, and going forward from Zones
            // gives (4 + 1 + 5) % 5 = 0.
            selection = (TutorialMenuSelection)(((int)selection + step + count) % count);
            menuMove.Play();
            BuildFrame();
            // Passes true on a page turn, as ChoiceMenu does when the choice moves, while the
            // constructor's first load leaves it out.
            menuRenderer.LoadNextFrame(pageFrame, true);
        }

        public override bool Update(GameTime gameTime)
        {
            // Back is checked before Left/Right, so a frame with both leaves the menu without
            // turning the page.
            if (CheckQuitTriggered())
            {
                menuBack.Play();
                GameManager.GameStateData.GameState = GameState.MainMenu;
                return false;
            }

            // If Left and Right both trigger in the same frame, only Left is acted on.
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
        /// The page shown
        /// </summary>
        public TutorialMenuSelection Selection
        {
            get { return selection; }
        }
    }
}
