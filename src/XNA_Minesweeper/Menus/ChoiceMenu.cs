using System;
using Microsoft.Xna.Framework;

namespace XNA_Minesweeper.Menus
{
    /// <summary>
    /// A menu of choices shown as a row of blocks on the menu board (the main, solo and
    /// multiplayer menus): Left/Right choose, Start/A picks, Back returns to the main menu.
    /// </summary>
    public abstract class ChoiceMenu : MenuBase
    {
        protected MenuRenderer menuRenderer;
        protected int[,] frame = new int[12, 28];
        protected int selection;

        private string title;
        private string[] names;
        private GameState[] states;
        private int blockWidth;
        private int blockGap;

        protected ChoiceMenu(GraphicsDeviceManager gdm, MenuRenderer mr, int selection,
            string title, string[] names, GameState[] states, int blockWidth, int blockGap)
            : base(gdm)
        {
            menuRenderer = mr;
            this.selection = selection;
            this.title = title;
            this.names = names;
            this.states = states;
            this.blockWidth = blockWidth;
            this.blockGap = blockGap;
        }

        /// <summary>
        /// Builds the first frame; called by the subclass once its own fields are set
        /// </summary>
        protected void Show()
        {
            menuRenderer.DrawArrow = true;
            BuildFrame();
            menuRenderer.LoadNextFrame(frame);
        }

        private void BuildFrame()
        {
            Array.Clear(frame, 0, frame.Length);
            WriteCentered(1, title);

            // One block of 3 rows for each choice; the chosen one in its menu colour, pulsing
            int count = names.Length;
            int left = (28 - (count * blockWidth + (count - 1) * blockGap)) / 2;
            int code = 2 + selection % 4;
            for (int i = 0; i < count; i++)
            {
                for (int y = 3; y <= 5; y++)
                {
                    for (int x = 0; x < blockWidth; x++)
                    {
                        frame[y, left + i * (blockWidth + blockGap) + x] = (i == selection) ? code : 1;
                    }
                }
            }
            menuRenderer.SelectedTile = code;

            WriteCentered(7, names[selection]);
            WriteDetails();
        }

        /// <summary>
        /// Writes what the menu shows under the name of the choice (rows 8 to 11)
        /// </summary>
        protected abstract void WriteDetails();

        protected void WriteCentered(int row, string text)
        {
            MenuRenderer.WriteTextToDisplay(frame, (28 - text.Length) / 2, row, text);
        }

        protected void WriteSelectAndBack()
        {
            frame[11, 5] = -1;
            MenuRenderer.WriteTextToDisplay(frame, 7, 11, "SELECT");
            frame[11, 16] = -2;
            MenuRenderer.WriteTextToDisplay(frame, 18, 11, "BACK");
        }

        /// <summary>
        /// True when the controller may pick the current choice
        /// </summary>
        protected virtual bool CanPick(int controller)
        {
            return true;
        }

        protected virtual void OnPick()
        {
        }

        protected virtual bool HasBack
        {
            get { return true; }
        }

        public override bool Update(GameTime gameTime)
        {
            if (HasBack && CheckQuitTriggered())
            {
                menuBack.Play();
                GameManager.GameStateData.GameState = GameState.MainMenu;
                return false;
            }

            int id = GetStartTriggered();
            if (id >= 0 && CanPick(id))
            {
                menuSelect.Play();
                OnPick();
                GameManager.GameStateData.TriggeredBy = id;
                GameManager.GameStateData.GameState = states[selection];
                return false;
            }

            if (IsLeftTriggered() || IsRightTriggered())
            {
                int count = names.Length;
                selection = (selection + (IsLeftTriggered() ? count - 1 : 1)) % count;
                menuMove.Play();
                BuildFrame();
                menuRenderer.LoadNextFrame(frame, true);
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
    }
}
