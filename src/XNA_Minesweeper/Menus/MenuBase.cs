/*
 * Gives every menu and gameplay screen shared assets, input helpers, fade timing and HUD drawing.
 * The first menu constructed loads all static fonts, sounds and textures and builds the fireworks
 * system; every later menu reuses them. Input helpers poll the game's pad helper for controllers 0
 * to 3 plus the keyboard, and some of them record the triggering controller in the game state
 * data. Update advances the fade, pulse and fireworks timers that DrawHUD, DrawTimer and Render
 * read. Derived classes call Update each frame, then call Render and the Draw helpers inside a
 * SpriteBatch Begin/End that they open themselves.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace XNA_Minesweeper
{
    namespace Menus
    {
        /// <summary>
        /// This class is a base for all menu classes in Minesweeper.  
        /// It holds convenience methods and members that all menu
        /// classes will use
        /// </summary>
        public abstract class MenuBase
        {
            #region Members
        
            /// <summary>
            /// The time that each menu will take to fade in or out
            /// </summary>
            protected const float fadeTime = 1.0f;

            /// <summary>
            /// Same value as fadeTime, so derived menus can measure a fade against either name.
            /// </summary>
            protected const float MaxTimeForFade = fadeTime;

            /// <summary>
            /// Tile size in pixels, taken from the game board so DrawTimer can work out where the
            /// board ends on screen.
            /// </summary>
            protected const int PixelsPerTile = GameBoard.m_tileWidth;

            /// <summary>
            /// The period used to advance the pulsing selection timer
            /// </summary>
            private const float selectionTimePeriod = 0.15f;

            /// <summary>
            /// Since everyone needs it, keep a copy of the graphics device manager
            /// </summary>
            protected GraphicsDeviceManager graphics;

            /// <summary>
            /// All menu items will draw with this sprite batch object by default
            /// </summary>
            protected static SpriteBatch spriteBatch;

            /// <summary>
            /// The current timer associated with opening or closing a menu
            /// </summary>
            protected float currentTimer;

            /// <summary>
            /// True if the menu is fading out, false if its fading in
            /// </summary>
            protected bool fadingOut;

            /// <summary>
            /// Holds the main game so we can access Xbox Guide services
            /// </summary>
            private Game1 game;

            /// <summary>
            /// Null until the first MenuBase is constructed; hudmenuFont doubles as the flag that
            /// all shared assets have been loaded.
            /// </summary>
            protected static SpriteFont hudmenuFont = null;
            protected static SpriteFont digitalFont = null;

            /// <summary>
            /// Static textures loaded once for HUD
            /// </summary>
            protected static Texture2D[] m_playerHUDBGs = new Texture2D[4];
            /// <summary>
            /// Every per-player array has four slots and is indexed by PlayerInfo.PlayerNum, so
            /// player numbers must be 0 to 3.
            /// </summary>
            protected static Texture2D[] m_gamerpicBorders = new Texture2D[4];
            protected static Texture2D[] m_gamerpicGlowingBorders = new Texture2D[4];
            protected static Texture2D m_bombIcon = null;
            protected static Texture2D m_gemIcon = null;
            protected static Texture2D m_brightGem = null;
            protected static Texture2D m_livesIcon = null;
            protected static Texture2D[] m_zonesIcon = new Texture2D[4];
            protected static Texture2D m_singlePixel = null;
            protected static SpriteFont menuFont = null;
            /// <summary>
            /// Private, so only RenderPressXToBuy draws this texture.
            /// </summary>
            static Texture2D m_xToBuy = null;
            protected static Texture2D m_backButton = null;
            protected static Texture2D m_backButton2 = null;
            protected static Texture2D m_isTalking = null;

            /// <summary>
            /// Menu sound effects, loaded once in the constructor and shared by all menus through
            /// these static fields.
            /// </summary>
            protected static SoundEffect menuMove;
            protected static SoundEffect menuSelect;
            protected static SoundEffect menuBack;
            protected static SoundEffect bombExplode;
            protected static SoundEffect gemSound;
            protected static SoundEffect gemSmallSound;

            /// <summary>
            /// Grows by one unit every 0.15 s, so Math.Sin(selectionTimer) completes a cycle in
            /// about 0.94 s (2π × 0.15).
            /// </summary>
            private float selectionTimer = 0f;

            /// <summary>
            /// Hands back the list reference itself, so callers can change the menu's players
            /// through it.
            /// </summary>
            public List<PlayerInfo> Players
            {
                get
                {
                    return m_players;
                }
            }

            /// <summary>
            /// Holds the list of players for the game.  It's the responsiblity of each
            /// menu that choosing a player to interact with, or adding one, to use this object
            /// </summary>
            protected List<PlayerInfo> m_players = new List<PlayerInfo>();

            /// <summary>
            /// Shared by all menus: whichever menu sets showingFireworks starts a 4 second burst,
            /// and any menu's Update counts it down.
            /// </summary>
            protected static FireworksParticleSystem fireworksParticles = null;
            protected static float fireworksTimer = 4.0f;
            protected static bool showingFireworks = false;

            /// <summary>
            /// Screen layout values computed once in InitializeForHUD: the HUD's top row, each
            /// player's left x position and each player's text colour.
            /// </summary>
            protected static int viewportTop;
            protected static int[] playerIndexLeft;
            protected static Color[] playerIndexColor;

            /// <summary>
            /// The viewport and title-safe area as they were when the first menu was built; later
            /// viewport changes do not update them.
            /// </summary>
            protected static Viewport viewport;
            protected static Rectangle safeArea;

            #endregion

            #region Constructors

            /// <summary>
            /// The graphics manager must already have a device, because the shared SpriteBatch and
            /// the HUD layout are built from it.
            /// </summary>
            public MenuBase(GraphicsDeviceManager gdm)
            {
                graphics = gdm;
                // Created once for all menus, so every menu draws through the same batch.
                if (spriteBatch == null)
                {
                    spriteBatch = new SpriteBatch(gdm.GraphicsDevice);
                }

                // Set before the asset block below because InitializeForHUD and the input helpers
                // read it.
                game = Game1.Instance;

                // Global stuff
                if (hudmenuFont == null)
                {
                    // The menu font comes from GameManager rather than from Content, so
                    // GameManager must have loaded it before the first menu is created.
                    menuFont = GameManager.MenuFont;
                    hudmenuFont = Game1.Instance.Content.Load<SpriteFont>("FontArialHud");
                    digitalFont = Game1.Instance.Content.Load<SpriteFont>(@"Textures/Font/DigitalFont");

                    menuMove = Game1.Instance.Content.Load<SoundEffect>("SFX/menuMove");
                    menuSelect = Game1.Instance.Content.Load<SoundEffect>("SFX/menuSelect");
                    menuBack = Game1.Instance.Content.Load<SoundEffect>("SFX/menuBack");
                    bombExplode = Game1.Instance.Content.Load<SoundEffect>("SFX/bombExplode");
                    gemSound = Game1.Instance.Content.Load<SoundEffect>("SFX/gemSound");
                    gemSmallSound = Game1.Instance.Content.Load<SoundEffect>("SFX/gemSmallSound");

                    m_xToBuy = Game1.Instance.Content.Load<Texture2D>(@"Textures/Menu/xToBuy");

                    // Runs after graphics is assigned above, because InitializeForHUD reads the
                    // viewport through it.
                    InitializeForHUD(game);
                    // The particle system is created only after the content above has loaded; the
                    // constructor receives the game and the value 50.
                    fireworksParticles = new FireworksParticleSystem(game, 50);
                }
            }

            /// <summary>
            /// Runs the asset-loading constructor first, then replaces the empty default list with
            /// the caller's list, so both menus share one player list.
            /// </summary>
            public MenuBase(GraphicsDeviceManager gdm, List<PlayerInfo> players)
                : this(gdm)
            {
                m_players = players;
            }

            /// <summary>
            /// Loads the HUD textures into the shared static fields and computes the layout; it is
            /// called from the constructor only once, before any HUD drawing.
            /// </summary>
            protected void InitializeForHUD(Game1 game)
            {
                // Load PlayerInfo Textures
                m_playerHUDBGs[0] = game.Content.Load<Texture2D>(@"Textures/HUD/Player1BG");
                m_playerHUDBGs[1] = game.Content.Load<Texture2D>(@"Textures/HUD/Player2BG");
                m_playerHUDBGs[2] = game.Content.Load<Texture2D>(@"Textures/HUD/Player3BG");
                m_playerHUDBGs[3] = game.Content.Load<Texture2D>(@"Textures/HUD/Player4BG"); 

                m_gamerpicBorders[0] = game.Content.Load<Texture2D>(@"Textures/HUD/gamerpicBorderP1");
                m_gamerpicBorders[1] = game.Content.Load<Texture2D>(@"Textures/HUD/gamerpicBorderP2");
                m_gamerpicBorders[2] = game.Content.Load<Texture2D>(@"Textures/HUD/gamerpicBorderP3");
                m_gamerpicBorders[3] = game.Content.Load<Texture2D>(@"Textures/HUD/gamerpicBorderP4");

                m_gamerpicGlowingBorders[0] = game.Content.Load<Texture2D>(@"Textures/HUD/gamerpicBorderP1Glow");
                m_gamerpicGlowingBorders[1] = game.Content.Load<Texture2D>(@"Textures/HUD/gamerpicBorderP2Glow");
                m_gamerpicGlowingBorders[2] = game.Content.Load<Texture2D>(@"Textures/HUD/gamerpicBorderP3Glow");
                m_gamerpicGlowingBorders[3] = game.Content.Load<Texture2D>(@"Textures/HUD/gamerpicBorderP4Glow");

                m_bombIcon = game.Content.Load<Texture2D>(@"Textures/HUD/hudbomb");
                m_gemIcon = game.Content.Load<Texture2D>(@"Textures/Tiles/gem");
                m_brightGem = game.Content.Load<Texture2D>(@"Textures/HUD/brightGem");
                m_livesIcon = game.Content.Load<Texture2D>(@"Textures/HUD/hudlives");
                m_zonesIcon[0] = game.Content.Load<Texture2D>(@"Textures/Tiles/blank_red");
                m_zonesIcon[1] = game.Content.Load<Texture2D>(@"Textures/Tiles/blank_blue");
                m_zonesIcon[2] = game.Content.Load<Texture2D>(@"Textures/Tiles/blank_green");
                m_zonesIcon[3] = game.Content.Load<Texture2D>(@"Textures/Tiles/blank_yellow");
                m_singlePixel = game.Content.Load<Texture2D>(@"Textures/HUD/whitePixel");

                m_backButton = game.Content.Load<Texture2D>(@"Textures/Menu/backButton");
                m_backButton2 = game.Content.Load<Texture2D>(@"Textures/Menu/backButton2");

                m_isTalking = game.Content.Load<Texture2D>(@"Textures/voice");

                // Players are spaced 250 px apart: player 0 starts at x 165 and player 3 at x 915.
                playerIndexLeft = new int[4];
                playerIndexLeft[0] = 165;
                playerIndexLeft[1] = 415;
                playerIndexLeft[2] = 665;
                playerIndexLeft[3] = 915;

                playerIndexColor = new Color[4];
                // Player colours in order red, blue, green, yellow; blue gets 0.2 red and green,
                // which makes it lighter.
                playerIndexColor[0] = new Color(1.0f, 0.0f, 0.0f, 1.0f);
                playerIndexColor[1] = new Color(0.2f, 0.2f, 1.0f, 1.0f);
                playerIndexColor[2] = new Color(0.0f, 1.0f, 0.0f, 1.0f);
                playerIndexColor[3] = new Color(1.0f, 1.0f, 0.0f, 1.0f);

                viewport = graphics.GraphicsDevice.Viewport;
                // TitleSafeArea is the region that televisions are expected to show in full.
                safeArea = viewport.TitleSafeArea;

                // Half of the safe area's top margin, but never less than 75 px; for example a Y
                // of 36 gives 18, which is raised to 75, while a Y of 200 gives 100.
                viewportTop = safeArea.Y / 2;
                if (viewportTop < 75)
                {
                    viewportTop = 75;

                }
            }
            #endregion

            #region Controller / Keyboard Helper Methods

            /// <summary>
            /// True only for the frame on which the key became pressed, as reported by the game's
            /// pad helper.
            /// </summary>
            protected bool IsKeyTriggered(Keys key)
            {
                return game.GamePadHelper.IsKeyboardTriggered(key);
            }

            /// <summary>
            /// Reports a horizontal flick of the given thumbstick on any of the four controllers. A
            /// controller counts only if the helper marks it triggered this frame and its X value
            /// points the asked way: positive for right, negative for left. X equal to 0 matches
            /// neither direction.
            /// </summary>
            protected bool IsJoystickTriggered(ControllerThumbsticks thumbstick, bool right)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (game.GamePadHelper.IsJoystickTriggered((PlayerIndex)i, thumbstick))
                    {
                        float val = game.GamePadHelper.GetJoystickValue((PlayerIndex)i, thumbstick).X;

                        if (((right) && (val > 0)) || ((!right) && (val < 0)))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// True if any of controllers 0 to 3 newly pressed the button this frame.
            /// </summary>
            protected bool IsButtonTriggered(Buttons button)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (game.GamePadHelper.IsButtonTriggered((PlayerIndex)i, button))
                    {
                        return true;
                    }
                }

                return false;
            }

            // If button is triggered, it returns id of controller that was triggered, -1 if not triggered
            protected int GetButtonTriggered(Buttons button, PlayerIndex playerIndex)
            {
                if (game.GamePadHelper.IsButtonTriggered(playerIndex, button))
                {
                    return (int)playerIndex;
                }

                return -1;
            }

            // If button is triggered, it returns id of controller that was triggered, -1 if not triggered
            protected int GetButtonTriggered(Buttons button)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (game.GamePadHelper.IsButtonTriggered((PlayerIndex)i, button))
                    {
                        return i;
                    }
                }

                return -1;
            }

            /// <summary>
            /// Each controller index is passed to the helper's combined key-or-button check; the
            /// loop returns true on the first match.
            /// </summary>
            protected bool IsTriggered(Keys key, Buttons button)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (game.GamePadHelper.IsTriggered(key, button, (PlayerIndex)i))
                    {
                        return true;
                    }
                }
                
                return false;
            }

            /// <summary>
            /// Returns true on this controller's B press and records the controller in
            /// GameStateData.TriggeredBy so the next screen knows who acted.
            /// </summary>
            protected bool CheckBackTriggered(PlayerIndex playerIndex)
            {
                int id = GetBackTriggered(playerIndex);
                if (id >= 0)
                {
                    GameManager.GameStateData.TriggeredBy = id;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Same as CheckBackTriggered but accepts Escape, Back or B; Escape counts as
            /// controller 0.
            /// </summary>
            protected bool CheckQuitTriggered(PlayerIndex playerIndex)
            {
                int id = GetQuitTriggered(playerIndex);
                if (id >= 0)
                {
                    GameManager.GameStateData.TriggeredBy = id;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Checks every controller and stores whichever index GetQuitTriggered returns, so
            /// Escape is also recorded as controller 0.
            /// </summary>
            protected bool CheckQuitTriggered()
            {
                int id = GetQuitTriggered();
                if (id >= 0)
                {
                    GameManager.GameStateData.TriggeredBy = id;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Only the B button counts here; Back and Escape are treated as back only by the quit
            /// checks.
            /// </summary>
            protected bool IsBackTriggered()
            {
                return IsButtonTriggered(Buttons.B);
            }

            /// <summary>
            /// Same inputs as GetQuitTriggered, without telling which controller acted.
            /// </summary>
            protected bool IsQuitTriggered()
            {
                return (IsKeyTriggered(Keys.Escape) ||
                    IsButtonTriggered(Buttons.Back) || 
                    IsButtonTriggered(Buttons.B));
            }

            // Returns id of controller that was triggered, -1 if not triggered
            protected int GetQuitTriggered()
            {
                if (IsKeyTriggered(Keys.Escape))
                {
                    return 0;
                }

                int val = GetButtonTriggered(Buttons.Back);
                if (val >= 0)
                {
                    GameManager.GameStateData.TriggeredBy = val;
                    return val;
                }

                val = GetButtonTriggered(Buttons.B);
                if (val >= 0)
                {
                    GameManager.GameStateData.TriggeredBy = val;
                }
                return val;
            }

            // Returns id of controller that was triggered, -1 if not triggered
            protected int GetQuitTriggered(PlayerIndex playerIndex)
            {
                // Keyboard Escape is accepted no matter which controller was asked about and is
                // reported as controller 0.
                if (IsKeyTriggered(Keys.Escape))
                {
                    return 0;
                }

                int val = GetButtonTriggered(Buttons.Back, playerIndex);
                if (val >= 0)
                {
                    return val;
                }

                // Gives -1 when this controller pressed neither Back nor B.
                val = GetButtonTriggered(Buttons.B, playerIndex);
                return val;
            }

            /// <summary>
            /// B on the given controller only; returns its index or -1.
            /// </summary>
            protected int GetBackTriggered(PlayerIndex playerIndex)
            {
                return GetButtonTriggered(Buttons.B, playerIndex);
            }

            /// <summary>
            /// Start or A on any controller, or Space or Enter on the keyboard.
            /// </summary>
            protected bool IsStartTriggered()
            {
                return (IsButtonTriggered(Buttons.Start) ||
                    IsButtonTriggered(Buttons.A) ||
                    IsKeyTriggered(Keys.Space) ||
                    IsKeyTriggered(Keys.Enter));
            }

            // Returns id of controller that was triggered, -1 if not triggered
            protected int GetStartTriggered()
            {
                // Just return primary controller if enter/space is pressed
                if (IsKeyTriggered(Keys.Space) || IsKeyTriggered(Keys.Enter))
                {
                    return 0;
                }

                int val = GetButtonTriggered(Buttons.Start);
                if (val >= 0)
                {
                    return val;
                }

                val = GetButtonTriggered(Buttons.A);
                return val;
            }

            // Only returns controller based on A and Start
            protected int GetStartButtonTriggered()
            {
                // Just return primary controller if enter/space is pressed
                if (IsKeyTriggered(Keys.Space) || IsKeyTriggered(Keys.Enter))
                {
                    return 0;
                }

                return GetButtonTriggered(Buttons.Start);
            }

            /// <summary>
            /// Left arrow key, left thumbstick pushed left, or D-pad left on any controller.
            /// </summary>
            protected bool IsLeftTriggered()
            {
                return (IsKeyTriggered(Keys.Left) ||
                    IsJoystickTriggered(ControllerThumbsticks.Left, false) ||
                    IsButtonTriggered(Buttons.DPadLeft));
            }

            /// <summary>
            /// The right-hand mirror of IsLeftTriggered: right arrow, left thumbstick pushed right,
            /// or D-pad right.
            /// </summary>
            protected bool IsRightTriggered()
            {
                return (IsKeyTriggered(Keys.Right) ||
                    IsJoystickTriggered(ControllerThumbsticks.Left, true) ||
                    IsButtonTriggered(Buttons.DPadRight));
            }

            /// <summary>
            /// Looks for a signed-in gamer bound to this controller; with nobody signed in the loop
            /// does not run and the result is false.
            /// </summary>
            protected bool IsControllerSignedIn(PlayerIndex playerIndex)
            {
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == playerIndex)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Draws only in trial mode, at a fixed screen position, and must be called inside an
            /// open SpriteBatch Begin/End.
            /// </summary>
            protected void RenderPressXToBuy()
            {
                if (Guide.IsTrialMode)
                {
                    spriteBatch.Draw(m_xToBuy, new Vector2(810, 525), Color.White);
                }
            }

            /// <summary>
            /// Acts only in trial mode, when some controller pressed X and the Guide is not already
            /// showing, because Guide calls cannot open over a visible Guide.
            /// </summary>
            protected void CheckXToBuy()
            {
                if (Guide.IsTrialMode)
                {
                    int id = GetButtonTriggered(Buttons.X);
                    if ((id >= 0) && (!Guide.IsVisible))
                    {
                        bool isSignedIn = false;
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            if ((int) gamer.PlayerIndex == id)
                            {
                                isSignedIn = true;
                                break;
                            }
                        }

                        if (isSignedIn)
                        {
                            // A signed-in player gets the marketplace; anyone else is shown the
                            // sign-in screen instead.
                            Guide.ShowMarketplace((PlayerIndex)id);
                        }
                        else
                        {
                            Guide.ShowSignIn((isSignedIn) ? 1 : 4, true);
                        }
                    }
                }
            }

            #endregion

            #region Virtual methods - Will be overrided

            /// <summary>
            /// Update is called every frame while the menu is active
            /// It's virtual because some menus need custom logic to 
            /// animate, or do other things
            /// </summary>
            /// <param name="gameTime"></param>
            /// <returns></returns>
            public virtual bool Update(GameTime gameTime)
            {
                // Frame time in seconds; at 60 frames per second this is about 0.0167.
                float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000;

                // This pulse timer never resets, so the sine glow in DrawHUD keeps a steady rhythm
                // across frames.
                selectionTimer += (elapsedTime / selectionTimePeriod);

                // All menus need to deal with the fade crap
                // Fade crap
                if (currentTimer < fadeTime)
                {
                    currentTimer += elapsedTime;
                    if (currentTimer > fadeTime)
                    {
                        currentTimer = fadeTime;
                    }
                }

                // Fireworks LOGIC
                if (showingFireworks)
                {
                    // The timer, particle emission and particle update run only while a burst is
                    // showing.
                    if (fireworksTimer > 0)
                    {
                        // Particles are added and advanced every frame the burst is active, so the
                        // burst lasts for about 4 seconds of game time.
                        fireworksTimer -= ((float) gameTime.ElapsedGameTime.TotalSeconds);
                        fireworksParticles.AddParticles();
                        fireworksParticles.Update(gameTime);
                        if (fireworksTimer <= 0)
                        {
                            // Resetting the shared timer and clearing the particles leaves the
                            // next burst ready to start fresh.
                            fireworksTimer = 4.0f; // back to how long to show it
                            showingFireworks = false;
                            fireworksParticles.Reset();
                        }
                    }
                }

                // The base always returns true.
                return true;
            }

            /// <summary>
            /// Render should most likely be overrided in derived classes, but it 
            /// includes leaving SpriteBatch.Begin() up to the derived class.  Certain
            /// effects, like diffuse lighting, have to have their own separeta SpriteBatch.Begin()
            /// and End() calls
            /// </summary>
            public virtual void Render()
            {

                // Particles are drawn only while a burst is active.
                if (showingFireworks)
                {
                    fireworksParticles.Render(Color.White);
                }
            }

            /// <summary>
            /// Draws the back-button hint and one block per player with a gamer picture: border,
            /// picture, gamertag and a mode-specific counter. Which counter appears depends on the
            /// game state. In those states CurrentMenu must be the matching gameplay or end menu
            /// type, or the cast fails. It must run inside an open SpriteBatch Begin/End.
            /// </summary>
            protected void DrawHUD(bool inGameplay)
            {
                // Crazy fade crap
                float fadeAmount = currentTimer / fadeTime;
                if (fadingOut)
                {
                    fadeAmount = 1.0f - fadeAmount;
                }

                // The gameplay and non-gameplay back hints are different textures drawn 184 px and
                // 220 px wide, both at player 0's column.
                if (inGameplay)
                {
                    spriteBatch.Draw(m_backButton, new Rectangle(playerIndexLeft[0], 600, 184, 24),
                        new Color(1.0f, 1.0f, 1.0f, fadeAmount));
                }
                else
                {
                    spriteBatch.Draw(m_backButton2, new Rectangle(playerIndexLeft[0], 600, 220, 24),
                        new Color(1.0f, 1.0f, 1.0f, fadeAmount));
                }

                foreach (PlayerInfo player in m_players)
                {
                    // Players without a gamer picture get no HUD block at all.
                    if (player.GamerPicture == null)
                    {
                        continue;
                    }

                    // Living players draw at 0.9 alpha and dead ones at 0.2, for both the shadow
                    // colour and the main colour.
                    Color backColor = new Color(Color.Black, (player.IsAlive) ? 0.9f : 0.2f);
                    Color frontColor = new Color(Color.White, (player.IsAlive) ? 0.9f : 0.2f);
                    // background texture
                    Texture2D txBorder = m_gamerpicBorders[player.PlayerNum];
                    Texture2D txGlowingBorder = m_gamerpicGlowingBorders[player.PlayerNum];
                    int left = playerIndexLeft[player.PlayerNum];

                    Color txtColor = playerIndexColor[player.PlayerNum];
                    if (player.IsAlive)
                    {
                        // Counter text follows the fade only for living players; dead players use
                        // a fixed 51, which is 0.2 × 255 and matches the 0.2 alpha above.
                        txtColor.A = (byte)(fadeAmount * 255.0f);
                    }
                    else
                    {
                        txtColor.A = 51;
                    }

                    spriteBatch.Draw(txBorder, new Vector2(left, viewportTop + 10), frontColor);
                    spriteBatch.Draw(player.GamerPicture, new Rectangle(left + 2, viewportTop + 12, 48, 48), frontColor);
                    // The black copy one pixel right and two pixels down is drawn first, so the
                    // white gamertag on top gets a drop shadow.
                    spriteBatch.DrawString(menuFont, player.Gamertag, new Vector2(left + 58 + 1, viewportTop + 10 + 2), backColor);
                    spriteBatch.DrawString(menuFont, player.Gamertag, new Vector2(left + 58, viewportTop + 10), frontColor);

                    // If player is talking, draw that shit
                    if ((player.NetworkGamer != null) && (player.NetworkGamer.IsTalking))
                    {
                        spriteBatch.Draw(m_isTalking, new Rectangle(left + 2, viewportTop + 12, 48, 48), frontColor);
                    }

                    switch (game.GameManager.CurrentGameState)
                    {
                        case GameState.SoloEnd:
                        case GameState.CoOpEnd:
                        case GameState.SoloEasy:
                        case GameState.SoloMedium:
                        case GameState.SoloHard:
                        case GameState.CoOp:
                            spriteBatch.Draw(m_bombIcon, new Rectangle(left + 58, viewportTop + 10 + 25, 24, 24), txtColor);
                            int bombs = 0;
                            // The bomb count comes from whichever object holds it in this state:
                            // the end menu, or the current gameplay menu's board.
                            if ((game.GameManager.CurrentGameState == GameState.SoloEnd) ||
                                (game.GameManager.CurrentGameState == GameState.CoOpEnd))
                            {
                                EndGameMenu menu = (EndGameMenu)game.GameManager.CurrentMenu;
                                bombs = menu.BombsRemaining;
                            }
                            else if (game.GameManager.CurrentGameState == GameState.CoOp)
                            {
                                bombs = ((CoOpGameplay)game.GameManager.CurrentMenu).GameBoard.BombsRemaining;
                            }
                            else
                            {
                                bombs = ((SoloGameplay)game.GameManager.CurrentMenu).GameBoard.BombsRemaining;
                            }

                            // The string is rebuilt only when the number differs from the last one
                            // drawn; the shared cache serves every player and every mode.
                            if (scoreNumber != bombs)
                            {
                                scoreNumber = bombs;
                                scoreText = bombs.ToString();
                            }

                            spriteBatch.DrawString(hudmenuFont, scoreText, new Vector2(left + 86 + 1, viewportTop + 32 + 1), backColor);
                            spriteBatch.DrawString(hudmenuFont, scoreText, new Vector2(left + 86, viewportTop + 32), txtColor);
                            break;
                        case GameState.GemEnd:
                        case GameState.Gem:
                            spriteBatch.Draw(m_gemIcon, new Rectangle(left + 58, viewportTop + 10 + 25, 24, 24), frontColor);
                            if (scoreNumber != player.Score)
                            {
                                scoreNumber = player.Score;
                                scoreText = player.Score.ToString();
                            }

                            spriteBatch.DrawString(hudmenuFont, scoreText, new Vector2(left + 86 + 1, viewportTop + 32 + 1), backColor);
                            spriteBatch.DrawString(hudmenuFont, scoreText, new Vector2(left + 86, viewportTop + 32), txtColor);

                            // Fade animation
                            if (player.GemAnimation != null)
                            {
                                // Drawn only while the player has a gem animation set; its Value
                                // is used as the gem's position.
                                spriteBatch.Draw(m_brightGem, player.GemAnimation.Value, frontColor);
                            }

                            // Time Remaining for Gem (if user)
                            if ((game.GameManager.CurrentGameState == GameState.Gem) &&
                                (player.PlayerNum == ((GemGameplay)game.GameManager.CurrentMenu).CurrPlayerTurn))
                            {
                                float left_time = ((GemGameplay)game.GameManager.CurrentMenu).GetCurrPlayerTimeRemaining();
                                float max_time = ((GemGameplay)game.GameManager.CurrentMenu).GetCurrPlayerMaxTime();
                                // The glow alpha is (sin + 1) / 2, which sweeps from 0 to 1 and
                                // back with selectionTimer.
                                spriteBatch.Draw(m_gamerpicGlowingBorders[player.PlayerNum], 
                                    new Vector2(left - 4, viewportTop + 6), 
                                    new Color(1.0f, 1.0f, 1.0f, (float) (Math.Sin(selectionTimer) + 1.0d) / 2.0f));

                                // A 2 px bar whose width is 200 px times the share of time left;
                                // for example 5 of 20 seconds gives 50 px.
                                spriteBatch.Draw(m_singlePixel, 
                                    new Rectangle(left, viewportTop + 10 + 56, (int) (200.0f * left_time / max_time), 2),
                                    txtColor);
                            }

                            break;
                        case GameState.SurvivorEnd:
                        case GameState.Survivor:
                            spriteBatch.Draw(m_livesIcon, new Rectangle(left + 58, viewportTop + 10 + 25, 24, 24), txtColor);
                            if (scoreNumber != player.Lives)
                            {
                                scoreNumber = player.Lives;
                                scoreText = player.Lives.ToString();
                            }

                            spriteBatch.DrawString(hudmenuFont, scoreText, new Vector2(left + 86 + 1, viewportTop + 32 + 1), backColor);
                            spriteBatch.DrawString(hudmenuFont, scoreText, new Vector2(left + 86, viewportTop + 32), txtColor);

                            // Time Remaining for Survivor  (if user)
                            if ((game.GameManager.CurrentGameState == GameState.Survivor) &&
                                (player.PlayerNum == ((SurvivorGameplay)game.GameManager.CurrentMenu).CurrPlayerTurn))
                            {
                                float left_time = ((SurvivorGameplay)game.GameManager.CurrentMenu).GetCurrPlayerTimeRemaining();
                                float max_time = ((SurvivorGameplay)game.GameManager.CurrentMenu).GetCurrPlayerMaxTime();
                                spriteBatch.Draw(m_gamerpicGlowingBorders[player.PlayerNum],
                                    new Vector2(left - 4, viewportTop + 6),
                                    new Color(1.0f, 1.0f, 1.0f, (float)(Math.Sin(selectionTimer) + 1.0d) / 2.0f));

                                spriteBatch.Draw(m_singlePixel,
                                    new Rectangle(left, viewportTop + 10 + 56, (int)(200.0f * left_time / max_time), 2),
                                    txtColor);
                            }

                            break;
                        case GameState.ZonesEnd:
                        case GameState.Zones:
                            // Zones shows lives in the first slot and the player's score 60 px
                            // further right, beside that player's zone tile.
                            spriteBatch.Draw(m_livesIcon, new Rectangle(left + 58, viewportTop + 10 + 25, 24, 24), txtColor);
                            if (scoreNumber != player.Lives)
                            {
                                scoreNumber = player.Lives;
                                scoreText = player.Lives.ToString();
                            }

                            spriteBatch.DrawString(hudmenuFont, scoreText, new Vector2(left + 86 + 1, viewportTop + 32 + 1), backColor);
                            spriteBatch.DrawString(hudmenuFont, scoreText, new Vector2(left + 86, viewportTop + 32), txtColor);
                            Texture2D texZone = m_zonesIcon[player.PlayerNum];
                            spriteBatch.Draw(texZone, new Rectangle(left + 58 + 60, viewportTop + 10 + 25, 24, 24), frontColor);
                            // The score string is built fresh each frame here; it does not go
                            // through the scoreNumber cache.
                            spriteBatch.DrawString(hudmenuFont, player.Score.ToString(), new Vector2(left + 86 + 60 + 1, viewportTop + 32 + 1), backColor);
                            spriteBatch.DrawString(hudmenuFont, player.Score.ToString(), new Vector2(left + 86 + 60, viewportTop + 32), txtColor);
                            break;
                    }
                }
            }

            /// <summary>
            /// DrawTimer's cache: the timer text is formatted again only when the whole-second
            /// value changes, and -1 makes the first call always format.
            /// </summary>
            private string timeOutput = "";
            private int lastTimePassed = -1;
            /// <summary>
            /// Pads to three digits, so 7 seconds shows as 007 and 42 as 042.
            /// </summary>
            private string timerFormatString = "{0,3:000}";

            /// <summary>
            /// int.MinValue cannot equal a real count, so the first DrawHUD call always builds
            /// scoreText.
            /// </summary>
            private int scoreNumber = int.MinValue;
            private string scoreText;

            /// <summary>
            /// Draws the elapsed-time counter in red just below the game board, faded like the HUD,
            /// inside an open SpriteBatch Begin/End.
            /// </summary>
            protected void DrawTimer(GameBoard gameboard, float timePassed)
            {
                // The board is centred vertically, so this is its bottom edge; for example a 720
                // px screen with 10 rows of 40 px gives 160 + 400 = 560, and the text lands at y
                // 580.
                int top_hud_y = (GameBoard.YResolution - (gameboard.Height * PixelsPerTile)) / 2 + (gameboard.Height * PixelsPerTile);

                // Casting drops the fraction, so 12.9 seconds shows as 012.
                int time = (int)timePassed;
                if (time != lastTimePassed)
                {
                    lastTimePassed = time;
                    timeOutput = string.Format(timerFormatString, time);
                }

                // The same fade as in DrawHUD, so the timer appears and disappears together with
                // the player blocks.
                float fadeAmount = currentTimer / fadeTime;
                if (fadingOut)
                {
                    fadeAmount = 1.0f - fadeAmount;
                }

                spriteBatch.DrawString(digitalFont, timeOutput, new Vector2(620, top_hud_y + 20),
                    new Color(Color.Red, fadeAmount));
            }
            #endregion
        }
    }
}
