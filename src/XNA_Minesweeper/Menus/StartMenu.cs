using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace XNA_Minesweeper.Menus
{
    /// <summary>
    /// The first screen: a short logo screen, then the title with "PRESS START".
    /// Start signs the player in if needed, picks the storage device, loads the
    /// saved best times and goes on to the main menu.
    /// </summary>
    public class StartMenu : MenuBase
    {
        /// <summary>
        /// How long the logo screen stays before the title comes up
        /// </summary>
        private const float logoTime = 2.5f;

        private Game1 game;
        private MenuRenderer menuRenderer;
        private int[,] logoFrame = new int[12, 28];
        private int[,] titleFrame = new int[12, 28];

        private float logoTimer;
        private bool isAtLogoScreen = true;

        private int triggeringPlayer = -1;
        private IAsyncResult storageResult;
        private StorageDevice storageDevice;

        public StartMenu(GraphicsDeviceManager gdm, Game1 g, MenuRenderer mr)
            : base(gdm)
        {
            game = g;
            menuRenderer = mr;
            menuRenderer.DrawArrow = false;
            menuRenderer.SelectedTile = -1;

            // Logo: the name among a few board tiles
            MenuRenderer.WriteTextToDisplay(logoFrame, 12, 3, "XNA");
            MenuRenderer.WriteTextToDisplay(logoFrame, 8, 5, "MINESWEEPER");
            int[] tiles = { -31, -30, -23, -22, -29, -20 };   // one, two, flag, bomb, three, gem
            for (int i = 0; i < tiles.Length; i++)
            {
                logoFrame[8, 11 + i] = tiles[i];
            }

            // Title: the logo itself is drawn by the GameManager
            titleFrame[7, 7] = -5;
            MenuRenderer.WriteTextToDisplay(titleFrame, 9, 7, "PRESS START");

            menuRenderer.LoadNextFrame(logoFrame, true);
        }

        public override bool Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000;

            base.Update(gameTime);
            menuRenderer.Update(elapsed);

            if (isAtLogoScreen)
            {
                logoTimer += elapsed;
                if (logoTimer >= logoTime)
                {
                    isAtLogoScreen = false;
                    menuRenderer.LoadNextFrame(titleFrame);
                }
                return true;
            }

            // Start pressed: sign in at that controller if nobody is, then choose the device
            if (triggeringPlayer < 0 && !Guide.IsVisible)
            {
                int id = GetStartTriggered();
                if (id >= 0)
                {
                    menuSelect.Play();
                    triggeringPlayer = id;
                    if (!IsControllerSignedIn((PlayerIndex)id))
                    {
                        Guide.ShowSignIn(1, false);
                    }
                }
            }

            if (triggeringPlayer >= 0 && storageResult == null && !Guide.IsVisible)
            {
                storageResult = Guide.BeginShowStorageDeviceSelector((PlayerIndex)triggeringPlayer, null, null);
            }

            if (storageResult != null && storageResult.IsCompleted)
            {
                storageDevice = Guide.EndShowStorageDeviceSelector(storageResult);
                game.SaveDataManager.Load(storageDevice);

                GameManager.GameStateData.TriggeredBy = triggeringPlayer;
                GameManager.GameStateData.GameState = GameState.MainMenu;
                return false;
            }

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
        /// True while the logo screen shows, false once the title is up
        /// </summary>
        public bool IsAtLogoScreen
        {
            get { return isAtLogoScreen; }
        }

        /// <summary>
        /// The storage device picked when Start was pressed (null until then)
        /// </summary>
        public StorageDevice StorageDevice
        {
            get { return storageDevice; }
        }
    }
}
