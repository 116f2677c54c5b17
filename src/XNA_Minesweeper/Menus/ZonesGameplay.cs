/*
 * Runs the zones mode on top of BaseOnlineGameplay. Every player starts with three lives, and the
 * board is started locally or online depending on the network state. Remote actions reveal tiles
 * tagged with the acting player's number or place flags. Each bomb costs its finder a life, and
 * the round is lost once every player is dead. Update waits for a win or loss, shows fireworks on
 * a win, counts down two seconds, then fades and switches to ZonesEnd once currentTimer reaches 1.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNA_Minesweeper.Menus
{
    public class ZonesGameplay : BaseOnlineGameplay
    {
        const string strGameOver = "Game Over For All!";
        const string strWin = "Win++!";

        ZonesInputHandler m_inputHandler;
        
        bool m_gameLost;
        float endGameWaitTime = 2f;

        public ZonesGameplay(GraphicsDeviceManager gdm, Game1 game, GameState gameState,
            List<PlayerInfo> players) 
            : base(gdm, game, players, gameState, GameState.ZonesMenu)
        {
            m_inputHandler = new ZonesInputHandler(m_game);

            // Set after the base constructor, whose Reset leaves Lives at 0.
            foreach (PlayerInfo player in players)
                player.Lives = 3;

            if (networking.InGame == Networking.GameStatus.NotConnected)
            {
                StartLocalGame();
            }
            else
            {
                StartOnlineGame();
            }
        }

        protected override void networking_PlayerAction(PlayerInfo playerInfo)
        {
            // A and X can both be set in one action, in which case the reveal is applied before
            // the flag.
            if (playerInfo.PressedA)
            {
                // pass in player num so we can assign tiles to players
                m_gameboard.RevealTile(playerInfo.CursorPos, playerInfo.PlayerNum);
            }
            if (playerInfo.PressedX)
            {
                m_gameboard.PlaceFlag(playerInfo.CursorPos);
            }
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
            }
        }

        public override bool Update(GameTime gameTime)
        {
            if (!base.Update(gameTime))
                return false;

            if (!fadingOut && !waitingToFade)
            {
                if (m_gameboard.GameWin || m_gameLost)
                {
                    waitingToFade = true;

                    // always display win/or lose animation, no matter single or online
                    if (m_gameboard.GameWin)
                    {
                        ShowFireworksOnGameWin();
                    }
                }
            }


            // The base also sets waitingToFade when every networked player is dead, so that case
            // runs this same two-second countdown.
            if (!fadingOut && waitingToFade)
            {
                endGameWaitTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (endGameWaitTime < 0)
                {
                    // start fade-out after playing animation for 2 seconds
                    m_gameboard.FadeOut = true;
                    currentTimer = 0;
                    fadingOut = true;
                }
            }

            // The base and this method restart currentTimer at 0 on every fade start; reaching 1
            // ends the screen.
            if (fadingOut && currentTimer >= 1f)
            {
                GameManager.GameStateData.GameState = GameState.ZonesEnd;
                return false;
            }

            return true;
        }

        protected override void UpdateInputHandler(GameTime gameTime)
        {
            m_inputHandler.Update(gameTime, m_gameboard, Players);
        }

        /// <summary>
        /// With two players at 3 lives, player 1's third bomb drops their Lives to 0 and kills
        /// them, leaving count at 1 of 2. The round continues until the other player also dies.
        /// </summary>
        protected override void OnBombFound(Vector2 bombPos, int playerNum)
        {
            base.OnBombFound(bombPos, playerNum);

            bombExplode.Play();

            int count = 0;

            foreach (PlayerInfo player in Players)
            {
                if (player.PlayerNum == playerNum)
                {
                    player.Lives--;
                    if (player.Lives == 0)
                    {
                        player.IsAlive = false;
                    }
                }
                if (!player.IsAlive)
                    count++;
            }

            if (count == Players.Count)
            {
                m_gameLost = true;
            }
        }

        /// <summary>
        /// Adds one point to every player with that number. Score is what ZonesScoreComparer ranks
        /// on the end screen.
        /// </summary>
        public void TileRevealed(int playerNum)
        {
            foreach (PlayerInfo player in m_players)
            {
                if (player.PlayerNum == playerNum)
                {
                    player.Score++;
                }
            }
        }
    }
}
