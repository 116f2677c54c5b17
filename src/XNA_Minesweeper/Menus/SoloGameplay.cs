/*
 * Runs one single-player round on a board sized by the chosen difficulty, from the first reveal to
 * handing results to the end screen. The constructor finds the signed-in gamer whose controller
 * started the game, builds the board with a random seed and subscribes to its bomb event. Update
 * moves through three phases kept in flags: playing, a short wait after a win or loss, and a
 * fade-out. When the fade finishes, it writes the time, the bombs left and the mode into
 * GameManager.GameStateData and returns false. OnBombFound ends the round, and the explosion
 * particle systems are updated and rendered alongside the board.
 */
#region Using

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace XNA_Minesweeper.Menus
{
    public class SoloGameplay : MenuBase
    {
        #region Data

        private Game1 m_game;
        private GameBoard m_gameboard;
        private SoloInputHandler m_inputHandler;
        private GameState m_gameState;


        /// <summary>
        /// The timer starts at the first revealed tile, not when the screen opens.
        /// </summary>
        private bool m_timerStarted;
        /// <summary>
        /// Elapsed seconds since the first reveal, capped at 999.
        /// </summary>
        private float m_timePassed;
        private bool m_gameLost;

        /// <summary>
        /// Controller index of the gamer who started the round; it is compared against PlayerIndex
        /// and passed on to the end screen.
        /// </summary>
        private int m_triggeringPlayer;

        private Vector2 timerLoc            = new Vector2(640, 20);
        private Vector2 bombsRemainingLoc   = new Vector2(540, 650);
        private Vector2 blewUpLoc           = new Vector2(580, 50);
        private Vector2 winLoc              = new Vector2(580, 50);

        /// <summary>
        /// Board sizes and bomb counts per difficulty; as public static fields they can be changed
        /// from outside before a round is built.
        /// </summary>
        public static int easyWidth     = 9;
        public static int easyHeight    = 9;
        public static int easyBombs     = 10;

        public static int mediumWidth   = 16;
        public static int mediumHeight  = 16;
        public static int mediumBombs   = 40;

        public static int hardWidth     = 30;
        public static int hardHeight    = 16;
        public static int hardBombs     = 99;

        /// <summary>
        /// Set once the round is decided, which starts the endGameWaitTime countdown before the
        /// fade.
        /// </summary>
        private bool waitingToFade = false;
        /// <summary>
        /// Seconds between the end of play and the start of the fade; it only counts down and is
        /// never reset within an instance.
        /// </summary>
        private float endGameWaitTime = 2.0f;
        private ExplosionParticleSystem particleExplosion;
        private ExplosionSmokeParticleSystem particleExplosionSmoke;

        #endregion

        public SoloGameplay(GraphicsDeviceManager gdm, Game1 game, GameState gameState, int triggeringPlayer)
            : base(gdm)
        {
            m_game = game;
            m_gameState = gameState;
            m_inputHandler = new SoloInputHandler(m_game);
            m_triggeringPlayer = triggeringPlayer;

            particleExplosion = new ExplosionParticleSystem(game, 1);
            particleExplosionSmoke = new ExplosionSmokeParticleSystem(game, 2);

            // Only the gamer whose PlayerIndex matches triggeringPlayer is added; if none matches,
            // this loop adds nobody.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if ((int)gamer.PlayerIndex == triggeringPlayer)
                {
                    PlayerInfo playerInfo = UpdateGamer(gamer);
                    playerInfo.Reset();
                    m_players.Add(playerInfo);
                    break;
                }
            }

            // The seed comes from a new generator each round, so board layouts vary between
            // rounds.
            Random random = new Random();
            int seed = random.Next();

            // Each solo difficulty takes its width, height and bomb count from the static fields
            // above.
            switch (gameState)
			{
				case GameState.SoloEasy:
					m_gameboard = new GameBoard(game, m_players, easyWidth, easyHeight, easyBombs, seed);
					break;

				case GameState.SoloMedium:
					m_gameboard = new GameBoard(game, m_players, mediumWidth, mediumHeight, mediumBombs, seed);
					break;

				case GameState.SoloHard:
					m_gameboard = new GameBoard(game, m_players, hardWidth, hardHeight, hardBombs, seed);
					break;
			}

            m_gameboard.Initialize();
            // Bomb reveals reach OnBombFound through this event, which is what sets m_gameLost.
            m_gameboard.BombFoundEvent += new GameBoard.BombFoundDelegate(OnBombFound);

            showingFireworks = false;
            fireworksTimer = 4.0f;
            fireworksParticles.Reset();

            GC.Collect();
        }


        private PlayerInfo UpdateGamer(Gamer gamer)
        {
            // PlayerInfo is cached on gamer.Tag, so a gamer keeps the same object across rounds
            // and it is built only once.
            PlayerInfo playerInfo = gamer.Tag as PlayerInfo;
            if (playerInfo == null)
            {
                playerInfo = new PlayerInfo();
                gamer.Tag = playerInfo;
                playerInfo.Gamertag = gamer.Gamertag;

                // Reading the profile can throw; any failure falls back to a default gamer
                // picture.
                try
                {
                    GamerProfile profile = gamer.GetProfile();
                    playerInfo.GamerPicture = profile.GamerPicture;
                }
                catch (Exception)
                {
                    playerInfo.GamerPicture = Game1.Instance.Content.Load<Texture2D>("Textures/DefaultGamerPicture");
                }
                if (gamer is SignedInGamer)
                {
                    playerInfo.NetworkPlayer = false;
                    playerInfo.ControllerIndex = ((SignedInGamer)gamer).PlayerIndex;
                }
            }
            return playerInfo;
        }

        public override bool Update(GameTime gameTime)
        {
            // Back during play forfeits the round: the player is marked dead and the fade starts
            // at once, skipping the end-of-game wait.
            if (CheckBackTriggered(m_players[0].ControllerIndex) && !fadingOut)
            {
                m_players[0].IsAlive = false;
                m_gameboard.FadeOut = true;
                fadingOut = true;
                currentTimer = 0.0f;
            }

            base.Update(gameTime);

            m_gameboard.Update(gameTime);

            particleExplosionSmoke.Update(gameTime);
            particleExplosion.Update(gameTime);

            if (!fadingOut && !waitingToFade)
            {
                // Input and timing run only while the round is undecided. Once it is lost or won,
                // the else branch runs a single time, because it sets waitingToFade.
                if (!m_gameLost && !m_gameboard.GameWin)
                {
                    m_inputHandler.Update(gameTime, m_gameboard, m_players[0]);

                    if (!m_timerStarted && m_gameboard.RevealedTiles > 0)
                    {
                        m_timerStarted = true;
                    }

                    if (m_timerStarted)
                    {
                        // Clamped so the stored time never exceeds 999 seconds.
                        m_timePassed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_timePassed > 999.0f)
                        {
                            m_timePassed = 999.0f;
                        }
                    }
                }
                else
                {
                    if (m_gameboard.GameWin)
                    {
                        // The board is centred, so each offset is half the screen space left after
                        // the tiles. With a 1280-pixel-wide screen, 32-pixel tiles and 9 columns,
                        // the X offset is (1280 - 288) / 2 = 496, and column 2 has its centre at 2
                        // * 32 + 496 + 16 = 576.
                        int boardXOffset = (GameBoard.XResolution - m_gameboard.Width * PixelsPerTile) / 2;
                        int boardYOffset = (GameBoard.YResolution - m_gameboard.Height * PixelsPerTile) / 2;

                        Vector2 tilePos = new Vector2((int)(m_gameboard.GameWonPosition.X * PixelsPerTile + boardXOffset) + (PixelsPerTile / 2),
                            (int)(m_gameboard.GameWonPosition.Y * PixelsPerTile + boardYOffset) + (PixelsPerTile / 2));

                        // Fireworks are placed at the centre of the tile recorded in
                        // GameWonPosition; a loss only sets waitingToFade.
                        fireworksParticles.SetParticleLocation(tilePos);
                        showingFireworks = true;
                    }

                    waitingToFade = true;
                }

            }

            if (!fadingOut && waitingToFade)
            {
                //wait time....
                endGameWaitTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Once the countdown drops below zero, the board fade begins and currentTimer
                // restarts from zero to time it.
                if (endGameWaitTime < 0)
                {
                    m_gameboard.FadeOut = true;
                    currentTimer = 0.0f;
                    fadingOut = true;
                }
            }

            // Once the fade has run for MaxTimeForFade, the results are stored for the end screen
            // and false tells the caller this screen is done.
            if (fadingOut && currentTimer >= MaxTimeForFade)
            {
                GameManager.GameStateData.GameState = GameState.SoloEnd;
                GameManager.GameStateData.PrevGameState = m_gameState;
                GameManager.GameStateData.TimePassed = m_timePassed;
                // The bombs remaining on the board at the end, whether the round was won, lost or
                // abandoned.
                GameManager.GameStateData.NumBombs = m_gameboard.BombsRemaining;
                GameManager.GameStateData.TriggeredBy = m_triggeringPlayer;
                return false;
            }

            return true;
        }

        public override void Render()
        {

            // The timer, HUD and board share one sprite batch; the particle systems render after
            // End through their own calls.
            spriteBatch.Begin();
            DrawTimer(m_gameboard, m_timePassed);

            DrawHUD(true);
            m_gameboard.Draw(spriteBatch);

            spriteBatch.End();

            particleExplosionSmoke.Render(Color.White);
            particleExplosion.Render(Color.White);

            base.Render();
        }

        /// <summary>
        /// Handles the board's bomb event. playerNum selects which PlayerInfo is marked dead, and
        /// the explosion and smoke start at the tile centre, computed the same way as the fireworks
        /// position in Update.
        /// </summary>
        private void OnBombFound(Vector2 bombPos, int playerNum)
        {
            bombExplode.Play();
            m_gameLost = true;

            foreach (PlayerInfo player in m_players)
            {
                if (player.PlayerNum == playerNum)
                {
                    player.IsAlive = false;
                }
            }

            int boardXOffset = (GameBoard.XResolution - m_gameboard.Width * PixelsPerTile) / 2;
            int boardYOffset = (GameBoard.YResolution - m_gameboard.Height * PixelsPerTile) / 2;

            Vector2 tilePos = new Vector2((int)(bombPos.X * PixelsPerTile + boardXOffset) + (PixelsPerTile / 2),
                (int)(bombPos.Y * PixelsPerTile + boardYOffset) + (PixelsPerTile / 2));

            particleExplosion.AddParticles(tilePos);
            particleExplosionSmoke.AddParticles(tilePos);
        }

        public GameBoard GameBoard { get { return m_gameboard; } }
    }
}
