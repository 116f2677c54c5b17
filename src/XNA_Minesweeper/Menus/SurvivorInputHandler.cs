/*
 * Handles controller input for the local player whose survivor turn it is, and applies the result
 * of an A press: a life lost on a wrong bomb, then the turn passed. Each update first hides
 * potential tiles, then runs the cursor, B and A handling from the base class, but only for a
 * local, in-game player holding the turn.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace XNA_Minesweeper.Menus
{
    public class SurvivorInputHandler : BaseInputHandler
    {
        public SurvivorInputHandler(Game1 game)
            : base(game)
        {
        }

        public void Update(GameTime gameTime, GameBoard gameBoard, SurvivorGameplay gameplay, List<PlayerInfo> players, ref int currentPlayerTurn)
        {
            gameBoard.HidePotentialTiles();
            foreach (PlayerInfo player in players)
            {
                if (!player.NetworkPlayer && player.PlayerNum == currentPlayerTurn && player.InGame)
                {
                    MoveCursor(gameTime, game, gameBoard, player, null);
                    CheckBButtonPressed(gameTime, gameBoard, player);
                    CheckAButtonBattle(gameBoard, player);
                    // Only a local game or the host checks an A press here. The early return stops
                    // the loop once the turn passes: currentPlayerTurn refers to the gameplay's
                    // turn field, so a later player in the list would otherwise act in the same
                    // frame.
                    if (player.NetworkGamer == null || player.NetworkGamer.IsHost)
                    {
                        if (CheckPlayerPressedA(player, gameBoard, gameplay, players))
                        {
                            return;
                        }
                    }
                }
            }
        }

        public bool CheckPlayerPressedA(PlayerInfo player, GameBoard gameBoard, SurvivorGameplay gameplay, List<PlayerInfo> players)
        {
            if (player.PressedA)
            {
                // Tiles are stored row by row. A TileBombWrong under the cursor costs the pressing
                // player a life, and at zero lives they are out.
                if (gameBoard.Tiles[(int)player.CursorPos.Y * gameBoard.Width + (int)player.CursorPos.X].VisibleType == TileType.TileBombWrong)
                {
                    player.Lives--;

                    if (player.Lives == 0)
                    {
                        player.IsAlive = false;
                    }
                }
                // Any A press ends the turn, bomb or not.
                gameplay.NextPlayersTurn();
            }

            return player.PressedA;
        }
    }
}
