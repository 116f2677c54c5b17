/*
 * Turns each player's gamepad and keyboard input into cursor movement, reveals, flags and
 * neighbour previews on a shared minesweeper board. BaseInputHandler keeps per-controller stick
 * state and provides helpers that read input through game.GamePadHelper. ZonesInputHandler.Update
 * runs them in order for each eligible player: move the cursor, B preview, A reveal, then X flag.
 * In a network game the board is changed only for local players or on the host, while the pressed
 * and dirty flags are set either way.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using System;
using System.Collections.Generic;

namespace XNA_Minesweeper.Menus {
    public class BaseInputHandler {
        protected Game1 game;

        /// <summary>
        /// One slot per controller index 0 to 3, zeroed in the constructor.
        /// </summary>
        protected float[] m_inputDelay = new float[4];
        /// <summary>
        /// Left-stick magnitude from the previous call, per controller, used to spot a sudden push.
        /// </summary>
        float[] m_prevInput = new float[4];

        public BaseInputHandler(Game1 game) {
            this.game = game;
            for (int p = 0; p < 4; p++) {
                m_inputDelay[p] = 0.0f;
            }

            game.GamePadHelper.Reset();
        }

        /// <summary>
        /// Movement builds up in fractional NonclippedCursorPos and is truncated into the
        /// whole-cell LocalCursorPos. Only one source counts per call, in priority order:
        /// thumbstick, then DPad, then arrow keys.
        /// </summary>
        protected void MoveCursor(GameTime gameTime,
                                Game1 game,
                                GameBoard gameBoard,
                                PlayerInfo p,
                                List<PlayerInfo> players) {
            Vector2 prevCursor = p.LocalCursorPos;
            Vector2 prevNcCursor = p.NonclippedCursorPos;

            GamePadState gpState = game.GamePadHelper.CurrGamePadState[(int)p.ControllerIndex];

            bool moved = false;

            float offset;
            if (gpState.ThumbSticks.Left.Length() > 0) {
                // At a 16 ms frame the base step is 0.16 cells; scaling by magnitude makes half
                // tilt give 0.08.
                offset = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 100.0f);
                Vector2 joystickInput = gpState.ThumbSticks.Left;
                float magnitude = joystickInput.Length();
                // A jump of more than 0.75 since the last call (for example 0 to 0.9) gives a
                // fixed 0.5 step, so a quick flick moves at once.
                if (magnitude - m_prevInput[(int)p.ControllerIndex] > 0.75f) {
                    offset = 0.5f;
                }
                else {
                    offset *= magnitude;
                }

                // Each axis has a 0.1 deadzone, although this branch is entered for any nonzero
                // stick length.
                if (joystickInput.X > 0.1f) {
                    p.NonclippedCursorPos.X += offset;
                }
                else if (joystickInput.X < -0.1f) {
                    p.NonclippedCursorPos.X -= offset;
                }

                // Clamping to 0.5 through Width-0.5 keeps the truncated cell inside the board;
                // with Width 10 the maximum 9.5 gives cell 9.
                if (p.NonclippedCursorPos.X < 0.5f) {
                    p.NonclippedCursorPos.X = 0.5f;
                }
                else if (p.NonclippedCursorPos.X > gameBoard.Width - 0.5f) {
                    p.NonclippedCursorPos.X = gameBoard.Width - 0.5f;
                }

                // Stick up is positive Y but board rows grow downward, so the sign is flipped.
                if (gpState.ThumbSticks.Left.Y > 0.1f) {
                    p.NonclippedCursorPos.Y -= offset;
                }
                else if (gpState.ThumbSticks.Left.Y < -0.1f) {
                    p.NonclippedCursorPos.Y += offset;
                }

                if (p.NonclippedCursorPos.Y < 0.5f) {
                    p.NonclippedCursorPos.Y = 0.5f;
                }
                else if (p.NonclippedCursorPos.Y > gameBoard.Height - 0.5f) {
                    p.NonclippedCursorPos.Y = gameBoard.Height - 0.5f;
                }
                moved = true;
            }
            else if (game.GamePadHelper.IsDPadPressed(p.ControllerIndex)) {
                // The DPad path clamps to 0 through Width-1 rather than the stick's half-cell
                // margins.
                offset = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 100.0f);
                if (gpState.DPad.Right == ButtonState.Pressed) {
                    p.NonclippedCursorPos.X = Math.Min(p.NonclippedCursorPos.X + offset, gameBoard.Width - 1);
                }
                else if (gpState.DPad.Left == ButtonState.Pressed) {
                    p.NonclippedCursorPos.X = Math.Max(p.NonclippedCursorPos.X - offset, 0);
                }
                if (gpState.DPad.Up == ButtonState.Pressed) {
                    p.NonclippedCursorPos.Y = Math.Max(p.NonclippedCursorPos.Y - offset, 0);
                }
                else if (gpState.DPad.Down == ButtonState.Pressed) {
                    p.NonclippedCursorPos.Y = Math.Min(p.NonclippedCursorPos.Y + offset, gameBoard.Height - 1);
                }
                moved = true;
            }
            else if (game.GamePadHelper.IsPressed(Keys.Up, Buttons.DPadUp, p.ControllerIndex) ||
                     game.GamePadHelper.IsPressed(Keys.Down, Buttons.DPadDown, p.ControllerIndex) ||
                     game.GamePadHelper.IsPressed(Keys.Left, Buttons.DPadLeft, p.ControllerIndex) ||
                     game.GamePadHelper.IsPressed(Keys.Right, Buttons.DPadRight, p.ControllerIndex)) {
                // Keys move a fixed 0.3 cells per call, not scaled by frame time.
                if (game.GamePadHelper.currKeyboardState.IsKeyDown(Keys.Right)) {
                    p.NonclippedCursorPos.X = Math.Min(p.NonclippedCursorPos.X + 0.3f, gameBoard.Width - 1);
                }
                else if (game.GamePadHelper.currKeyboardState.IsKeyDown(Keys.Left)) {
                    p.NonclippedCursorPos.X = Math.Max(p.NonclippedCursorPos.X - 0.3f, 0);
                }
                if (game.GamePadHelper.currKeyboardState.IsKeyDown(Keys.Up)) {
                    p.NonclippedCursorPos.Y = Math.Max(p.NonclippedCursorPos.Y - 0.3f, 0);
                }
                else if (game.GamePadHelper.currKeyboardState.IsKeyDown(Keys.Down)) {
                    p.NonclippedCursorPos.Y = Math.Min(p.NonclippedCursorPos.Y + 0.3f, gameBoard.Height - 1);
                }
                moved = true;
            }
            // Stored on every call, even when another source moved, so releasing the stick resets
            // it to 0.
            m_prevInput[(int)p.ControllerIndex] = gpState.ThumbSticks.Left.Length();
            if (moved) {
                // Truncation picks the cell, for example 3.7 becomes 3.
                p.LocalCursorPos.X = (int)p.NonclippedCursorPos.X;
                p.LocalCursorPos.Y = (int)p.NonclippedCursorPos.Y;

                if (players != null) {
                    foreach (PlayerInfo otherPlayer in players) {
                        // Checks against the other player's CursorPos. Landing on a living
                        // player's cell restores both previous positions, so the move is
                        // cancelled.
                        if (otherPlayer != p && p.LocalCursorPos == otherPlayer.CursorPos && otherPlayer.IsAlive) {
                            p.LocalCursorPos = prevCursor;
                            p.NonclippedCursorPos = prevNcCursor;
                            break;
                        }
                    }
                }

                // Only a change of whole cell marks the cursor dirty.
                if (p.LocalCursorPos != prevCursor) {
                    p.IsCursorPosDirty = true;

                    // Only the host updates the clients' positions, 
                    // so in a network game, the client has to rollback
                    // if the host doesn't update.
                    if (p.NetworkGamer == null || Networking.Instance.IsHost) {
                        p.CursorPos = p.LocalCursorPos;
                    }
                }
            }
        }
        /// <summary>
        /// Reveals at CursorPos, not LocalCursorPos. For a player with a NetworkGamer, PressedA is
        /// not cleared here.
        /// </summary>
        protected void CheckAButton(GameBoard gameBoard, PlayerInfo p) {
            if (game.GamePadHelper.IsTriggered(Keys.Space, Buttons.A, p.ControllerIndex)) {
                p.PressedA = true;
                p.IsCursorPosDirty = true;
                if (p.NetworkGamer == null || Networking.Instance.IsHost) {
                    gameBoard.RevealTile(p.CursorPos, p.PlayerNum);
                }
            }
            else if (p.NetworkGamer == null) {
                p.PressedA = false;
            }
        }

        protected void CheckBButtonPressed(GameTime gameTime, GameBoard gameBoard, PlayerInfo p) {
            if (game.GamePadHelper.IsPressed(Keys.B, Buttons.B, p.ControllerIndex)) {
                // Update hides previews at the start of every frame, so B must stay held to keep
                // them shown.
                gameBoard.ShowPotentialTiles(p.CursorPos);
            }
        }

        /// <summary>
        /// Reveals only a tile whose VisibleType is still TileDefault, found by row-major index
        /// Y*Width+X; with Width 10, cursor (3,2) gives index 23.
        /// </summary>
        public void CheckAButtonBattle(GameBoard gameBoard, PlayerInfo p) {
            if (game.GamePadHelper.IsTriggered(Keys.Space, Buttons.A, p.ControllerIndex) &&
                    gameBoard.Tiles[(int)p.CursorPos.Y * gameBoard.Width + (int)p.CursorPos.X].VisibleType == TileType.TileDefault) {
                p.PressedA = true;
                p.IsCursorPosDirty = true;
                if (p.NetworkGamer == null || Networking.Instance.IsHost) {
                    gameBoard.RevealTile(p.CursorPos, p.PlayerNum);
                }
            }
            else if (p.NetworkGamer == null) {
                p.PressedA = false;
            }

        }
        /// <summary>
        /// Flags the tile under CursorPos, with the same host rule as the reveal.
        /// </summary>
        protected void CheckXButton(GameBoard gameBoard, PlayerInfo p) {
            if (game.GamePadHelper.IsTriggered(Keys.LeftShift, Buttons.X, p.ControllerIndex)) {
                p.PressedX = true;
                p.IsCursorPosDirty = true;
                if (p.NetworkGamer == null || Networking.Instance.IsHost) {
                    gameBoard.PlaceFlag(p.CursorPos);
                }
            }
            else if (p.NetworkGamer == null) {
                p.PressedX = false;
            }
        }
    }
    public class ZonesInputHandler : BaseInputHandler {
        public ZonesInputHandler(Game1 game) : base(game) { }

        public void Update(GameTime gameTime, GameBoard gameBoard, List<PlayerInfo> players) {
            // Clears the previous frame's B previews before any player input is read.
            gameBoard.HidePotentialTiles();
            foreach (PlayerInfo p in players) {
                // Skips players whose input arrives over the network, players not in the game, and
                // dead players.
                if (p.NetworkPlayer || !p.InGame || !p.IsAlive) {
                    continue;
                }
                MoveCursor(gameTime, game, gameBoard, p, players);
                CheckBButtonPressed(gameTime, gameBoard, p);
                CheckAButton(gameBoard, p);
                // A reveal and X flag cannot both happen in one frame; A is checked first.
                if (!p.PressedA) {
                    CheckXButton(gameBoard, p);
                }
            }
        }
    }
}
