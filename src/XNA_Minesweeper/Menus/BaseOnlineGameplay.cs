/*
 * Shared gameplay shell for the board-based modes. The constructor resets every player, loads the
 * HUD backgrounds, explosion particles and a timer sound, and hooks four events of the Networking
 * singleton. A subclass constructor then calls StartLocalGame or StartOnlineGame to build the
 * GameBoard from a seed, and the board's BombFoundEvent drives OnBombFound, which spawns
 * explosions at the bomb's screen position. Update handles the back button, the particles, the
 * subclass input handler (only while not fading or waiting to fade) and the board, and for
 * networked games it also runs the all-dead check and the network pump. Session end, game end and
 * back all start the same fade by setting FadeOut, fadingOut and currentTimer = 0 together.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;

namespace XNA_Minesweeper.Menus
{
    public abstract class BaseOnlineGameplay : MenuBase
    {
        protected Game1 m_game;
        
        protected GameBoard m_gameboard;
        
        protected GameState m_gameState;
        /// <summary>
        /// State that the back button or a failed network update switches to; ZonesGameplay passes
        /// ZonesMenu.
        /// </summary>
        protected GameState m_menuState;

        protected Networking networking;
        protected bool isNetworkedGame;
       
        protected bool readyToMatchmake;
       
        /// <summary>
        /// Set once the round is decided but before the fade starts; while it is set, Update stops
        /// feeding input to the subclass handler.
        /// </summary>
        protected bool waitingToFade;
        protected SoundEffect timerBeep;

        ExplosionParticleSystem particleExplosion;
        ExplosionSmokeParticleSystem particleExplosionSmoke;

        public BaseOnlineGameplay(GraphicsDeviceManager gdm, Game1 game, List<PlayerInfo> players,
            GameState gameState, GameState menuState)
            : base(gdm)
        {
            m_game = game;
            m_gameState = gameState;
            m_menuState = menuState;
            m_players = players;

            // Reset clears the cursor, score, alive flag and lives (to 0) left over from an
            // earlier round, so modes such as ZonesGameplay set Lives after this constructor
            // returns.
            foreach (PlayerInfo player in m_players)
            {
                player.Reset();
            }

            // init the explosion effect
            particleExplosion = new ExplosionParticleSystem(game, 1);
            particleExplosionSmoke = new ExplosionSmokeParticleSystem(game, 2);

            m_playerHUDBGs[0] = game.Content.Load<Texture2D>("Textures/HUD/Player1BG");
            m_playerHUDBGs[1] = game.Content.Load<Texture2D>("Textures/HUD/Player2BG");
            m_playerHUDBGs[2] = game.Content.Load<Texture2D>("Textures/HUD/Player3BG");
            m_playerHUDBGs[3] = game.Content.Load<Texture2D>("Textures/HUD/Player4BG");

            timerBeep = game.Content.Load<SoundEffect>("SFX/timeSound");

            // The handlers are attached to a singleton that outlives this screen, so they keep
            // firing on this object until Dispose detaches them.
            networking = Networking.Instance;
            networking.PlayerLeft += new EventHandler<GamerLeftEventArgs>(networking_PlayerLeft);
            networking.GameEnded += new EventHandler<GameEndedEventArgs>(networking_GameEnded);
            networking.PlayerAction += new Networking.PlayerActionHandler(networking_PlayerAction);
            networking.NetworkSessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(networking_NetworkSessionEnded);

            // Every fade start sets currentTimer back to 0, and ZonesGameplay treats a value of 1
            // or more as a finished fade.
            currentTimer = 1;

            showingFireworks = false;
            fireworksTimer = 4f;
            fireworksParticles.Reset();
            // force garbage collection before starting the game, since the menus/video are loaded
            // after the constructor is called it will make the gameplay have less spikes
            GC.Collect();
        }

        public void Dispose()
        {
            // These are new delegates over the same target and method; C# delegate equality lets
            // -= remove the ones added in the constructor.
            networking.PlayerLeft -= new EventHandler<GamerLeftEventArgs>(networking_PlayerLeft);
            networking.GameEnded -= new EventHandler<GameEndedEventArgs>(networking_GameEnded);
            networking.PlayerAction -= new Networking.PlayerActionHandler(networking_PlayerAction);
            networking.NetworkSessionEnded -= new EventHandler<NetworkSessionEndedEventArgs>(networking_NetworkSessionEnded);
        }

        /// <summary>
        /// A lost session ends play the same way as back does in a local game. Clearing
        /// isNetworkedGame stops Update from pumping the network or running the survivor check
        /// afterwards.
        /// </summary>
        void networking_NetworkSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            m_gameboard.FadeOut = true;
            fadingOut = true;
            currentTimer = 0;

            isNetworkedGame = false;
        }

        protected void StartLocalGame()
        {
            // The default Random constructor seeds from the system clock, so local boards differ
            // between rounds.
            Random rand = new Random();

            InitializeGameBoard(rand.Next());
        }

        protected void StartOnlineGame()
        {
            // Building from networking.Seed gives each peer the same board. A zero seed builds
            // nothing here, which is why Update null-checks m_gameboard before updating it.
            if (networking.Seed != 0)
            {
                InitializeGameBoard(networking.Seed);
            }

            isNetworkedGame = true;
        }

        protected virtual void networking_PlayerAction(PlayerInfo playerInfo)
        {
            // do nothing
        }

        /// <summary>
        /// Each call creates a fresh board and subscribes OnBombFound on it, so every bomb the
        /// board reports produces an explosion and any mode override runs.
        /// </summary>
        protected void InitializeGameBoard(int seed)
        {
            m_gameboard = new GameBoard(m_game,
                                    Players,
                                    30, 16,
                                    75, seed);
            m_gameboard.Initialize();
            m_gameboard.BombFoundEvent += new GameBoard.BombFoundDelegate(OnBombFound);
        }

        protected virtual void networking_PlayerLeft(object sender, GamerLeftEventArgs e)
        {
            // Requires e.Gamer.Tag to hold this gamer's PlayerInfo. Marking the player out of the
            // game and dead lets the all-dead check in Update end a networked round once everyone
            // has left.
            PlayerInfo player = e.Gamer.Tag as PlayerInfo;
            player.InGame = false;
            player.IsAlive = false;
        }

        void networking_GameStarted(object sender, GameStartedEventArgs e)
        {
           
        }

        /// <summary>
        /// Starts the same fade as a lost session and stops further network pumping.
        /// </summary>
        void networking_GameEnded(object sender, GameEndedEventArgs e)
        {
            isNetworkedGame = false;

            m_gameboard.FadeOut = true;
            fadingOut = true;
            currentTimer = 0;

            isNetworkedGame = false;
        }

        /// <summary>
        /// Returns false when this screen should be left, which happens on a failed network update;
        /// true keeps it running. Back switches GameState to m_menuState at once, either after
        /// leaving the network game or, offline, after starting the fade once.
        /// </summary>
        public override bool Update(GameTime gameTime)
        {
            if (IsBackTriggered())
            {
                if (isNetworkedGame)
                {
                    networking.LeaveGame();

                    // if you're not the host, you've left the session, so stop the networking services
                    if (!networking.IsHost)
                        networking.Reset();
                }
                else
                {
                    if (!fadingOut)
                    {
                        m_gameboard.FadeOut = true;
                        fadingOut = true;
                        currentTimer = 0;
                    }
                }
                GameManager.GameStateData.GameState = m_menuState;
            }
            
            base.Update(gameTime);
            particleExplosionSmoke.Update(gameTime);
            particleExplosion.Update(gameTime);

            // Input is ignored while waiting or fading, so no move can land after the result is
            // decided.
            if (!fadingOut && !waitingToFade)
            {
                UpdateInputHandler(gameTime);
            }

            if (m_gameboard != null)
            {
                m_gameboard.Update(gameTime);
            }

            if (isNetworkedGame)
            {
                // Determine if no players are in the game, if so, transition out early
                bool noPlayersAlive = true;
                foreach (PlayerInfo player in m_players)
                {
                    if (player.IsAlive)
                        noPlayersAlive = false;
                }

                // The previous state and the remaining bomb count are stored for EndGameMenu,
                // which reads PrevGameState and NumBombs. waitingToFade hands the ending to the
                // subclass's own countdown and fade.
                if (noPlayersAlive)
                {
                    GameManager.GameStateData.PrevGameState = m_gameState;
                    GameManager.GameStateData.NumBombs = m_gameboard.BombsRemaining;

                    waitingToFade = true;
                }

                // The network update receives the board. A false result abandons the game and
                // returns to m_menuState without the fade.
                if (!networking.Update(true, m_gameboard))
                {
                    GameManager.GameStateData.GameState = m_menuState;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps the board's winning tile to the pixel centre of that tile. The board is centred on
        /// screen, so each offset is half the unused width or height. For example, a 1280-pixel
        /// width and 30 tiles of 32 pixels give (1280 - 960) / 2 = 160, and tile X = 2 lands at 2 *
        /// 32 + 160 + 16 = 240.
        /// </summary>
        protected void ShowFireworksOnGameWin()
        {
            // get pixel offset
            int iFramePixelOffsetX = (GameBoard.XResolution -
                m_gameboard.Width * PixelsPerTile) / 2;
            int iFramePixelOffsetY = (GameBoard.YResolution -
                m_gameboard.Height * PixelsPerTile) / 2;

            Vector2 fireworksPos = new Vector2(
                    (int)(m_gameboard.GameWonPosition.X * PixelsPerTile +
                        iFramePixelOffsetX) + (PixelsPerTile / 2),
                    (int)(m_gameboard.GameWonPosition.Y * PixelsPerTile +
                        iFramePixelOffsetY) + (PixelsPerTile / 2));

            fireworksParticles.SetParticleLocation(fireworksPos);
            showingFireworks = true;
        }

        protected void RenderParticles()
        {
            particleExplosionSmoke.Render(Color.White);
            particleExplosion.Render(Color.White);
        }

        /// <summary>
        /// bombPos is in tiles and is mapped to the tile's pixel centre with the same centring as
        /// ShowFireworksOnGameWin; playerNum is not used here. Overrides call this base method to
        /// keep the explosion.
        /// </summary>
        protected virtual void OnBombFound(Vector2 bombPos, int playerNum)
        {
            int iFramePixelOffsetX = (GameBoard.XResolution -
                m_gameboard.Width * PixelsPerTile) / 2;
            int iFramePixelOffsetY = (GameBoard.YResolution -
                m_gameboard.Height * PixelsPerTile) /
                2;

            // create explosion
            Vector2 explosionPos = new Vector2(
                (int)(bombPos.X * PixelsPerTile +
                    iFramePixelOffsetX) + (PixelsPerTile / 2),
                (int)(bombPos.Y * PixelsPerTile +
                    iFramePixelOffsetY) + (PixelsPerTile / 2));

            particleExplosion.AddParticles(explosionPos);
            particleExplosionSmoke.AddParticles(explosionPos);
        }

        /// <summary>
        /// Update calls this only while neither fadingOut nor waitingToFade is set.
        /// </summary>
        protected abstract void UpdateInputHandler(GameTime gameTime);

        public GameBoard GameBoard
        {
            get
            {
                return m_gameboard;
            }
        }

        protected abstract void DrawGameBoard();
    }
}
