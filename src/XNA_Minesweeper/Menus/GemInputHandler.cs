/*
 * Handles local input for the gem mode's turn order. Each frame it hides the board's
 * potential-tile display, then serves only the local, in-game player whose PlayerNum matches
 * currentPlayerTurn. That player's cursor, B and A-battle input are processed. When this machine
 * has no network gamer for the player or is the host, an A press is resolved against the tile
 * under the cursor: a TileBombWrong tile scores a gem and restarts the timer, and anything else
 * passes the turn through GemGameplay.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XNA_Minesweeper.Menus
{
    public class GemInputHandler : BaseInputHandler
    {
        public GemInputHandler(Game1 game)
            : base(game)
        {

        }

        /// <summary>
        /// currentPlayerTurn is passed by ref but is not changed here; turns advance through
        /// gameplay. The loop stops after a resolved A press.
        /// </summary>
        public void Update(GameTime gameTime, GameBoard gameBoard, GemGameplay gameplay,
                List<PlayerInfo> players, ref int currentPlayerTurn)
        {
            gameBoard.HidePotentialTiles();
            foreach (PlayerInfo player in players)
            {
                if (!player.NetworkPlayer && player.PlayerNum == currentPlayerTurn &&
                    player.InGame)
                {
                    MoveCursor(gameTime, game, gameBoard, player, null);
                    CheckBButtonPressed(gameTime, gameBoard, player);
                    CheckAButtonBattle(gameBoard, player);

                    if (player.NetworkGamer == null || player.NetworkGamer.IsHost)
                    {
                        if (CheckPlayerPressedA(player, gameBoard, gameplay, players))
                            break;
                    }
                }
            }
        }

        public bool CheckPlayerPressedA(PlayerInfo player, GameBoard gameBoard,
            GemGameplay gameplay, List<PlayerInfo> players)
        {
            if (player.PressedA)
            {
                // The tile index is row-major, so on a 30-wide board cursor (4, 2) reads tile 2 *
                // 30 + 4 = 64. The method returns PressedA whether or not a gem was found.
                if (gameBoard.Tiles[(int)player.CursorPos.Y * gameBoard.Width + (int)player.CursorPos.X].VisibleType
                    == TileType.TileBombWrong)
                {
                    player.Score++;
                    player.IsScoreDirty = true;
                    int iFramePixelOffsetX = (GameBoard.XResolution - gameBoard.Width * GameBoard.m_tileWidth) / 2;
                    int iFramePixelOffsetY = (GameBoard.YResolution - gameBoard.Height * GameBoard.m_tileHeight) / 2;
                    // Places the animation at the tile's top-left pixel, including the centring
                    // offset, shifted 10 pixels up and left.
                    player.GemAnimation = new Vector2(player.CursorPos.X * GameBoard.m_tileWidth + 
                        iFramePixelOffsetX - 10, 
                        player.CursorPos.Y * GameBoard.m_tileHeight + iFramePixelOffsetY - 
                        10);
                    
                    // gemplay won't advance to next player, because we didn't find a bomb,
                    // so we need to reset the timer manually
                    gameplay.ResetTimer();
                }
                else
                    gameplay.NextPlayersTurn();
            }

            return player.PressedA;
        }
    }
}
