/*
 * Builds the results screen once, in the constructor, as a 12-row by 28-column int grid that
 * MenuRenderer writes text into. The end state picks the content: solo best times per difficulty,
 * the co-op team result with a session best, or a ranked name list for gem, survivor and zones
 * sorted by the comparers at the bottom. The grid then gets its option entries, the host of a
 * connected multiplayer session ends the network game, and the frame goes to the renderer. After
 * that, Update reacts only to quit and start, picking the next GameState from the stored end state
 * and previous gameplay state, and it keeps the renderer and network ticking.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace XNA_Minesweeper.Menus
{
    public class EndGameMenu : MenuBase
    {
        MenuRenderer menuRenderer;
        
        /// <summary>
        /// Indexed [row, column] with rows 0–11 and columns 0–27. WriteTextToDisplay takes the
        /// column and then the row, so (12, 0, "EASY") writes on row 0 starting at column 12.
        /// </summary>
        int[,] endGameFrame;

        Game1 game;

        GameState gameState;

        /// <summary>
        /// Assigned only for non-solo end states, so every later use sits behind a gameState check
        /// or a null check.
        /// </summary>
        Networking networking;

        float timePassed;

        /// <summary>
        /// Static, so the best co-op time survives from one end screen to the next for the life of
        /// the process. The 999.99 start makes the first winning time a new best.
        /// </summary>
        public static float sessionBestCoop = 999.99f;
        
        int numBombsRemaining;
        
        GameStateData stateOfGame;
        
        protected string currentMessage = "";

        public EndGameMenu(GraphicsDeviceManager gdm, Game1 game, MenuRenderer mr,
            GameState gameState,
            List<PlayerInfo> players, GameStateData stateOfGame)
            : base(gdm, players)
        {
            this.game = game;

            this.gameState = gameState;

            this.stateOfGame = stateOfGame;

            menuRenderer = mr;
            menuRenderer.DrawArrow = false;

            timePassed = stateOfGame.TimePassed;
            numBombsRemaining = stateOfGame.NumBombs;
            // Compared with each player's controller index to find the one player whose solo
            // result is shown.
            int triggered = stateOfGame.TriggeredBy;

            endGameFrame = new int[12, 28];

            // Grab the Best times          
            switch (gameState)
            {
                case GameState.SoloEnd:

                    foreach (PlayerInfo player in players)
                    {
                        if ((int)player.ControllerIndex == triggered)
                        {
                            // update best time of session
                            List<float> bestScores;
                            // EASY is the fallback. If PrevGameState is none of the three solo
                            // states, no label is written, but the easy table is still read.
                            SoloModeDifficulty difficulty = SoloModeDifficulty.EASY;
                            if (stateOfGame.PrevGameState == GameState.SoloEasy)
                            {
                                difficulty = SoloModeDifficulty.EASY;
                                MenuRenderer.WriteTextToDisplay(endGameFrame, 12,
                                    0, "EASY");
                            }
                            else if (stateOfGame.PrevGameState == GameState.SoloMedium)
                            {
                                difficulty = SoloModeDifficulty.MEDIUM;
                                MenuRenderer.WriteTextToDisplay(endGameFrame, 11,
                                    0, "MEDIUM");
                            }
                            else if (stateOfGame.PrevGameState == GameState.SoloHard)
                            {
                                difficulty = SoloModeDifficulty.HARD;
                                MenuRenderer.WriteTextToDisplay(endGameFrame, 12,
                                    0, "HARD");
                            }

                            // Only a winning time is saved, and it is saved before the table is
                            // read back, so a new record can appear in bestScores below.
                            if (player.IsAlive)
                            {
                                game.SaveDataManager.UpdateSoloScore(difficulty, timePassed);
                            }

                            if (player.IsAlive)
                            {
                                MenuRenderer.WriteTextToDisplay(endGameFrame, 10,
                                    1, "YOU  WIN");
                            }
                            else
                            {
                                MenuRenderer.WriteTextToDisplay(endGameFrame, 9,
                                    1, "GAME  OVER");
                            }

                            bestScores = game.SaveDataManager.GetSoloHighScores(difficulty);
                            // Entry i goes on row 2 + i, with its rank at column 6 and its time at
                            // column 8. The time is right-aligned to width 6 with two decimals, so
                            // 7.5 becomes "  7.50 SECONDS".
                            for (int i = 1; i <= bestScores.Count; i++)
                            {
                                MenuRenderer.WriteTextToDisplay(endGameFrame, 6,
                                    2 + i, i.ToString() + "-");
                                MenuRenderer.WriteTextToDisplay(endGameFrame, 8,
                                    2 + i, String.Format("{0,6:0.00}", bestScores[i - 1]) + " SECONDS");
                                
                            }

                            // Matches on the exact float value. With bestScores [12.50, 20.10,
                            // 33.00] and timePassed 20.10, the index is 1 and the star goes on row
                            // 4, the row of entry "2-". A result of -1 means the time is not in
                            // the table.
                            int newScoreIndex = bestScores.IndexOf(timePassed);
                            if (newScoreIndex != -1)
                            {
                                MenuRenderer.WriteTextToDisplay(endGameFrame, 5,
                                    3 + newScoreIndex, "*");
                            }
                        }
                    }
                    break;
                case GameState.CoOpEnd:
                    MenuRenderer.WriteTextToDisplay(endGameFrame, 8,
                                    0, "TEAM RESULTS");
                    // A co-op win needs at least one surviving player and a stored bomb count of
                    // 0; if either fails, TRY AGAIN is shown instead.
                    bool win = false;

                    foreach (PlayerInfo player in m_players)
                    {
                        if (player.IsAlive)
                        {
                            win = true;
                        }
                    }

                    if (stateOfGame.NumBombs != 0)
                    {
                        win = false;
                    }

                    if (win)
                    {
                        bool newbest = false;
                        // Only a strictly lower time replaces the best, so a tie keeps the old
                        // value and shows no star.
                        if (stateOfGame.TimePassed < sessionBestCoop)
                        {
                            newbest = true;
                            sessionBestCoop = stateOfGame.TimePassed;
                        }

                        MenuRenderer.WriteTextToDisplay(endGameFrame, 11, 
                            1, "WINNERS");
                        MenuRenderer.WriteTextToDisplay(endGameFrame, 11, 
                            3, "RESULTS");
                        MenuRenderer.WriteTextToDisplay(endGameFrame, 7,
                            4, String.Format("{0,6:0.00}", stateOfGame.TimePassed) + " SECONDS");

                        if (newbest)
                        {
                            // The star sits at column 6 of row 7, just left of the session best
                            // time written below.
                            MenuRenderer.WriteTextToDisplay(endGameFrame, 6, 
                                7, "*");
                        } 
                      
                    }
                    else
                    {
                        MenuRenderer.WriteTextToDisplay(endGameFrame, 10,
                            2, "TRY AGAIN");
                    }

                    MenuRenderer.WriteTextToDisplay(endGameFrame, 8,
                            6, "SESSION BEST");
                    MenuRenderer.WriteTextToDisplay(endGameFrame, 7,
                            7, String.Format("{0,6:0.00}", sessionBestCoop) + " SECONDS");
                    break;
                case GameState.GemEnd:
                    MenuRenderer.WriteTextToDisplay(endGameFrame, 9,
                                    0, "GEMS SCORE");

                    // The list is sorted as a copy, so the order of m_players is left untouched.
                    List<PlayerInfo> gemPlayerList = new List<PlayerInfo>();
                    foreach (PlayerInfo player in m_players)
                    {
                        gemPlayerList.Add(player);
                    }

                    // Names are ranked from row 3 with the highest score first: scores 5, 8 and 2
                    // are listed as 1. (8), 2. (5), 3. (2).
                    gemPlayerList.Sort(new GemScoreComparer());

                    for (int i = 0; i < gemPlayerList.Count; i++)
                    {
                        MenuRenderer.WriteTextToDisplay(endGameFrame, 6,
                            3 + i, (i + 1).ToString() + ". " + gemPlayerList[i].Gamertag.ToUpper());
                    }
                    break;
                case GameState.SurvivorEnd:
                    MenuRenderer.WriteTextToDisplay(endGameFrame, 7,
                                    0, "SURVIVOR SCORE");

                    List<PlayerInfo> survivorPlayerList = new List<PlayerInfo>();
                    foreach (PlayerInfo player in m_players)
                    {
                        survivorPlayerList.Add(player);
                    }

                    // Alive players come first, then those with more lives, then gamertag order.
                    survivorPlayerList.Sort(new SurvivorScoreComparer());

                    for (int i = 0; i < survivorPlayerList.Count; i++)
                    {
                        MenuRenderer.WriteTextToDisplay(endGameFrame, 6, 
                            3 + i, (i + 1).ToString() + ". " + survivorPlayerList[i].Gamertag.ToUpper());
                    }



                    break;
                case GameState.ZonesEnd:
                    MenuRenderer.WriteTextToDisplay(endGameFrame, 8,
                                    0, "ZONES SCORE");

                    List<PlayerInfo> zonesPlayerList = new List<PlayerInfo>();
                    foreach (PlayerInfo player in m_players)
                    {
                        zonesPlayerList.Add(player);
                    }

                    // Highest score first; on a tie the alive player wins, then gamertag order
                    // decides.
                    zonesPlayerList.Sort(new ZonesScoreComparer());

                    for (int i = 0; i < zonesPlayerList.Count; i++)
                    {
                        MenuRenderer.WriteTextToDisplay(endGameFrame, 6, 
                            3 + i, (i + 1).ToString() + ". " + zonesPlayerList[i].Gamertag.ToUpper());
                    }
                    break;
            }

            // Multiplayer end screens get a return-to-lobby entry and listen for GameEnded. A
            // non-host or disconnected instance skips EndGame.
            if (gameState != GameState.SoloEnd)
            {
                SetMPEndOptions(true);

                networking = Networking.Instance;
                networking.GameEnded += new EventHandler<GameEndedEventArgs>(networking_GameEnded);
                if (networking.InGame != Networking.GameStatus.NotConnected)
                {
                    if (networking.IsHost)
                    {
                        networking.EndGame();
                    }
                }

            }
            else
            {
                // Solo gets two option rows. Cells [9,6] and [10,6] hold -1 and -2, two columns
                // left of the PLAY AGAIN and RETURN TO MENU text.
                endGameFrame[9, 6] = -1;
                MenuRenderer.WriteTextToDisplay(endGameFrame, 8, 
                    9, "PLAY AGAIN");
                endGameFrame[10, 6] = -2;
                MenuRenderer.WriteTextToDisplay(endGameFrame, 8, 
                    10, "RETURN TO MENU");

            }

            menuRenderer.SelectedTile = 2;
            menuRenderer.LoadNextFrame(endGameFrame, true);
        }

        /// <summary>
        /// Every local gamer is marked not ready when the session reports a game end, so readiness
        /// must be set again before another game.
        /// </summary>
        void networking_GameEnded(object sender, GameEndedEventArgs e)
        {
            foreach (LocalNetworkGamer localGamer in networking.LocalGamers)
                localGamer.IsReady = false;
        }

        /// <summary>
        /// With true, cell [9,6] gets -1 and RETURN TO LOBBY is written on row 9; with false, all
        /// 28 cells of row 8 are zeroed. Either way the renderer reloads the frame.
        /// </summary>
        void SetMPEndOptions(bool set)
        {
            if (set)
            {
                endGameFrame[9, 6] = -1;
                MenuRenderer.WriteTextToDisplay(endGameFrame, 8, 
                    9, "RETURN TO LOBBY");
            }
            else
            {
                for (int i = 0; i < 28; i++)
                    endGameFrame[8, i] = 0;
            }

            menuRenderer.LoadNextFrame(endGameFrame);
        }

        /// <summary>
        /// Maps each end state to its mode's menu; any other state maps to itself.
        /// </summary>
        GameState NextState
        {
            get
            {
                switch (gameState)
                {
                    case GameState.CoOpEnd:
                        return GameState.CoOpMenu;
                    case GameState.GemEnd:
                        return GameState.GemMenu;
                    case GameState.SurvivorEnd:
                        return GameState.SurvivorMenu;
                    case GameState.ZonesEnd:
                        return GameState.ZonesMenu;
                    case GameState.SoloEnd:
                        return GameState.SoloMenu;
                    default:
                        return gameState;
                }
            }
        }

        /// <summary>
        /// Returns false when leaving this screen. Quit goes to SoloMenu for solo, or to MultiMenu
        /// after detaching GameEnded and resetting a connected network. Start replays the previous
        /// solo difficulty, or ends the connected network game and moves to the menu from
        /// NextState.
        /// </summary>
        public override bool Update(GameTime gameTime)
        {
            if (IsQuitTriggered())
            {
                if(gameState == GameState.SoloEnd)
                    GameManager.GameStateData.GameState = GameState.SoloMenu;
                else
                {
                    GameManager.GameStateData.GameState = GameState.MultiMenu;
                    networking.GameEnded -= new EventHandler<GameEndedEventArgs>(networking_GameEnded);
                    if (networking.InGame != Networking.GameStatus.NotConnected)
                    {
                        networking.Reset();
                    }
                }
                return false;
            }
            if (IsStartTriggered())
            {
                if (gameState == GameState.SoloEnd)
                {
                    // A PrevGameState outside the three solo difficulties leaves GameState
                    // unchanged, yet the method still returns false.
                    switch (stateOfGame.PrevGameState)
                    {
                        case GameState.SoloEasy:
                            GameManager.GameStateData.GameState = GameState.SoloEasy;
                            break;
                        case GameState.SoloMedium:
                            GameManager.GameStateData.GameState = GameState.SoloMedium;
                            break;
                        case GameState.SoloHard:
                            GameManager.GameStateData.GameState = GameState.SoloHard;
                            break;
                        default:
                            break;
                    }
                    return false;
                }
                else
                {
                    if (networking.InGame != Networking.GameStatus.NotConnected)
                    {
                        networking.EndGame();
                    }

                    // Detached before leaving so the singleton stops calling into this menu.
                    networking.GameEnded -= new EventHandler<GameEndedEventArgs>(networking_GameEnded);
                    GameManager.GameStateData.GameState = NextState;
                    return false;
                }
            }

            CheckXToBuy();

            base.Update(gameTime);

            // Converts milliseconds to seconds, so 16.67 ms gives about 0.0167.
            float delta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds) / 1000;
            menuRenderer.Update(delta);

            // Null for solo end screens, which have no network to pump.
            if (networking != null)
            {
                if (networking.InGame != Networking.GameStatus.NotConnected)
                {
                    networking.Update();
                }
            }
           
            return true;
        }

        public override void Render()
        {
            spriteBatch.Begin();
            menuRenderer.Draw(spriteBatch);
            spriteBatch.DrawString(GameManager.MenuFont, currentMessage, new Vector2(800, 50), Color.White);
            RenderPressXToBuy();

            DrawHUD(false);

            spriteBatch.End();

            base.Render();
        }

        /// <summary>
        /// Fixed at construction from stateOfGame.NumBombs.
        /// </summary>
        public int BombsRemaining
        {
            get
            {
                return numBombsRemaining;
            }
        }
    }

    public class GemScoreComparer : IComparer<PlayerInfo>
    {
        /// <summary>
        /// Returning 1 when a scores lower puts a after b, giving a descending order by Score. Ties
        /// fall back to String.Compare on the gamertags.
        /// </summary>
        public int Compare(PlayerInfo a, PlayerInfo b)
        {
            if (a.Score < b.Score)
                return 1;
            else if (a.Score > b.Score)
                return -1;
            else
                return String.Compare(a.Gamertag, b.Gamertag);
        }
    }

    public class SurvivorScoreComparer : IComparer<PlayerInfo>
    {
        /// <summary>
        /// Alive players rank above dead ones, so an alive player with 1 life beats a dead one with
        /// 3. Within each group, more lives come first, then gamertag order.
        /// </summary>
        public int Compare(PlayerInfo a, PlayerInfo b)
        {
            if (a.IsAlive)
            {
                if (b.IsAlive)
                {
                    // both alive
                    if (a.Lives < b.Lives)
                        return 1;
                    else if (a.Lives > b.Lives)
                        return -1;
                    else
                        return String.Compare(a.Gamertag, b.Gamertag);
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (b.IsAlive)
                {
                    return 1;
                }
                else
                {
                    // both dead
                    if (a.Lives < b.Lives)
                        return 1;
                    else if (a.Lives > b.Lives)
                        return -1;
                    else
                        return String.Compare(a.Gamertag, b.Gamertag);
                }
            }
        }
    }

    public class ZonesScoreComparer : IComparer<PlayerInfo>
    {
        /// <summary>
        /// Descending by Score. Ties favour the alive player over a dead one, then gamertag order
        /// decides.
        /// </summary>
        public int Compare(PlayerInfo a, PlayerInfo b)
        {
            if (a.Score < b.Score)
                return 1;
            else if (a.Score > b.Score)
                return -1;
            else
            {
                if (a.IsAlive && !b.IsAlive)
                    return -1;
                else if (!a.IsAlive && b.IsAlive)
                    return 1;
                else
                    return String.Compare(a.Gamertag, b.Gamertag);
            }
        }
    }
}
