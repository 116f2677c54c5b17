/*
 * Handles one frame of single-player input. It hides potential tiles, moves the cursor, then
 * checks B, A and X in that order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XNA_Minesweeper.Menus
{
    public class SoloInputHandler : BaseInputHandler
    {
        public SoloInputHandler(Game1 game) : 
            base(game)
        {   
        }

        public void Update(GameTime gameTime, GameBoard gameBoard, PlayerInfo player)
        {
            gameBoard.HidePotentialTiles();

            // No player list exists in solo play, so null is passed.
            MoveCursor(gameTime, game, gameBoard, player, null);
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
