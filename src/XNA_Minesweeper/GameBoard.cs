/*
 * Holds a Minesweeper grid as a flat row-major list of tiles, each with a hidden Type and a
 * player-facing VisibleType, and turns player actions into reveals, flood fills, flags and bomb
 * hits. Initialize must run after construction to build the tiles, place bombs from the seeded
 * Random, compute neighbour counts and put each player's cursor in a corner. The static
 * LoadContent must run once before Draw. RevealTile is the main entry: it reveals one tile, hands
 * blank tiles to the recursive RevealBlankZone flood and numbered tiles already shown to
 * ClearKnownTiles, and raises BombFoundEvent on a hit. Counters of revealed tiles, bomb hits and
 * flags feed GameWin, BoardClear and BombsRemaining, while Update and Draw share currentTimer and
 * fadeOut to fade the board in or out.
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
using Microsoft.Xna.Framework.Storage;

namespace XNA_Minesweeper
{
    public class GameBoard
    {
        /// <summary>
        /// Order matters: Draw casts a TexName to int to index m_tileTextures, so these members
        /// must stay in the same order as the loads in LoadContent.
        /// </summary>
        private enum TexName { Blank, One, Two, Three, Four, Five, Six, Seven, Eight, Flag, Bomb, Bomb_Wrong, Gem, Default,
		Selection1, Selection2, Selection3, Selection4, Blank_Red, Blank_Blue, Blank_Green, Blank_Yellow }
        /// <summary>
        /// Static, so every board shares one set of textures; it is filled only by LoadContent,
        /// which must add exactly one texture per TexName in enum order.
        /// </summary>
        private static List<Texture2D> m_tileTextures = new List<Texture2D>();
        /// <summary>
        /// Tile size in pixels; tile m_pos values and cursor-to-screen conversions are multiples of
        /// these. ClearKnownTiles divides both coordinates of m_pos by the width to get
        /// GameWonPosition, which matches only because width and height are equal.
        /// </summary>
        public const int m_tileWidth = 24;
        public const int m_tileHeight = 24;
        /// <summary>
        /// Screen size that Draw uses to centre the board; for example, a 9-wide board starts at
        /// (1280 - 216) / 2 = 532 pixels.
        /// </summary>
        public const int XResolution = 1280;
        public const int YResolution = 720;

        /// <summary>
        /// Row-major: the tile at column x, row y sits at index y * m_boardWidth + x.
        /// </summary>
        private List<Tile> m_tiles = new List<Tile>();
        /// <summary>
        /// The same bombs are kept twice, as (column,row) positions and as flat indices, and
        /// GenerateBombs fills both once.
        /// </summary>
        private List<Vector2> m_bombs = new List<Vector2>();
        private List<int> m_bombsIndex = new List<int>();
        private int m_boardWidth = 9;
        private int m_boardHeight = 9;
        private int m_numBombs = 10;
        private Game1 m_game;
        private static Texture2D m_bgTexture;
        /// <summary>
        /// Bombs that players have uncovered by revealing them; BoardClear adds this to
        /// m_revealedTiles to know when every tile is accounted for.
        /// </summary>
        private int m_bombsClicked = 0;
        /// <summary>
        /// Count of non-bomb tiles shown; GameWin compares it with width * height - bombs.
        /// </summary>
        private int m_revealedTiles = 0;
        /// <summary>
        /// Counts placed flags and also bombs that were hit (marked TileBombWrong). BombsRemaining
        /// subtracts both from m_numBombs, so it can go below zero when players over-flag.
        /// </summary>
        private int m_numFlags = 0;
        private List<PlayerInfo> m_players;
        Networking networking;
		private static SpriteFont font;
        /// <summary>
        /// Seed for rand; the same seed, size and bomb count give the same layout, because every
        /// layout decision comes from that Random.
        /// </summary>
        private int m_seed;
        Random rand;

        /// <summary>
        /// Seconds elapsed in the current fade; Update clamps it to fadeTime.
        /// </summary>
        public float currentTimer = 0.0f;
        public const float fadeTime = 0.5f;
        /// <summary>
        /// Sets the direction of the fade in Draw: false fades in from transparent, true fades out.
        /// </summary>
        public bool fadeOut = false;

        /// <summary>
        /// Receives the bomb's (column,row) tile position and the number of the player who hit it.
        /// </summary>
        public delegate void BombFoundDelegate(Vector2 bombPos, int playerNum);
        private BombFoundDelegate bombFoundHandler;
        public event BombFoundDelegate BombFoundEvent
        {
            add {
                // Subscribing and unsubscribing lock on the board so that concurrent changes to
                // the delegate chain don't lose handlers; invocation reads bombFoundHandler
                // without the lock.
                lock (this) {
                    bombFoundHandler += value;
                }
            } 
            remove {
                lock (this) {
                    bombFoundHandler -= value;
                }
            }
        }

        /// <summary>
        /// Tile coordinates of the reveal that made GameWin true; whichever reveal path brought
        /// m_revealedTiles up to the target sets it.
        /// </summary>
        public Vector2 GameWonPosition
        {
            get;set;
        }

        /// <summary>
        /// Stores settings only; the tiles, bombs and rand don't exist until Initialize runs.
        /// </summary>
        public GameBoard(Game1 game, List<PlayerInfo> players, int width, int height, int bombs, int seed)
        {
            m_game = game;
            m_players = players;
            m_boardWidth = width;
            m_boardHeight = height;
            m_numBombs = bombs;
            m_seed = seed;
        }

        public void Initialize()
        {
            // rand is created here, so ShuffleList and GetRandomDefaultTilePosition need
            // Initialize to have run first.
            rand = new Random(m_seed);
            // Tiles are added row by row, so the list index equals y * width + x, with m_pos in
            // pixels; for example, column 3, row 2 gives (72, 48).
            for (int i = 0; i < m_boardHeight; ++i)
            {
                for (int j = 0; j < m_boardWidth; ++j)
                {
                    m_tiles.Add(new Tile(TileType.TileBlank, new Vector2(j * m_tileWidth, i * m_tileHeight)));
                }
            }

            // Bombs must be placed before the numbers, since GenerateNumberedTiles counts
            // neighbouring TileBomb types.
            GenerateBombs();
            GenerateNumberedTiles();

            //place mouse cursors for the players
            foreach (var player in m_players)
            {
                int x = 0;
                int y = 0;

                // Player 0 starts top-left, 1 top-right, 2 bottom-left and 3 bottom-right; any
                // other player number stays at (0,0).
                switch (player.PlayerNum)
                {
                    case 0:
                        x = 0;
                        y = 0;
                        break;
                    case 1:
                        x = Width-1;
                        y = 0;
                        break;
                    case 2:
                        x = 0;
                        y = Height-1;
                        break;
                    case 3:
                        x = Width - 1;
                        y = Height - 1;
                        break;
                }

                // All three cursor positions get the same corner, so the clipped, unclipped and
                // local cursors start in agreement.
                player.NonclippedCursorPos.X = x;
                player.NonclippedCursorPos.Y = y;
                player.CursorPos.X = x;
                player.CursorPos.Y = y;
                player.LocalCursorPos.X = x;
                player.LocalCursorPos.Y = y;
            }

            networking = Networking.Instance;

            // Force a garbage collect since I have a lot of garbage going to the gen2 heap which isn't getting garbage collected frequently enough and is too slow to get garbage collected otherwise
            GC.Collect();
        }

        public static void LoadContent()
        {
            // Loads through the shared game instance's content manager rather than a board
            // instance, because the textures and font are static.
            Game1 game = Game1.Instance;
            // Each Add lines up with one TexName member; inserting or reordering a load shifts
            // every later index.
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/blank"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/one"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/two"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/three"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/four"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/five"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/six"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/seven"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/eight"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/flag"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/bomb"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/bomb_wrong"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/gem"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/default"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/selection1"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/selection2"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/selection3"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/selection4"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/blank_red"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/blank_blue"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/blank_green"));
            m_tileTextures.Add(game.Content.Load<Texture2D>("Textures/Tiles/blank_yellow"));
            // A one-pixel texture that Draw stretches to shade the area behind the board.
            m_bgTexture = game.Content.Load<Texture2D>("Textures/BGShapes/singlepixel");
            font = game.Content.Load<SpriteFont>("Font");
        }

        public void Update(GameTime gameTime)
        {
            // Advances the fade only until it reaches fadeTime; the clamp makes currentTimer land
            // exactly on fadeTime, which FadeOutComplete tests with ==.
            if (currentTimer < fadeTime)
            {
                // Milliseconds are converted to seconds; a 16.7 ms frame adds about 0.0167, so a
                // fade takes about 30 frames.
                currentTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f;
                if (currentTimer > fadeTime)
                {
                    currentTimer = fadeTime;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Integer division centres the board in pixels; a 9x9 board gives x = (1280 - 216) / 2
            // = 532 and y = (720 - 216) / 2 = 252.
            float xTileStart = (XResolution - m_boardWidth * m_tileWidth) / 2;
            float yTileStart = (YResolution - m_boardHeight * m_tileHeight) / 2;

            float alpha = 0;

            // Alpha runs from 0 to 1 while fading in and from 1 to 0 while fading out; halfway
            // through a fade (currentTimer 0.25), both give 0.5.
            if (fadeOut)
            {
                alpha = 1.0f - (currentTimer / fadeTime);
            }
            else
            {
                alpha = (currentTimer / fadeTime);
            }

            //darken the background for the gameboard
            if (m_tiles.Count > 0)
            {
                // The backdrop uses half the board alpha, so at full fade-in it is a dark grey at
                // 50% opacity.
                spriteBatch.Draw(m_bgTexture, new Rectangle((int)xTileStart, (int)yTileStart, m_boardWidth * m_tileWidth, m_boardHeight * m_tileHeight), new Color(20 / 255f, 20 / 255f, 20 / 255f, alpha / 2.0f));
            }

            Color currColor = new Color();

            foreach (var tile in m_tiles)
            {
                // Reset for each tile so that a highlight tint on one tile doesn't carry over to
                // the next.
                currColor = Color.White;
                currColor.A = (byte)(alpha * 255);
                TexName texName;

                // Picks the texture from what the player sees, not from the hidden Type.
                switch (tile.VisibleType)
                {
                    case TileType.TileBlank:
                        texName = TexName.Blank;
                        break;
                    case TileType.TileOne:
                        texName = TexName.One;
                        break;
                    case TileType.TileTwo:
                        texName = TexName.Two;
                        break;
                    case TileType.TileThree:
                        texName = TexName.Three;
                        break;
                    case TileType.TileFour:
                        texName = TexName.Four;
                        break;
                    case TileType.TileFive:
                        texName = TexName.Five;
                        break;
                    case TileType.TileSix:
                        texName = TexName.Six;
                        break;
                    case TileType.TileSeven:
                        texName = TexName.Seven;
                        break;
                    case TileType.TileEight:
                        texName = TexName.Eight;
                        break;
                    case TileType.TileFlag:
                        texName = TexName.Flag;
                        break;
                    case TileType.TileBomb:
                        texName = TexName.Bomb;
                        break;
                    case TileType.TileBombWrong:
                        // In Gem mode, a bomb someone hit is drawn as a gem instead of the
                        // wrong-bomb image.
                        if (m_game.GameManager.CurrentGameState == GameState.Gem)
                        {
                            texName = TexName.Gem;
                        }
                        else
                        {
                            texName = TexName.Bomb_Wrong;
                        }
                        break;
                    case TileType.TileGem:
                        texName = TexName.Gem;
                        break;
                    case TileType.TileDefault:
                        texName = TexName.Default;
                        break;
                    default:
                        texName = TexName.Blank;
                        break;
                }

                // This lookup works because the TexName order matches the load order in
                // LoadContent.
                Texture2D tex = m_tileTextures[(int)texName];

                // Highlighted covered tiles get a light grey tint and highlighted flags or hit
                // bombs a cyan one; other highlighted tiles keep white. Highlighted tiles are
                // drawn twice with that colour, so partial alpha stacks.
                if (tile.Highlighted)
                {
                    if (tile.VisibleType == TileType.TileDefault)
                    {
                        currColor = new Color(0.8f, 0.8f, 0.8f, alpha);
                    }
                    else if (tile.VisibleType == TileType.TileFlag || tile.VisibleType == TileType.TileBombWrong)
                    {
                        currColor = new Color(0f, 1f, 1f, alpha);
                    }

                    spriteBatch.Draw(tex, new Rectangle((int)(tile.m_pos.X + xTileStart), (int)(tile.m_pos.Y + yTileStart), m_tileWidth, m_tileHeight), currColor);
                }
                spriteBatch.Draw(tex, new Rectangle((int)(tile.m_pos.X + xTileStart), (int)(tile.m_pos.Y + yTileStart), m_tileWidth, m_tileHeight), currColor);
                
                //add a square on top of tiles uncovered in zones mode to show which tiles belong to who's team
                if (m_game.GameManager.CurrentGameState == GameState.Zones && tile.VisibleType >= TileType.TileBlank && tile.VisibleType <= TileType.TileEight)
                {
                    texName = TexName.Blank;

                    // A ClickedByPlayerNum outside 0 to 3 keeps the plain blank texture as the
                    // overlay.
                    switch (tile.ClickedByPlayerNum)
                    {
                        case 0:
                            texName = TexName.Blank_Red;
                            break;
                        case 1:
                            texName = TexName.Blank_Blue;
                            break;
                        case 2:
                            texName = TexName.Blank_Green;
                            break;
                        case 3:
                            texName = TexName.Blank_Yellow;
                            break;
                    }

                    tex = m_tileTextures[(int)texName];

                    spriteBatch.Draw(tex, new Rectangle((int)(tile.m_pos.X + xTileStart), (int)(tile.m_pos.Y + yTileStart), m_tileWidth, m_tileHeight), currColor);
                }
            }

            // Cursor highlights are skipped in Gem and Survivor modes; otherwise each living
            // player gets a selection square in their own colour at their cursor tile.
            if (m_game.GameManager.CurrentGameState != GameState.Gem && m_game.GameManager.CurrentGameState != GameState.Survivor)
            {
                foreach (var player in m_players)
                {
                    if (player.IsAlive)
                    {
                        TexName texName = TexName.Selection1;

                        //draw a highlight on top of tiles to show what the cursor is highlighting
                        switch (player.PlayerNum)
                        {
                            case 0:
                                texName = TexName.Selection1;
                                break;
                            case 1:
                                texName = TexName.Selection2;
                                break;
                            case 2:
                                texName = TexName.Selection3;
                                break;
                            case 3:
                                texName = TexName.Selection4;
                                break;
                        }

                        Texture2D tex = m_tileTextures[(int)texName];

                        // CursorPos is in tiles, so it is scaled to pixels before the board offset
                        // is added.
                        var pos = new Vector2(player.CursorPos.X * m_tileWidth, player.CursorPos.Y * m_tileHeight);

                        //fade in or out the gameboard based off the current gamestate (in or out)
                        if (fadeOut)
                        {
                            // Uses the same alpha as the tiles, recomputed here from currentTimer.
                            spriteBatch.Draw(tex, new Rectangle((int)(pos.X + xTileStart), (int)(pos.Y + yTileStart), m_tileWidth, m_tileHeight),
                                new Color(1f, 1f, 1f, 1.0f-(currentTimer/fadeTime)));
                        }
                        else
                        {
                            spriteBatch.Draw(tex, new Rectangle((int)(pos.X + xTileStart), (int)(pos.Y + yTileStart), m_tileWidth, m_tileHeight),
                                new Color(1f, 1f, 1f, (currentTimer/fadeTime)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks bomb cells without repeats by shuffling every index from 0 to width * height - 1
        /// and taking the first m_numBombs; an m_numBombs larger than the tile count would index
        /// past the shuffled list.
        /// </summary>
        private void GenerateBombs()
        {
            //list of all used indices, no dupes!
            List<int> bombIndices = new List<int>();
            for (int i = 0; i < m_boardHeight * m_boardWidth; ++i)
            {
                bombIndices.Add(i);
            }

            ShuffleList(bombIndices);

            for (int i = 0; i < m_numBombs; ++i)
            {
                // Converts a flat index to (column,row): on a 9-wide board, index 40 becomes (4,
                // 4) and index 13 becomes (4, 1).
                m_bombs.Add(new Vector2(bombIndices[i] % m_boardWidth, bombIndices[i] / m_boardWidth));
                m_bombsIndex.Add(bombIndices[i]);
                m_tiles[bombIndices[i]].Type = TileType.TileBomb;
            }
        }

        /// <summary>
        /// Sets each non-bomb tile's Type from its count of bombs among up to eight neighbours;
        /// edge and corner tiles have fewer neighbours, which IsValidTileIndex filters out.
        /// </summary>
        private void GenerateNumberedTiles()
        {
            for (int i = 0; i < m_boardHeight; ++i)
            {
                for (int j = 0; j < m_boardWidth; ++j)
                {
                    //for each tile, check its surrounding 8 tiles to count how many are bombs
                    if (m_tiles[i * m_boardWidth + j].Type != TileType.TileBomb)//no need to set the value here if this is a bomb tile
                    {
                        int numBombs = 0;
                        for (int k = -1; k <= 1; k++)
                        {
                            for (int l = -1; l <= 1; l++)
                            {
                                if(k != 0 || l != 0)//skip i,j because that will be the current tile
                                    if(IsValidTileIndex(j+l, i+k)
                                        && m_tiles[(i + k) * m_boardWidth + (j + l)].Type == TileType.TileBomb)//get bombs
                                        numBombs++;
                            }
                        }
                        
                        // Zero neighbouring bombs gives TileBlank; a corner tile with one bomb
                        // diagonally adjacent becomes TileOne.
                        m_tiles[i * m_boardWidth + j].Type = GetTileTypeByNumBombs(numBombs);
                    }
                }
            }
        }

        /// <summary>
        /// Uses recursion to reveal tiles in a zone around the empty tile the player chose
        /// </summary>
        public void RevealBlankZone(Queue<Vector2> tiles, int playerNum, ref List<int> revealedIndices)
        {
            // Each call dequeues one blank tile, uncovers its covered neighbours and enqueues the
            // blank ones, then calls itself for the next queued tile. The flood ends when the
            // queue empties, and recursion depth equals the number of blanks processed. The caller
            // must already have revealed the starting tile, because this only opens neighbours and
            // doesn't add the start to revealedIndices.
            if(tiles.Count == 0)
            {
                return;
            }

            Vector2 v = tiles.Dequeue();
            int x = (int)v.X;
            int y = (int)v.Y;

            for (int i = -1; i <= 1; ++i)
                        {
                for (int j = -1; j <= 1; ++j)
                {
                    // Only TileDefault neighbours are touched, so flags stay in place and no tile
                    // is counted twice in m_revealedTiles.
                    if (i != 0 || j != 0)//skip i,j 
                    {
                        if (IsValidTileIndex(x + j, y + i))
                        {
                            // Numbered neighbours are shown but not enqueued, so the flood stops
                            // at the ring of numbers around a blank area.
                            if (IsNumberedTile(m_tiles[(y + i) * m_boardWidth + x + j].Type)
                                && m_tiles[(y + i) * m_boardWidth + (x + j)].VisibleType == TileType.TileDefault)
                            {
                                m_tiles[(y + i) * m_boardWidth + (x + j)].VisibleType = m_tiles[(y + i) * m_boardWidth + (x + j)].Type;
                                
                                // In Zones mode, numbered tiles are credited to the player through
                                // TileRevealed; blank tiles only record who revealed them.
                                if (m_game.GameManager.CurrentGameState == GameState.Zones)
                                {
                                    m_tiles[(y + i) * m_boardWidth + (x + j)].ClickedByPlayerNum = playerNum;
                                    ((Menus.ZonesGameplay)m_game.GameManager.CurrentMenu).TileRevealed(playerNum);
                                }

                                revealedIndices.Add((y + i) * m_boardWidth + (x + j));
                                m_revealedTiles++;
                                // Checked after each reveal so that GameWonPosition records the
                                // exact tile that completed the board.
                                if (GameWin)
                                {
                                    GameWonPosition = new Vector2(x + j, y + i);
                                }
                            }
                            else if (m_tiles[(y + i) * m_boardWidth + (x + j)].Type == TileType.TileBlank
                                     && m_tiles[(y + i) * m_boardWidth + (x + j)].VisibleType == TileType.TileDefault)
                                         {
                                m_tiles[(y + i) * m_boardWidth + (x + j)].VisibleType = TileType.TileBlank;

                                if (m_game.GameManager.CurrentGameState == GameState.Zones)
                                {
                                    m_tiles[(y + i) * m_boardWidth + (x + j)].ClickedByPlayerNum = playerNum;
                                }
                                revealedIndices.Add((y + i) * m_boardWidth + (x + j));
                                m_revealedTiles++;

                                // Blank neighbours are enqueued so the flood continues from them.
                                tiles.Enqueue(new Vector2(x + j, y + i));
                                if (GameWin)
                                {
                                    GameWonPosition = new Vector2(x + j, y + i);
                                }
                            }
                        }
                    }
                }
            }

            RevealBlankZone(tiles, playerNum, ref revealedIndices);
        }

        /// <summary>
        /// When a player selects a numbered tile, player's can select a surrounding guessed bomb/bombs, the game then shows
        /// the correct result for the remaining tiles
        /// e.g. If a 3 tile is selected and 1 surrounding tile is marked as a bomb, the other 2 will automatically be 'cleared'
        /// </summary>
        private void ClearKnownTiles(Vector2 cursorPos, int playerNum)
        {
            //get the total number of tiles to clear
            //identify if a tile has already been cleared previously
            int x = (int)cursorPos.X;
            int y = (int)cursorPos.Y;
            // The number shown on the chosen tile; any non-numbered visible type gives 0.
            int numTilesCount = GetNumBombsByTileType(m_tiles[y * m_boardWidth + x].VisibleType);

            // Counts flagged and already-hit neighbours, while indices collects the still-covered
            // ones as flat indices.
            int prevClearedCounter = 0;
            List<int> indices = new List<int>();

            for (int i = -1; i <= 1; ++i)
            {
                for (int j = -1; j <= 1; ++j)
                {
                    if (i != 0 || j != 0)//skip i,j because that will be the current tile
                    {
                        if (IsValidTileIndex(x + j, y + i))
                        {
                            if (m_tiles[(y + i) * m_boardWidth + (x + j)].VisibleType == TileType.TileFlag 
                                || m_tiles[(y + i) * m_boardWidth + (x + j)].VisibleType == TileType.TileBombWrong)
                            {
                                prevClearedCounter++;
                            }
                            else if (m_tiles[(y + i) * m_boardWidth + (x + j)].VisibleType == TileType.TileDefault)
                            {
                                indices.Add((y + i) * m_boardWidth + (x + j));
                            }
                        }
                    }
                }
            }

            // The remaining neighbours are opened only when the marked neighbours match the
            // number; a 3 with three flags opens its other covered neighbours, while a 3 with two
            // flags does nothing. Flags aren't checked against real bombs, so a misplaced flag
            // leaves a bomb among the tiles opened.
            if (prevClearedCounter == numTilesCount)
            {
                //the stray tiles have been identified by the user and should now reveal how many were actually cleared
                for (int i = 0; i < indices.Count; ++i)
                {
                    // Covered blanks are revealed here and then flooded, since opening one may
                    // uncover many others.
                    if (m_tiles[indices[i]].VisibleType == TileType.TileDefault 
                        && m_tiles[indices[i]].Type == TileType.TileBlank)
                    {
                        m_tiles[indices[i]].VisibleType = m_tiles[indices[i]].Type;
                        m_tiles[indices[i]].ClickedByPlayerNum = playerNum;
                        m_revealedTiles++;
                        if (GameWin)
                        {
                            GameWonPosition = m_tiles[indices[i]].m_pos / m_tileWidth;
                        }

                        //reveal all tiles around the chosen blank tiles
                        Queue<Vector2> tileList = new Queue<Vector2>();
                        var index = indices[i];
                        var x2 = index % m_boardWidth;
                        // Converts the flat index back to (column,row); x2 is already the
                        // remainder, so subtracting it before dividing gives the same row as plain
                        // integer division.
                        var y2 = (index - x2)/m_boardWidth;
                        tileList.Enqueue(new Vector2(x2, y2));

                        List<int> revealedIndices = new List<int>();
                        RevealBlankZone(tileList, playerNum, ref revealedIndices);

                        //if the blank spread goes around a tile but the tile has already been cleared by the user,
                        //remove it from the list so it doesn't 'Flash'(reveal the tile twice) the tile
                        foreach(int j in revealedIndices)
                        {
                            if(indices.Contains(j))
                            {
                                indices.Remove(j);
                            }
                        }

                        //restart to cover any edge cases where the removed tiles were the ones being checked
                        i = -1;
                    }
                    else//if any the tiles contain a bomb at this point, reveal the bomb and then exit
                    {
                        // The first bomb found ends the whole step: it is marked as hit and
                        // counted both as a flag and as a bomb clicked, and the remaining covered
                        // neighbours stay hidden.
                        if (m_tiles[indices[i]].Type == TileType.TileBomb)
                        {
                            m_tiles[indices[i]].VisibleType = TileType.TileBombWrong;
                            m_tiles[indices[i]].ClickedByPlayerNum = playerNum;
                            m_numFlags++;

                            foreach (var player in m_players)
                            {
                                if (player.PlayerNum == playerNum && !player.NetworkPlayer)
                                {
                                    // Only local players' controllers vibrate; network players are
                                    // skipped.
                                    m_game.GamePadHelper.SetVibration(player.ControllerIndex, 0.75f, 0.25f, 750);
                                }
                            }

                            if (bombFoundHandler != null)
                            {
                                // The event position is converted from the flat index to
                                // (column,row).
                                bombFoundHandler(new Vector2(indices[i] % m_boardWidth, indices[i] / m_boardWidth), playerNum);
                            }

                            m_bombsClicked++;
                            return;
                        }
                        else if (m_tiles[indices[i]].VisibleType != m_tiles[indices[i]].Type)
                        {
                            m_tiles[indices[i]].VisibleType = m_tiles[indices[i]].Type;
                            m_tiles[indices[i]].ClickedByPlayerNum = playerNum;
                            if (m_game.GameManager.CurrentGameState == GameState.Zones)
                            {
                                m_tiles[indices[i]].ClickedByPlayerNum = playerNum;
                                ((Menus.ZonesGameplay)m_game.GameManager.CurrentMenu).TileRevealed(playerNum);
                            }
                            m_revealedTiles++;
                            if (GameWin)
                            {
                                GameWonPosition = m_tiles[indices[i]].m_pos / m_tileWidth;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// converts an int number to an equivalent TileType
        /// </summary>
        private TileType GetTileTypeByNumBombs(int bombs)
        {
            // Counts outside 1 to 8, including 0, map to TileBlank.
            switch (bombs)
            {
                case 1:     return TileType.TileOne;
                case 2:     return TileType.TileTwo;
                case 3:     return TileType.TileThree;
                case 4:     return TileType.TileFour;
                case 5:     return TileType.TileFive;
                case 6:     return TileType.TileSix;
                case 7:     return TileType.TileSeven;
                case 8:     return TileType.TileEight;
                default:    return TileType.TileBlank;
            }
        }

        /// <summary>
        /// converts a tile type to an equivalent int number
        /// </summary>
        private int GetNumBombsByTileType(TileType type)
        {
            // Non-numbered types, including covered and flagged tiles, give 0.
            switch (type)
            {
                case TileType.TileOne:      return 1;
                case TileType.TileTwo:      return 2;
                case TileType.TileThree:    return 3;
                case TileType.TileFour:     return 4;
                case TileType.TileFive:     return 5;
                case TileType.TileSix:      return 6;
                case TileType.TileSeven:    return 7;
                case TileType.TileEight:    return 8;
                default:                    return 0;
            }
        }

        /// <summary>
        /// return if a tile is a numbered tile
        /// </summary>
        private bool IsNumberedTile(TileType type)
        {
            // Treats every TileType value from TileOne to TileEight inclusive as numbered.
            return type >= TileType.TileOne && type <= TileType.TileEight;
        }

        /// <summary>
        /// Check if the index is within the array size
        /// </summary>
        private bool IsValidTileIndex(int x, int y)
        {
            // Bounds are in tile coordinates; callers test each neighbour here before computing a
            // flat index, since an out-of-range x would otherwise wrap onto the adjacent row.
            if (x >= 0 && x < m_boardWidth && y >= 0 && y < m_boardHeight)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// shuffle a list of any template type
        /// </summary>
        //http://stackoverflow.com/questions/273313/randomize-a-listt
        private List<T> ShuffleList<T>(List<T> listToShuffle)
        {
            // Fisher–Yates shuffle in place: each position from the end swaps with a random
            // position at or before it. It returns the same list, and each call advances rand, so
            // later random picks depend on how often this ran.
            for (int i = listToShuffle.Count - 1; i > 0; --i)
            { 
                int randIndex = rand.Next(i + 1);

                T tempVar = listToShuffle[i];
                listToShuffle[i] = listToShuffle[randIndex];
                listToShuffle[randIndex] = tempVar;
            }

            return listToShuffle;
        }

        public void RevealTile(Vector2 cursorPos, int playerNum)
        {
            // Branches on the hidden Type and on what is shown: a covered blank floods, a covered
            // number is shown, a covered bomb is a hit, and a shown number triggers
            // ClearKnownTiles. Flagged tiles and shown blanks match no branch and are left alone.
            var type = m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].Type;
            var visibleType = m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType;
            if (type == TileType.TileBlank && visibleType == TileType.TileDefault)
            {
                // The starting blank is revealed here because RevealBlankZone only opens its
                // neighbours.
                m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType = m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].Type;
                m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].ClickedByPlayerNum = playerNum;
                m_revealedTiles++;
                if (GameWin)
                {
                    GameWonPosition = cursorPos;
                }

                Queue<Vector2> tileList = new Queue<Vector2>();
                tileList.Enqueue(cursorPos);
                List<int> revealedIndices = new List<int>();
                RevealBlankZone(tileList, playerNum, ref revealedIndices);
            }
            else if (IsNumberedTile(type) && visibleType == TileType.TileDefault)
            {
                m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType = m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].Type;
                m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].ClickedByPlayerNum = playerNum;
                // Of the two reveal branches here, only this numbered one reports to
                // ZonesGameplay; revealing a blank start tile records the player but doesn't call
                // TileRevealed.
                if (m_game.GameManager.CurrentGameState == GameState.Zones)
                {
                    ((Menus.ZonesGameplay)m_game.GameManager.CurrentMenu).TileRevealed(playerNum);
                }
                m_revealedTiles++;
                if (GameWin)
                {
                    GameWonPosition = cursorPos;
                }
            }
            else if (m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].Type == TileType.TileBomb
                && m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType == TileType.TileDefault)
            {
                // A hit bomb is shown as TileBombWrong and counted as a flag, so BombsRemaining
                // drops as if it had been flagged.
                m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType = TileType.TileBombWrong;
                m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].ClickedByPlayerNum = playerNum;
                m_numFlags++;

                foreach (var player in m_players)
                {
                    if (player.PlayerNum == playerNum && !player.NetworkPlayer)
                    {
                        m_game.GamePadHelper.SetVibration(player.ControllerIndex, 0.75f, 0.25f, 750);
                    }
                }

                //Call the methods subscribed to the Bomb Found Event to show whose player cursor corrisponds to which position in the gameboard!
                if(bombFoundHandler != null)
                {
                    bombFoundHandler(cursorPos, playerNum);
                }

                // m_bombsClicked lets BoardClear finish once every tile is either revealed or a
                // hit bomb.
                m_bombsClicked++;
            }
            //If the tile clicked on has already been found show which surround tiles are bombs or not!
            else if (IsNumberedTile(visibleType))
            {
                ClearKnownTiles(cursorPos, playerNum);
            }
        }

        //Shows a grid of squares around the cursor corriponding to the squares a player could reveal
        public void ShowPotentialTiles(Vector2 cursorPos)
        {
            // Highlights the 3x3 block around the cursor, centre included, when the centre is
            // covered or a shown number; only covered, flagged or hit tiles in that block are
            // marked. Highlights accumulate across calls until HidePotentialTiles clears them all.
            int x = (int)cursorPos.X;
            int y = (int)cursorPos.Y;

            if (IsNumberedTile(m_tiles[y * m_boardWidth + x].VisibleType) || m_tiles[y * m_boardWidth + x].VisibleType == TileType.TileDefault) //If the tile is a number tile, shows a grid
            {
                for (int i = -1; i <= 1; ++i)
                {
                    for (int j = -1; j <= 1; ++j)
                    {
                        if (IsValidTileIndex(x + j, y + i)) //checks if the tile is actually valid to highlights
                        {
                            if (m_tiles[(y + i) * m_boardWidth + (x + j)].VisibleType == TileType.TileDefault //only highlights tiles if they are not cleared or flagged
                                || m_tiles[(y + i) * m_boardWidth + (x + j)].VisibleType == TileType.TileFlag
                                || m_tiles[(y + i) * m_boardWidth + (x + j)].VisibleType == TileType.TileBombWrong)
                            {
                                m_tiles[(y + i) * m_boardWidth + (x + j)].Highlighted = true;
                            }
                        }
                    }
                }
            }
        }

        public void HidePotentialTiles()
        {
            //hides all previously highlighted tiles, around every player's cursor
            foreach (Tile tile in m_tiles)
            {
                tile.Highlighted = false;
            }
        }

        public void PlaceFlag(Vector2 cursorPos)
        {
            var type = m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType;

            // Toggles a covered tile to flagged and a flagged tile back to covered, keeping
            // m_numFlags in step; revealed tiles are left alone.
            if (type == TileType.TileDefault)
            {
                m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType = TileType.TileFlag;
                m_numFlags++;
            }
            else if (type == TileType.TileFlag)
            {
                m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType = TileType.TileDefault;
                m_numFlags--;
            }
        }

        public void SetDefault(Vector2 cursorPos)
        {
            var type = m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType;
            // Only removes a flag; unlike PlaceFlag, it never adds one.
            if (type == TileType.TileFlag)
            {
                m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType = TileType.TileDefault;
                m_numFlags--;
            }
        }

        public void SetFlagged(Vector2 cursorPos)
        {
            var type = m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType;
            // Sets the flag whatever was shown, but counts it only when the tile was covered, so
            // flagging an already flagged tile leaves the count unchanged.
            m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X].VisibleType = TileType.TileFlag;
            if (type == TileType.TileDefault)
            {
                m_numFlags++;
            }
        }

        public Tile GetTile(Vector2 cursorPos)
        {
            // No bounds check is made; the position must be inside the board in tile coordinates.
            return m_tiles[(int)cursorPos.Y * m_boardWidth + (int)cursorPos.X];
        }

        /// <summary>
        /// gets the width of the board in tiles
        /// </summary>
        public int Width
        {
            get{return m_boardWidth;}
        }

        /// <summary>
        /// gets the height of the board in tiles
        /// </summary>
        public int Height
        {
            get { return m_boardHeight; }
        }

        public int RevealedTiles
        {
            get { return m_revealedTiles; }
        }

        public int BombsRemaining
        {
            // For example, 10 bombs with 3 flags and 1 hit bomb gives 6.
            get { return m_numBombs - m_numFlags; }
        }

        public bool GameWin
        {
            get
            {
                // A 9x9 board with 10 bombs is won once 71 tiles are revealed; bomb hits don't
                // count toward it.
                return (m_revealedTiles == ((m_boardWidth * m_boardHeight) - m_numBombs));
            }
        }

        public bool BoardClear
        {
            get
            {
                // Unlike GameWin, this counts hit bombs; 71 revealed tiles plus 10 hit bombs on a
                // 9x9 board fills all 81.
                return ((m_revealedTiles + m_bombsClicked) == (m_boardWidth * m_boardHeight));
            }
        }

        public bool FadeOut
        {
            // Setting either direction restarts the fade from zero, so Draw's alpha jumps back to
            // its starting value.
            set { currentTimer = 0; fadeOut = value; }
        }

        public bool FadeOutComplete
        {
            // The exact comparison works because Update clamps currentTimer to exactly fadeTime.
            get { return fadeOut && currentTimer == fadeTime; }
        }

        public List<Tile> Tiles
        {
            // Returns the board's own list, so changes made through it change the board.
            get { return m_tiles; }
        }

        public Vector2 GetRandomDefaultTilePosition()
        {
            // Gathers every covered tile, shuffles the positions with rand and returns the first;
            // the result is the tile's m_pos, in pixels. With no covered tiles left, reading
            // element 0 throws.
            List<Vector2> defaultTilePositions = new List<Vector2>();
            foreach (var tile in m_tiles)
            {
                if (tile.VisibleType == TileType.TileDefault)
                {
                    defaultTilePositions.Add(tile.m_pos);
                }
            }

            ShuffleList(defaultTilePositions);

            return defaultTilePositions[0];
        }
    }
}
