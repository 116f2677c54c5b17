/*
 * Runs the game's screen flow: one current screen (menus and gameplay screens share the MenuBase
 * type) is updated and rendered each frame. When that screen's Update returns false, the manager
 * reads the next state from the static GameStateData, switches music, saves what it needs from the
 * screen being left, and then builds the next screen in UpdateMenuClass. Screens report their
 * outcome by writing GameStateData before they return false, and each new screen is handed the
 * outgoing screen's Players. The lobby screen is kept and re-initialized instead of being rebuilt.
 * AnimationShape is a separate timed shape that drifts, grows and fades over six seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNA_Minesweeper.Menus;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace XNA_Minesweeper
{
    /// <summary>
    /// Shared result record that a screen fills in before it ends and that GameManager and the next
    /// screen then read; as a struct, it is copied whenever it is passed by value, as in the
    /// EndGameMenu constructor call.
    /// </summary>
    public struct GameStateData
    {
        /// <summary>
        /// The state the ending screen asks for next; GameManager.Update reads it only in the frame
        /// in which the current screen's Update returns false.
        /// </summary>
        public GameState GameState;
        public GameState PrevGameState;
        public int triggeredBy;

        /// <summary>
        /// Passed as the player number to LobbyMenu and SoloGameplay; InitializeLobby passes
        /// (int)PlayerIndex to the same LobbyMenu parameter.
        /// </summary>
        public int TriggeredBy
        {
            get { return triggeredBy; }
            set { triggeredBy = value; }
        }
        /// <summary>
        /// CoOpGameplay stores 0 here on a win and the board's remaining bombs on a loss.
        /// </summary>
        public int NumBombs;
        /// <summary>
        /// Seconds of play; CoOpGameplay copies its timer here, which is capped at 999.
        /// </summary>
        public float TimePassed;
    }

    public class GameManager
    {
        Game1 game;
        GraphicsDeviceManager graphics;

        /// <summary>
        /// At the start of every Update, prevState is set to currentState, so the two differ only
        /// in the frame of a transition; music, saving and lobby re-initialization all key off that
        /// difference.
        /// </summary>
        GameState currentState;
        GameState prevState;
        MenuBase currentMenu;
        MenuRenderer menuRenderer;
        static SpriteFont m_font;

        /// <summary>
        /// Last choices made in each menu, passed back when the menu is rebuilt so it reopens on
        /// the same item; the solo menu starts on MediumSweeper the first time.
        /// </summary>
        MainMenu.MainMenuSelection selectionMainMenu;
        SoloMenu.SoloMenuSelection selectionSoloMenu = SoloMenu.SoloMenuSelection.MediumSweeper;
        MultiMenu.MultiMenuSelection selectionMultiMenu;
        TutorialMenu.TutorialMenuSelection selectionTutorialMenu;

        /// <summary>
        /// One LobbyMenu kept across visits; UpdateMenuClass creates it on the first lobby state
        /// and re-initializes it afterwards.
        /// </summary>
        LobbyMenu lobbyMenu;
        SpriteBatch gameManagerBatch;
        Texture2D gameLogo;
        Texture2D gameLogo1;

        /// <summary>
        /// Seconds accumulated since construction; Render feeds it to the title shader as its
        /// animation input.
        /// </summary>
        float logoTimer;

        Effect titleEffect;

        Song bgMenuMusic;
        Song bgCreditsMusic;
        Song bgGameMusic1;
        Song bgGameMusic2;

        /// <summary>
        /// Static so that any screen can write its outcome without holding a reference to the
        /// manager.
        /// </summary>
        public static GameStateData GameStateData;

        StorageDevice storageDevice;

        public static SpriteFont MenuFont
        {
            get { return m_font; }
            private set { m_font = value; }
        }

        public GameManager(Game1 g, GraphicsDeviceManager gdm, SpriteFont sf)
        {
            game = g;
            graphics = gdm;

            // The font field is static, so each new GameManager replaces MenuFont for every
            // reader.
            m_font = sf;

            menuRenderer = new MenuRenderer(g);
            currentState = GameState.StartMenu;
            // Start state and start screen are set together so currentState matches the live
            // screen from the first frame.
            currentMenu = new StartMenu(gdm, g, menuRenderer);

            menuRenderer.UpdateTimeLength = 0.5f;

            // Logo
            gameManagerBatch = new SpriteBatch(gdm.GraphicsDevice);
            gameLogo = g.Content.Load<Texture2D>("Textures/title");
            gameLogo1 = g.Content.Load<Texture2D>("Textures/title1");

            titleEffect = game.Content.Load<Effect>("titleShader");

            // Music
            bgMenuMusic = game.Content.Load<Song>("Music/MinesweeperMenu");
            bgCreditsMusic = game.Content.Load<Song>("Music/MinesweeperCredits");
            bgGameMusic1 = game.Content.Load<Song>("Music/MinesweeperGame1");
            bgGameMusic2 = game.Content.Load<Song>("Music/MinesweeperGame2");

            // Menu music starts at once, at a quarter of full volume.
            MediaPlayer.Volume = 0.25f;
            MediaPlayer.Play(bgMenuMusic);
        }

        /// <returns>
        ///  true for continuing the game, false for quitting the game
        /// </returns>
        public bool Update(GameTime gameTime)
        {
            // Milliseconds to seconds; a 16.7 ms frame adds 0.0167 to logoTimer.
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f;
            logoTimer += elapsedTime;           // Next time increment

            prevState = currentState;
            // Some things are need to follow the game menu. Here are detected some of the events.

            if (currentMenu.Update(gameTime) == false)
            {
                // The kept lobby stops receiving its events while another screen is active;
                // UpdateMenuClass initializes it again on re-entry.
                if (currentMenu is LobbyMenu)
                    ((LobbyMenu)currentMenu).UnhookEvents();

                // The music checks below compare GameState values by range, so they depend on the
                // enum's declaration order: moving out of the SoloEnd..Zones range into
                // CreditsMenu..ZonesMenu plays menu music, and entering solo or multiplayer play
                // from outside SoloEnd..ZonesEnd plays the matching game track. The StorageDevice
                // is taken from StartMenu here because currentMenu is still that screen.
                currentState = GameStateData.GameState;

                // Music
                if (prevState >= GameState.SoloEnd && prevState <= GameState.Zones &&
                    currentState >= GameState.CreditsMenu && currentState <= GameState.ZonesMenu)
                    MediaPlayer.Play(bgMenuMusic);
                else if ((prevState < GameState.SoloEnd || prevState > GameState.ZonesEnd) &&
                    currentState >= GameState.SoloEasy && currentState <= GameState.SoloHard)
                    MediaPlayer.Play(bgGameMusic1);
                else if ((prevState < GameState.SoloEnd || prevState > GameState.ZonesEnd) &&
                    currentState >= GameState.CoOp && currentState <= GameState.Zones)
                    MediaPlayer.Play(bgGameMusic2);      
                    
                // Saving locations
                if (prevState == GameState.StartMenu)
                    storageDevice = ((StartMenu)currentMenu).StorageDevice;

                // Leaving a multiplayer game disposes its screen; the cast holds because
                // currentMenu has not been replaced yet.
                if (prevState == GameState.CoOp || prevState == GameState.Gem ||
                    prevState == GameState.Survivor || prevState == GameState.Zones)
                    ((BaseOnlineGameplay)currentMenu).Dispose();

                // Selections must be copied before UpdateMenuClass swaps currentMenu, because
                // these casts assume currentMenu is still the menu being left.
                if (prevState == GameState.MainMenu)
                    selectionMainMenu = ((MainMenu)currentMenu).Selection;
                else if (prevState == GameState.SoloMenu)
                    selectionSoloMenu = ((SoloMenu)currentMenu).Selection;
                else if (prevState == GameState.MultiMenu)
                    selectionMultiMenu = ((MultiMenu)currentMenu).Selection;

                // Returns false only for Quit, which makes the caller end the game.
                return UpdateMenuClass();
            }

            // No transition this frame; the same screen continues.
            return true;
        }

        public void Render()
        {
            // The screen draws first, so the logo pass below lands on top of it.
            currentMenu.Render();

            // The logo appears only over these menu screens, and over StartMenu only after its
            // logo screen has passed.
            if ((currentMenu is StartMenu && !((StartMenu)currentMenu).IsAtLogoScreen)
                || currentMenu is MainMenu || currentMenu is SoloMenu || currentMenu is MultiMenu
                || currentMenu is TutorialMenu || currentMenu is CreditsMenu)
            {
                Viewport view = game.GraphicsDevice.Viewport;
                Vector2 resolution = new Vector2(view.Width, view.Height);

                // After 2.5 seconds, animationFactor is 2.5 × 4 = 10.
                titleEffect.Parameters["ViewportSize"].SetValue(resolution);
                titleEffect.Parameters["animationFactor"].SetValue(logoTimer * 4);

                // SpriteBatch binds gameLogo to texture slot 0; putting the second title texture
                // in slot 1 lets the shader read both images.
                graphics.GraphicsDevice.Textures[1] = gameLogo1;

                // Additive blending brightens the frame beneath instead of covering it.
                gameManagerBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, titleEffect);
                    gameManagerBatch.Draw(gameLogo, new Vector2(130, 0), Color.White);
                gameManagerBatch.End();
            }
        }

        private bool UpdateMenuClass()
        {
            // Builds the screen for currentState, which callers must set first; every state except
            // the lobby states gets a freshly constructed screen.
            switch (currentState)
            {
                case GameState.Quit:
                    // The only path that returns false.
                    return false;

                case GameState.StartMenu:
                    SetPresence(GamerPresenceMode.AtMenu);
                    currentMenu = new StartMenu(graphics, game, menuRenderer);
                    break;

                case GameState.MainMenu:
                    SetPresence(GamerPresenceMode.AtMenu);
                    currentMenu = new MainMenu(graphics, menuRenderer, selectionMainMenu, bgMenuMusic, bgCreditsMusic);
                    break;

                case GameState.SoloMenu:
                    SetPresence(GamerPresenceMode.AtMenu);
                    currentMenu = new SoloMenu(graphics, game, menuRenderer, selectionSoloMenu);
                    break;

                case GameState.MultiMenu:
                    SetPresence(GamerPresenceMode.AtMenu);
                    currentMenu = new MultiMenu(graphics, menuRenderer, selectionMultiMenu);
                    break;

                case GameState.Tutorial:
                    SetPresence(GamerPresenceMode.TutorialMode);
                    currentMenu = new TutorialMenu(graphics, game, menuRenderer, selectionTutorialMenu);
                    break;

                case GameState.CreditsMenu:
                    SetPresence(GamerPresenceMode.WatchingCredits);
                    currentMenu = new CreditsMenu(graphics, menuRenderer);
                    break;

                case GameState.CoOpMenu:
                case GameState.GemMenu:
                case GameState.SurvivorMenu:
                case GameState.ZonesMenu:
                    SetPresence(GamerPresenceMode.WaitingInLobby);

                    // The first lobby visit constructs the lobby. Later visits re-initialize it,
                    // and the last argument is true only when arriving from a multiplayer game or
                    // its end screen.
                    if (lobbyMenu == null) {
                        lobbyMenu = new LobbyMenu(graphics, game, menuRenderer, currentState, GameStateData.TriggeredBy);
                    }
                    else if(prevState == GameState.CoOp || prevState == GameState.Gem ||
                        prevState == GameState.Survivor || prevState == GameState.Zones ||
                        prevState == GameState.CoOpEnd || prevState == GameState.GemEnd ||
                        prevState == GameState.SurvivorEnd || prevState == GameState.ZonesEnd)
                    {
                        lobbyMenu.Initialize(menuRenderer, currentState, GameStateData.TriggeredBy, true);
                    }
                    else {
                        lobbyMenu.Initialize(menuRenderer, currentState, GameStateData.TriggeredBy, false);
                    }
                    

                    currentMenu = lobbyMenu;
                    break;


                case GameState.CoOpEnd:
                case GameState.GemEnd:
                case GameState.SurvivorEnd:
                case GameState.ZonesEnd:
                    SetPresence(GamerPresenceMode.None);
                    // The right side is evaluated before the assignment, so the end menu receives
                    // the Players of the game just finished and a copy of GameStateData.
                    currentMenu = new EndGameMenu(graphics, game, menuRenderer, currentState, currentMenu.Players, GameStateData);
                    break;

                case GameState.SoloEasy:
                    SetPresence(GamerPresenceMode.DifficultyEasy);
                    // The three solo cases differ only in presence mode; SoloGameplay reads the
                    // difficulty from currentState.
                    currentMenu = new SoloGameplay(graphics, game, currentState, GameStateData.TriggeredBy);
                    break;
                case GameState.SoloMedium:
                    SetPresence(GamerPresenceMode.DifficultyMedium);
                    currentMenu = new SoloGameplay(graphics, game, currentState, GameStateData.TriggeredBy);
                    break;
                case GameState.SoloHard:
                    SetPresence(GamerPresenceMode.DifficultyHard);
                    currentMenu = new SoloGameplay(graphics, game, currentState, GameStateData.TriggeredBy);
                    break;
                case GameState.SoloEnd:
                    SetPresence(GamerPresenceMode.GameOver);
                    currentMenu = new EndGameMenu(graphics, game, menuRenderer, currentState, currentMenu.Players, GameStateData);
                    break;

                case GameState.CoOp:
                    SetPresence(GamerPresenceMode.Multiplayer);
                    // Players come from the outgoing screen, which for this state is normally the
                    // lobby.
                    currentMenu = new CoOpGameplay(graphics, game, currentState, currentMenu.Players);
                    break;
                case GameState.Gem:
                    SetPresence(GamerPresenceMode.Multiplayer);
                    currentMenu = new GemGameplay(graphics, game, currentState, currentMenu.Players);
                    break;

                case GameState.Survivor:
                    SetPresence(GamerPresenceMode.Multiplayer);
                    currentMenu = new SurvivorGameplay(graphics, game, currentState, currentMenu.Players);
                    break;
                case GameState.Zones:
                    SetPresence(GamerPresenceMode.Multiplayer);
                    currentMenu = new ZonesGameplay(graphics, game, currentState, currentMenu.Players);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Updates presence only for gamers signed in to Live; other local profiles are skipped.
        /// </summary>
        private static void SetPresence(GamerPresenceMode presenceMode)
        {
            foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
            {
                if (signedInGamer.IsSignedInToLive)
                    signedInGamer.Presence.PresenceMode = presenceMode;
            }
        }

        public GameState CurrentGameState
        {
            get { return currentState; }
        }

        public MenuBase CurrentMenu
        {
            get { return currentMenu; }
        }

        /// <summary>
        /// Switches screens at once, without waiting for the current screen's Update to return
        /// false; it does nothing if already in that state. Unlike Update, it does not touch
        /// prevState, music or saved selections.
        /// </summary>
        public void GoToLobby(GameState gameMode)
        {
            if (currentState != gameMode)
            {
                currentState = gameMode;
                UpdateMenuClass();
            }
        }

        /// <summary>
        /// lobbyMenu is only created inside UpdateMenuClass, so a lobby state must have been
        /// entered before this call. It then invokes the game-found handler directly, as networking
        /// would.
        /// </summary>
        public void InitializeLobby(GameState gameMode, PlayerIndex playerIndex)
        {
            lobbyMenu.Initialize(menuRenderer, gameMode, (int)playerIndex, false);
            lobbyMenu.networking_GameFound(this, new EventArgs());
        }
    }

    /// <summary>
    /// A shape that moves along direction, grows linearly from initialSize to finalSize, and fades
    /// in and out over a fixed six-second life.
    /// </summary>
    public class AnimationShape
    {
        public int patternIndex;
        public Vector2 position;
        public Vector2 direction;
        public int currentAlpha;
        
        public float initialSize = 100;
        public float finalSize = 200;
        public float currentSize = 100;
        
        private float life;
        /// <summary>
        /// True until Set is called and again once life passes six seconds; Update stops changing
        /// alpha and size from then on.
        /// </summary>
        public bool dead = true;

        public float maxAlpha = 128;

        /// <summary>
        /// Movement per second is direction × 25, so a direction of (1, 0) covers 25 units each
        /// second.
        /// </summary>
        private const float speed = 25f;
        private const float lifetime = 6;

        public AnimationShape()
        {
            position = Vector2.Zero;
            life = 0;
            dead = true;
        }

        /// <summary>
        /// Restarts the life clock and revives the shape with new pattern, path and sizes.
        /// </summary>
        public void Set(int shapeIndex, Vector2 pos, Vector2 dir, int initSize, int endSize)
        {
            patternIndex = shapeIndex;
            position = pos;
            direction = dir;
            initialSize = initSize;
            finalSize = endSize;
            life = 0;
            dead = false;
        }

        public void Update(float timeDiff)
        {
            position += timeDiff * direction * speed;
            
            life += timeDiff;
            // Past six seconds the shape is marked dead before alpha or size are recomputed.
            if (life > lifetime)
            {
                dead = true;
                return;
            }

            // During the first 2 seconds, alpha climbs by maxAlpha × dt / 2 per update, clamped at
            // maxAlpha; with 128 and a 1/60 s step, the int cast adds 1 per frame. Alpha holds
            // from 2 to 4 seconds. After 4 seconds it falls linearly, so at life 5 it is (6 − 5) ×
            // 128 / 2 = 64.
            if (life < 2)
            {
                currentAlpha += (int) (maxAlpha * timeDiff / 2);
                if (currentAlpha >= (int) maxAlpha)
                    currentAlpha = (int) maxAlpha;
            }

            else if (life > 4)
                currentAlpha = (byte) ((lifetime - life) * maxAlpha / 2);

            // Linear in elapsed life: at life 3 of 6, with sizes 100 and 200, the size is 150.
            currentSize = (life / lifetime) * (finalSize - initialSize) + initialSize;
        }

    }
}
