/*
 * Runs a turn-based survival round in which players share one board, each with three lives and a
 * 15-second turn. After the base update, Update counts the turn clock in milliseconds and beeps
 * faster as the limit nears. On a timeout, it reveals a tile for the current player and passes the
 * turn. A wrong bomb costs a life, and at zero lives the player is out. When one player remains on
 * an uncleared board, the round moves through its wait and fade into SurvivorEnd. NextPlayersTurn
 * handles turn order, cursor hand-over and the clock reset, and the input handler calls it as
 * well.
 */
namespace XNA_Minesweeper.Menus
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.GamerServices;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Net;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class SurvivorGameplay : BaseOnlineGameplay
	{
		/// <summary>
		/// Turn length in milliseconds, matching the ElapsedGameTime.TotalMilliseconds used to
		/// advance the clock.
		/// </summary>
		private const float m_playerTurnLength = 15000.0f;

		private SurvivorInputHandler	m_inputHandler;

		private int						m_currentPlayerTurn;
		private int						m_prevPlayerTurn;
		private float					m_currPlayerTurnTimer;

		/// <summary>
		/// Point in the turn, in milliseconds, when the next beep is due; the first comes at 10
		/// seconds.
		/// </summary>
		private float					m_nextBeepTime = 10000.0f;
		private float					m_timerBeepDelay = 1000.0f; // time between time beeps

		private float					endGameWaitTime = 2.0f;
		/// <summary>
		/// One cursor texture per turn index, so m_currentPlayerTurn must stay below four when
		/// drawing.
		/// </summary>
		private Texture2D[]				m_playerCursors = new Texture2D[4];

		public SurvivorGameplay(GraphicsDeviceManager gdm, Game1 game, GameState gameState, List<PlayerInfo> players)
			: base(gdm, game, players, gameState, GameState.SurvivorMenu)
		{
			m_inputHandler	= new SurvivorInputHandler(m_game);

			m_playerCursors[0] = game.Content.Load<Texture2D>("Textures/Tiles/selection1");
			m_playerCursors[1] = game.Content.Load<Texture2D>("Textures/Tiles/selection2");
			m_playerCursors[2] = game.Content.Load<Texture2D>("Textures/Tiles/selection3");
			m_playerCursors[3] = game.Content.Load<Texture2D>("Textures/Tiles/selection4");

			// Local or Networked?
			if (networking.InGame == Networking.GameStatus.NotConnected)
			{
				StartLocalGame();
			}
			else
			{
				StartOnlineGame();
			}

			// Every player starts with three lives; this is set after the local or online game has
			// been started above.
			foreach(PlayerInfo player in players)
			{
				player.Lives = 3;
			}
		}

		/// <summary>
		/// For an action arriving over the network, the tile is revealed here before the shared
		/// check deducts a life and passes the turn.
		/// </summary>
		protected override void networking_PlayerAction(PlayerInfo playerInfo)
		{
			if (playerInfo.PressedA)
			{
				m_gameboard.RevealTile(playerInfo.CursorPos, playerInfo.PlayerNum);
			}
			m_inputHandler.CheckPlayerPressedA(playerInfo, m_gameboard, this, Players);
		}

		public void CheckPlayerPressedA(PlayerInfo playerInfo)
		{
			m_inputHandler.CheckPlayerPressedA(playerInfo, m_gameboard, this, Players);
		}


		/// <summary>
		/// The turn index is passed by ref, so the handler sees the field change as soon as
		/// NextPlayersTurn advances it.
		/// </summary>
		protected override void UpdateInputHandler(GameTime gameTime)
		{
			m_inputHandler.Update(gameTime, m_gameboard, this, Players, ref m_currentPlayerTurn);
		}

		public override bool Update(GameTime gameTime)
		{
			// A false from the base class ends this screen at once.
			if (!base.Update(gameTime))
			{
				return false;
			}

			if (!fadingOut && !waitingToFade)
			{


				// remember the player whose turn it is
				if (m_prevPlayerTurn != m_currentPlayerTurn)
				{
					m_prevPlayerTurn = m_currentPlayerTurn;
				}
				// The clock counts milliseconds and runs only while the round is in play.
				m_currPlayerTurnTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

				// At most one beep per frame. Each beep cuts the gap by 15%, so beeps fall at
				// 10000, 10850, 11572.5 and 12186.6 ms, growing closer until the turn ends.
				if (m_currPlayerTurnTimer > m_nextBeepTime)
				{
					timerBeep.Play();

					// update intervals between beeps
					m_timerBeepDelay = m_timerBeepDelay * 0.85f;
					m_nextBeepTime = m_nextBeepTime + m_timerBeepDelay;
				}

				// On a timeout, the tile returned by GetRandomDefaultTilePosition is revealed for
				// the current player, with the same life rules as a manual press.
				if (m_currPlayerTurnTimer > m_playerTurnLength)
				{
					m_nextBeepTime = 10000.0f; // reset time till first beep
					m_timerBeepDelay = 1000.0f; // reset interval of beeps

					m_gameboard.HidePotentialTiles();
					Vector2 randomTilePos = m_gameboard.GetRandomDefaultTilePosition();

					// The returned position is divided by PixelsPerTile to give the tile
					// coordinates that CursorPos and RevealTile use.
					randomTilePos.X /= PixelsPerTile;
					randomTilePos.Y /= PixelsPerTile;
					//make sure we reveal this on the server
					m_players[m_currentPlayerTurn].CursorPos = randomTilePos;
					m_players[m_currentPlayerTurn].NonclippedCursorPos = randomTilePos;
					m_gameboard.RevealTile(randomTilePos, m_currentPlayerTurn);

					// Row-major lookup with index = Y * Width + X; on a 16-wide board, tile (3, 2)
					// is entry 35.
					if (m_gameboard.Tiles[(int)randomTilePos.Y * m_gameboard.Width + (int)randomTilePos.X].VisibleType == TileType.TileBombWrong)
					{
						Players[m_currentPlayerTurn].Lives--;
						if (Players[m_currentPlayerTurn].Lives == 0)
							Players[m_currentPlayerTurn].IsAlive = false;
					}
					// Passes the turn, which also resets the clock and the beep schedule.
					NextPlayersTurn();

				}

				// On a cleared board the last-survivor check is skipped.
				if (!m_gameboard.BoardClear) // game not won yet
				{

					int alivePlayers = 0;
					foreach (PlayerInfo p in Players)
					{
						if (p.IsAlive)
						{
							alivePlayers += 1;
						}
					}

					// Exactly one player left alive ends the round with fireworks.
					if (alivePlayers == 1)
					{
						waitingToFade = true;
						ShowFireworksOnGameWin();
					}
				}

			}

			if (!fadingOut && waitingToFade)
			{
				// wait time....
				endGameWaitTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				// After endGameWaitTime seconds, the board fade starts and currentTimer restarts
				// to time it.
				if (endGameWaitTime < 0)
				{
					m_gameboard.FadeOut = true;
					currentTimer = 0.0f;
					fadingOut = true;
				}
			}

			// Once the fade has lasted MaxTimeForFade, the next state is set and false ends this
			// screen.
			if (fadingOut && currentTimer >= MaxTimeForFade)
			{
				GameManager.GameStateData.GameState = GameState.SurvivorEnd;
				return false;
			}

			return true;
		}


		public override void Render()
		{
			spriteBatch.Begin();
			DrawGameBoard();
			DrawHUD(true);
			spriteBatch.End();

			RenderParticles();

			base.Render();
		}

		protected override void DrawGameBoard()
		{
			if (m_gameboard != null)
			{
				m_gameboard.Draw(spriteBatch);

				int boardXOffset = (GameBoard.XResolution - m_gameboard.Width * PixelsPerTile) / 2;
				int boardYOffset = (GameBoard.YResolution - m_gameboard.Height * PixelsPerTile) / 2;
				// Only the current player's cursor is drawn: tile coordinates scaled to pixels,
				// then shifted by the centring offsets.
				Vector2 screenPosition = new Vector2(Players[m_currentPlayerTurn].CursorPos.X * PixelsPerTile, Players[m_currentPlayerTurn].CursorPos.Y * PixelsPerTile);


				// Cursor alpha follows the board's fade timer, falling from 1 toward 0 while
				// fading out and rising from 0 toward 1 otherwise; halfway through fadeTime it is
				// 0.5 either way.
				if (m_gameboard.fadeOut)
				{
					spriteBatch.Draw(m_playerCursors[m_currentPlayerTurn], new Rectangle((int)(screenPosition.X + boardXOffset), 
						(int)(screenPosition.Y + boardYOffset), PixelsPerTile, PixelsPerTile), 
						new Color(1, 1, 1, 1.0f - m_gameboard.currentTimer / GameBoard.fadeTime));
				}
				else
				{
					spriteBatch.Draw(m_playerCursors[m_currentPlayerTurn], new Rectangle((int)(screenPosition.X + boardXOffset), (int)(screenPosition.Y + boardYOffset), PixelsPerTile, PixelsPerTile), new Color(1, 1, 1, m_gameboard.currentTimer / GameBoard.fadeTime));
				}

			}
		}



		protected override void OnBombFound(Vector2 bombPos, int playerNum)
		{
			base.OnBombFound(bombPos, playerNum);
			bombExplode.Play();
		}

		public void NextPlayersTurn()
		{
			// Saved so the next player's cursor can start where the last one was.
			int previousPlayer = m_currentPlayerTurn;

			do
			{
                // Steps forward with wrap-around and skips dead players. With three players,
                // current player 2 and player 0 out, it tries 0 and then settles on 1.
                m_currentPlayerTurn = (m_currentPlayerTurn + 1) % m_players.Count();
			}
			while (!m_players[m_currentPlayerTurn].IsAlive);

			// The cursor position is handed to the new player, so play continues from the same
			// tile.
			m_players[m_currentPlayerTurn].CursorPos = m_players[previousPlayer].CursorPos;
			m_players[m_currentPlayerTurn].NonclippedCursorPos = m_players[previousPlayer].CursorPos;
			ResetTimer();
		}

		protected override void networking_PlayerLeft(object sender, GamerLeftEventArgs e)
		{
			base.networking_PlayerLeft(sender, e);

			// If the gamer who left held the turn, the turn passes on to the next living player.
			PlayerInfo leftPlayer = e.Gamer.Tag as PlayerInfo;
			if (m_players[m_currentPlayerTurn] == leftPlayer)
			{
				NextPlayersTurn();
			}
		}

		public void ResetTimer()
		{
			m_currPlayerTurnTimer = 0.0f;
			m_nextBeepTime = 10000.0f; // reset time till first beep
			m_timerBeepDelay = 1000.0f; // reset interval of beeps
		}

		/// <summary>
		/// Seconds left in the turn: with 12000 ms elapsed, (15000 - 12000) / 1000 = 3.
		/// </summary>
		public float GetCurrPlayerTimeRemaining()
		{
			return (m_playerTurnLength - m_currPlayerTurnTimer) / 1000.0f;
		}

		public float GetCurrPlayerMaxTime()
		{
			return m_playerTurnLength / 1000.0f;
		}

		public int CurrPlayerTurn
		{
			get
			{
				return m_currentPlayerTurn;
			}
		}
	}
}
