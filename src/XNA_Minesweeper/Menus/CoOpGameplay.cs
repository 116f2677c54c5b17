/*
 * Runs the cooperative minesweeper mode on one shared board. Reveals and flags come from local
 * input through CoopInputHandler, or from networked PlayerAction events when connected. Hitting a
 * bomb removes only that player: the round is lost once every player is out, and won when the
 * board reports GameWin. Either outcome records state and time in GameManager.GameStateData, waits
 * two seconds, then fades out until currentTimer reaches 1, and finally returns false so
 * GameManager switches to the CoOpEnd screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace XNA_Minesweeper.Menus
{
    public class CoOpGameplay : BaseOnlineGameplay
    {
        const String strGameOver = "Game Over For All!";
        const String strWin = "Win++!";

        CoopInputHandler m_inputHandler;
        GameState gameState;

        bool m_gameLost;
        bool m_timerStarted;
        float m_timePassed;

        /// <summary>
        /// Seconds to wait after the round ends before the fade begins.
        /// </summary>
        float endGameWaitTime = 2f;

        public CoOpGameplay(GraphicsDeviceManager gdm, Game1 game, GameState gameState, List<PlayerInfo> players)
            : base(gdm, game, players, gameState, GameState.CoOpMenu)
        {
            m_inputHandler = new CoopInputHandler(m_game);
            // A local game starts when networking reports no connection; otherwise the online game
            // starts.
            if (networking.InGame == Networking.GameStatus.NotConnected)
                StartLocalGame();
            else
            {
                StartOnlineGame();
            }
            this.gameState = gameState;
        }

        /// <summary>
        /// A reveals the tile under the player's cursor and credits that player; X places a flag
        /// there.
        /// </summary>
        protected override void networking_PlayerAction(PlayerInfo playerInfo)
        {
            if (playerInfo.PressedA)
                m_gameboard.RevealTile(playerInfo.CursorPos, playerInfo.PlayerNum);

            if (playerInfo.PressedX)
                m_gameboard.PlaceFlag(playerInfo.CursorPos);
        }

        public override bool Update(GameTime gameTime)
        {
            if (!base.Update(gameTime))
                return false;

            if (!fadingOut && !waitingToFade)
            {
                // The clock starts only once the first tile is revealed.
                if (!m_timerStarted && m_gameboard.RevealedTiles > 0)
                    m_timerStarted = true;

                if (m_timerStarted)
                {
                    m_timePassed += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // Capped at 999 seconds.
                    if (m_timePassed > 999)
                        m_timePassed = 999;
                }

                // Runs once: setting waitingToFade keeps this block from running again.
                if (m_gameboard.GameWin || GameLost)
                {
                    GameManager.GameStateData.PrevGameState = gameState;
                    GameManager.GameStateData.TimePassed = m_timePassed;

                    if (m_gameboard.GameWin)
                        ShowFireworksOnGameWin();

                    waitingToFade = true;
                }
            }

            if (!fadingOut && waitingToFade)
            {
                endGameWaitTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (endGameWaitTime < 0)
                {
                    m_gameboard.FadeOut = true;
                    // Resetting the timer makes the fade last until currentTimer reaches 1.
                    currentTimer = 0;
                    fadingOut = true;
                }
            }

            if (fadingOut && currentTimer >= 1f)
            {
                GameManager.GameStateData.GameState = GameState.CoOpEnd;
                // Reports 0 bombs on a win and the board's remaining bombs on a loss.
                GameManager.GameStateData.NumBombs = (m_gameboard.GameWin)? 0 : m_gameboard.BombsRemaining;

                return false;
            }

            return true;
        }

        public override void Render()
        {
            spriteBatch.Begin();
            DrawTimer(m_gameboard, m_timePassed);
            DrawGameBoard();
            DrawHUD(true);
            spriteBatch.End();

            RenderParticles();
            base.Render();
        }

        protected override void DrawGameBoard()
        {
            if (m_gameboard != null)
                m_gameboard.Draw(spriteBatch);    
        }

        protected override void UpdateInputHandler(GameTime gameTime)
        {
            m_inputHandler.Update(gameTime, m_gameboard, Players);
        }

        /// <summary>
        /// Marks the player who hit the bomb as out and counts everyone already out. With 3
        /// players, one already out and a second hitting a bomb, the count is 2 of 3 and play
        /// continues.
        /// </summary>
        protected override void OnBombFound(Vector2 bombPos, int playerNum)
        {
            base.OnBombFound(bombPos, playerNum);
            bombExplode.Play();
            int numPlayersOut = 0;
            foreach (PlayerInfo player in Players)
            {
                if (player.PlayerNum == playerNum)
                {
                    player.IsAlive = false;
                    numPlayersOut++;
                }
                else if (!player.IsAlive)
                    numPlayersOut++;
            }

            // The game is lost only when every player is out.
            if (numPlayersOut == Players.Count)
                m_gameLost = true;
        }

        public bool GameLost
        {
            get { return m_gameLost; }
        }
    }
}
