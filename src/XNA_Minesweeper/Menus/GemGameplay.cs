/*
 * Runs the gem mode as a turn-based game on one shared board. Each Update advances the particles,
 * runs the active player's turn clock, moves flying gem icons toward their HUD slots and checks
 * for a win. A timed-out turn reveals a random covered tile for that player and passes the turn
 * through NextPlayersTurn, which resets the clock. Once no bombs remain, a two-second pause and a
 * fade lead to the GemEnd state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace XNA_Minesweeper.Menus
{
	/// <summary>
	/// The GemGameplay class creates the player interface for the
	/// GemGameplay mode.
	/// </summary>
	public class GemGameplay : BaseOnlineGameplay
	{

		/// <summary>
		/// Beep schedule in milliseconds of turn time: the first beep comes just after 10000, and
		/// each beep cuts the gap by 15 percent, so beeps fall at about 10000, 10850, 11572.5 and
		/// ever closer until the turn ends.
		/// </summary>
		private float m_nextBeepTime = 10000f;
		private float m_timerBeepDelay = 1000f;

        private const float m_playerTurnLength = 15000f;

		/// <summary>
		/// This GemInputHandler facilitates user input for this particular mode.
		/// </summary>
		private GemInputHandler m_inputHandler = null;

		/// <summary>
		/// Tracks whichever player's turn it is.
		/// </summary>
		private int m_currentPlayerTurn = 0;

		/// <summary>
		/// Tracks the last player's turn.
		/// </summary>
		private int m_prevPlayerTurn = 0;

		/// <summary>
		/// Tracks how long a player's turn has lasted.
		/// </summary>
		private float m_currPlayerTurnTimer = 0;

		/// <summary>
		/// Tracks how long to wait for during endgame.
		/// </summary>
		float endGameWaitTime = 2;

		/// <summary>
		/// AnimationSystem for gemfound animation
		/// </summary>
		GemParticleSystem particleGem;


		/// <summary>
		/// AnimationSystem for gemsmokeanimation
		/// </summary>
		GemSmokeParticleSystem particleGemSmoke;

		/// <summary>
		/// Indexed by turn number, so cursors exist for four player slots.
		/// </summary>
		Texture2D[] m_playerCursors = new Texture2D[4];

        /// <summary>
        /// A NotConnected networking status starts a local game, any other status an online one;
        /// textures and particle systems are loaded first.
        /// </summary>
        public GemGameplay(GraphicsDeviceManager gdm, Game1 game, GameState gameState, List<PlayerInfo> players)
            : base(gdm, game, players, gameState, GameState.GemMenu)
        {
			// Create the input handler
			m_inputHandler = new GemInputHandler(m_game);

			// Load cursor sprites
			m_playerCursors[0] = game.Content.Load<Texture2D>("Textures/Tiles/selection1");
			m_playerCursors[1] = game.Content.Load<Texture2D>("Textures/Tiles/selection2");
			m_playerCursors[2] = game.Content.Load<Texture2D>("Textures/Tiles/selection3");
			m_playerCursors[3] = game.Content.Load<Texture2D>("Textures/Tiles/selection4");

			particleGem = new GemParticleSystem(game, 1);

			particleGemSmoke = new GemSmokeParticleSystem(game, 2);

			// Start the game depending on if we're in local or network mode
			if (networking.InGame == Networking.GameStatus.NotConnected)
			{
				// local mode
				StartLocalGame();
			}
			else
			{
				// network mode
				StartOnlineGame();
			}
		}

		protected override void networking_PlayerAction(PlayerInfo playerInfo)
		{
			// Reveals only a still-covered tile; the index is row-major, so cursor (3, 2) on a
			// board 10 wide gives 2 * 10 + 3 = 23. The input handler runs either way.
			if (playerInfo.PressedA && m_gameboard.Tiles[(int)playerInfo.CursorPos.Y * m_gameboard.Width + (int)playerInfo.CursorPos.X].VisibleType == TileType.TileDefault)
			{
				m_gameboard.RevealTile(playerInfo.CursorPos, playerInfo.PlayerNum);
			}

			m_inputHandler.CheckPlayerPressedA(playerInfo, m_gameboard, this, Players);
		}

		public void CheckPlayerPressedA(PlayerInfo playerInfo)
		{
			m_inputHandler.CheckPlayerPressedA(playerInfo, m_gameboard, this, Players);
		}

		protected override void UpdateInputHandler(GameTime gameTime)
		{
			m_inputHandler.Update(gameTime, m_gameboard, this, Players, ref m_currentPlayerTurn);
		}

        public override bool Update(GameTime gameTime)
        {

            // If the base update ends this screen, flying gems are cleared and false is returned.
            if (!base.Update(gameTime))
            {
				foreach (PlayerInfo p in m_players)
					p.GemAnimation = null;
                return false;
            }

			particleGem.Update(gameTime);
			particleGemSmoke.Update(gameTime);

			if (!fadingOut && !waitingToFade)
			{
				float elapsedTime = (float)(gameTime.ElapsedGameTime.TotalMilliseconds) / 1000;
				if (m_prevPlayerTurn != m_currentPlayerTurn)
				{
					m_prevPlayerTurn = m_currentPlayerTurn;
				}
				m_currPlayerTurnTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
				if (m_currPlayerTurnTimer > m_nextBeepTime)
				{
					timerBeep.Play();
					m_timerBeepDelay *= 0.85f;
					m_nextBeepTime += m_timerBeepDelay;
				}
				// On timeout the beep schedule resets here and the turn timer later, through
				// ResetTimer.
				if (m_currPlayerTurnTimer > m_playerTurnLength)
				{
					m_nextBeepTime = 10000f;
					m_timerBeepDelay = 1000f;

					// Pass the turn, reveal a random tile
					m_gameboard.HidePotentialTiles();

                    // The position is divided by PixelsPerTile to get tile coordinates, so at 32
                    // pixels per tile (96, 64) becomes (3, 2); both cursor fields move there.
                    Vector2 coordinate = m_gameboard.GetRandomDefaultTilePosition();
                    coordinate.X = coordinate.X / PixelsPerTile;
                    coordinate.Y = coordinate.Y / PixelsPerTile;
                    m_players[m_currentPlayerTurn].CursorPos = coordinate;
                    m_players[m_currentPlayerTurn].NonclippedCursorPos = coordinate;
					m_gameboard.RevealTile(coordinate, m_currentPlayerTurn);

					// A forced reveal showing TileBombWrong gives the current player one point.
					if (m_gameboard.Tiles[(int)coordinate.Y * m_gameboard.Width + (int)coordinate.X].VisibleType == TileType.TileBombWrong)
					{
						Players[m_currentPlayerTurn].Score += 1;
						Players[m_currentPlayerTurn].IsScoreDirty = true;
					}

					// Increase currentPlayerTurn
					NextPlayersTurn();
				}

				foreach (PlayerInfo p in m_players)
				{
					if (p.GemAnimation != null)
					{
						// An icon within 10 pixels of the player's HUD slot lands, with sound and
						// particles; otherwise it moves toward it at 1000 pixels per second.
						Vector2 destination = new Vector2(playerIndexLeft[p.PlayerNum] + 48f, viewportTop + 22f);
						Vector2 gempos = p.GemAnimation.Value;
						if ((destination - gempos).Length() < 10f)
						{
							gemSmallSound.Play();
							p.GemAnimation = null;
							particleGem.AddParticles(destination + new Vector2(22f, 22f));
						}
						else
						{
							Vector2 dir = destination - gempos;
							dir.Normalize();
							p.GemAnimation = gempos + dir * elapsedTime * 1000;
						}
					}
				}

                // Test if game is over.
                if (!fadingOut && m_gameboard.BombsRemaining == 0)
                {
					foreach (PlayerInfo p in m_players)
						p.GemAnimation = null;

					ShowFireworksOnGameWin();
					waitingToFade = true;
                }
            }
			if (!fadingOut && waitingToFade)
			{
				// The end pause counts down in seconds, unlike the millisecond turn timer.
				endGameWaitTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (endGameWaitTime < 0)
				{
					m_gameboard.FadeOut = true;
					currentTimer = 0;
					fadingOut = true;
				}
			}
			// Once the fade has run its full time, the state becomes GemEnd and Update returns
			// false.
			if (fadingOut && currentTimer >= MaxTimeForFade)
			{
				GameManager.GameStateData.GameState = GameState.GemEnd;
				return false;
			}
            return true;
        }

		public override void Render()
		{
			// Particles are drawn after the sprite batch ends, so they appear over the board and
			// HUD.
			spriteBatch.Begin();
			DrawGameBoard();
			DrawHUD(true);
			spriteBatch.End();

			particleGemSmoke.Render(Color.Pink);
			particleGem.Render(Color.White);

			base.Render();
		}

		/// <summary>
		/// This render method procedurally generates the gameboard.
		/// </summary>
		protected override void DrawGameBoard()
		{
			if (m_gameboard != null)
			{
				m_gameboard.Draw(spriteBatch);
				// Offsets centre the grid: a 1280-wide screen and a 20-tile row of 32 pixels give
				// (1280 - 640) / 2 = 320.
				float xGridDiff = (GameBoard.XResolution - (m_gameboard.Width * PixelsPerTile))/2;
				float yGridDiff = (GameBoard.YResolution - (m_gameboard.Height * PixelsPerTile))/2;
				Vector2 drawPosition = new Vector2(Players[m_currentPlayerTurn].CursorPos.X * PixelsPerTile, Players[m_currentPlayerTurn].CursorPos.Y * PixelsPerTile);
				// The cursor follows the board fade: alpha is 1 - currentTimer / fadeTime while
				// fading out, currentTimer / fadeTime otherwise.
				if (m_gameboard.fadeOut)
					spriteBatch.Draw(m_playerCursors[m_currentPlayerTurn], new Rectangle((int)(drawPosition.X + xGridDiff), (int)(drawPosition.Y + yGridDiff), PixelsPerTile, PixelsPerTile), new Color(1f, 1f, 1f, 1 - (m_gameboard.currentTimer/GameBoard.fadeTime)));
				else
					spriteBatch.Draw(m_playerCursors[m_currentPlayerTurn], new Rectangle((int)(drawPosition.X + xGridDiff), (int)(drawPosition.Y + yGridDiff), PixelsPerTile, PixelsPerTile), new Color(1f, 1f, 1f, m_gameboard.currentTimer/GameBoard.fadeTime));
			}
		}


		/// <summary>
		/// Spawns the gem effects and plays the gem sound where a bomb was found.
		/// </summary>
		/// <param name='bombPos'></param>
		/// <param name='playerNum'></param>
		protected override void OnBombFound(Vector2 bombPos, int playerNum)
		{
			float xGridDiff = (GameBoard.XResolution - (m_gameboard.Width * PixelsPerTile))/2;
			float yGridDiff = (GameBoard.YResolution - (m_gameboard.Height * PixelsPerTile))/2;
			// Tile coordinates become the screen centre of the tile, with the same offsets as
			// DrawGameBoard, so effects start on the bomb.
			Vector2 drawPosition = new Vector2((int)(bombPos.X * PixelsPerTile + xGridDiff) + (PixelsPerTile / 2), (int)(bombPos.Y * PixelsPerTile + yGridDiff) + (PixelsPerTile / 2));
			particleGem.AddParticles(drawPosition);
			particleGemSmoke.AddParticles(drawPosition);
			gemSound.Play();
		}

		/// <summary>
		/// Move turn to the next player who is still alive.
		/// </summary>
		public void NextPlayersTurn()
		{
			int lastTurn = m_currentPlayerTurn;
			do
			{
				// Wraps around and skips players not alive; with four players and turn 3, the next
				// candidate is 0.
				m_currentPlayerTurn = (m_currentPlayerTurn + 1) % m_players.Count;
			}
			while (!m_players[m_currentPlayerTurn].IsAlive);

			// The new player's cursor starts where the last one's was; both fields take CursorPos.
			m_players[m_currentPlayerTurn].CursorPos = m_players[lastTurn].CursorPos;
			m_players[m_currentPlayerTurn].NonclippedCursorPos = m_players[lastTurn].CursorPos;

			ResetTimer();
		}

        protected override void networking_PlayerLeft(object sender, GamerLeftEventArgs e)
        {
            base.networking_PlayerLeft(sender, e);
            PlayerInfo playerInfo = e.Gamer.Tag as PlayerInfo;

            // The turn only moves on if the leaving player held it.
            if (m_players[m_currentPlayerTurn] == playerInfo)
				NextPlayersTurn();
        }

		public void ResetTimer()
		{
			m_currPlayerTurnTimer = 0;
			m_nextBeepTime = 10000f;
			m_timerBeepDelay = 1000f;
		}

		/// <summary>
		/// Get the amount of time the current player has for his/her current turn
		/// </summary>
		/// <returns> Time left in seconds </returns>
		public float GetCurrPlayerTimeRemaining()
		{
			// Converts milliseconds left to seconds: 12500 elapsed gives (15000 - 12500) / 1000 =
			// 2.5.
			return (m_playerTurnLength - m_currPlayerTurnTimer) / 1000;
		}

		public float GetCurrPlayerMaxTime()
		{
			return (m_playerTurnLength / 1000f);
		}
		public int CurrPlayerTurn
		{
			get { return m_currentPlayerTurn; }
		}
	}
}
