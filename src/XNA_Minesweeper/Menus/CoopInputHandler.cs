/*
 * Handles one frame of co-op input. Potential-tile highlights are hidden once, then each local
 * player who is in the game and alive gets cursor movement, then B, A and X checks in that order.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XNA_Minesweeper.Menus
{
    public class CoopInputHandler : BaseInputHandler
    {
        public CoopInputHandler(Game1 game) :
            base(game)
        {
        }

        public void Update(GameTime gameTime, GameBoard gameBoard, List<PlayerInfo> players)
        {
            // This runs once before the loop, so every player's checks start from a board with
            // potential tiles hidden.
            gameBoard.HidePotentialTiles();
            foreach (PlayerInfo player in players)
            {
                // Network players are skipped, so their input is not read here.
                if (!player.NetworkPlayer && player.InGame && player.IsAlive)
                {
                    // The full player list is passed, whereas the solo handler passes null.
                    MoveCursor(gameTime, game, gameBoard, player, players);
                    CheckBButtonPressed(gameTime, gameBoard, player);
                    CheckAButton(gameBoard, player);
                    // X is checked only when PressedA is still false after the A check.
                    if (!player.PressedA)
                    { 
                        CheckXButton(gameBoard, player);
                    } 
                }
            }
        }
    }
}
