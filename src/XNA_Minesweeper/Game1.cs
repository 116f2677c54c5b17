/*
 * Hosts the game loop as a single instance built by the static constructor, and wires the
 * background, gamepad helper, save manager and game manager into it. Initialize sizes the
 * full-screen back buffer and creates the helpers before base.Initialize, which in XNA calls
 * LoadContent. LoadContent then loads the background, the board content and the font, and builds
 * GameManager. Each Update polls input, lets GameManager advance and decide whether the game goes
 * on, then moves the background. Draw clears the screen, draws the background and then the current
 * screen. Random and RandomBetween give the rest of the program one shared random source.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace XNA_Minesweeper
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteFont menuFont;

        SpriteBatch spriteBatch;
        GamePadHelper m_gamePadHelper;

        SaveDataManager m_saveDataManager;

        GameManager gameManager;

        private GameBackground gameBG;


        //singleton for game play stuffs
        private static readonly Game1 instance;
        /// <summary>
        /// One generator shared by the whole program, created when the class is first used.
        /// </summary>
        private static Random random = new Random();

        //this guy is used to send weak random numbers 
        public static Random Random
        {
            get { return random; }
        }

        /// <summary>
        /// The static constructor builds the only instance, and the private constructor stops any
        /// other from being made.
        /// </summary>
        static Game1() { instance = new Game1(); }

        private Game1()
        {

            // Created here, before Initialize reads and changes its settings.
            graphics = new GraphicsDeviceManager(this);
            this.Content.RootDirectory = "Content";
            this.Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
        }

        //pass back the access to the singleton
        public static Game1 Instance
        {
            get
            {
                return instance;
            }
        }

        protected override void Initialize()
        {
            graphics.PreferredBackBufferWidth = GameBoard.XResolution;
            graphics.PreferredBackBufferHeight = GameBoard.YResolution;
            // ApplyChanges makes the new resolution and full-screen settings take effect
            // immediately.
            graphics.IsFullScreen = true;
            graphics.ApplyChanges();
            m_gamePadHelper = new GamePadHelper(this);
            m_saveDataManager = new SaveDataManager();
            // Must exist before base.Initialize, because that call runs LoadContent, which loads
            // content into gameBG.
            gameBG = new GameBackground();
            base.Initialize();

            //this "weird" stuff is needed to create the Networking singleton
            //it isn't referenced anywhere else anymore so the only way to force
            //it to happen is to reference in somewhere here;
            Networking networkingInstance = Networking.Instance;
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            gameBG.Load(Content);
            GameBoard.LoadContent();
            menuFont = Content.Load<SpriteFont>("Font");

            // GameManager needs the loaded font, so it is built last; Update and Draw both rely on
            // it existing.
            gameManager = new GameManager(this, graphics, menuFont);
        }


        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {

            // Q on a keyboard quits at once, whatever the game state.
            if (Keyboard.GetState().IsKeyDown(Keys.Q))
            {
                Exit();
            }

            m_gamePadHelper.Update(gameTime);

            // A false return from GameManager means the game should end.
            if (!gameManager.Update(gameTime))
            {
                Exit();
            }
            
            // Only the Milliseconds component of the elapsed time is used, converted to seconds; a
            // 16 ms frame gives 0.016.
            float dt = (gameTime.ElapsedGameTime.Milliseconds / 1000.0f);
            gameBG.Update(dt);
            
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // The background is drawn right after the clear so the current screen renders over it.
            GraphicsDevice.Clear(Color.Black);
            gameBG.Draw(spriteBatch);

            gameManager.Render();
            base.Draw(gameTime);
        }

        public GamePadHelper GamePadHelper
        {
            get
            {
                return m_gamePadHelper;
            }
        }

        public SaveDataManager SaveDataManager
        {
            get
            {
                return m_saveDataManager;
            }
        }

        public GameManager GameManager
        {
            get { return gameManager; }
        }

        /// <summary>
        /// Scales a value in [0, 1) onto the range. With min -24, max 24 and a draw of 0.25, the
        /// result is -24 + 0.25 * 48 = -12. Reversed bounds still give a value between the two.
        /// </summary>
        public static float RandomBetween(float min, float max)
        {
            return min + (float)Game1.Random.NextDouble() * (max - min);
        }
    }
}
