/*
 * Draws a 28-by-12 grid of 24-pixel tiles for the menus, where each cell holds an integer code
 * that picks a letter, digit, punctuation mark, controller button, menu tile or game-board tile.
 * Callers build a frame in their own int grid with the static Write and Clear helpers, pass it to
 * LoadNextFrame, then call Update each tick and Draw inside an active SpriteBatch. LoadNextFrame
 * stores the frame as a target, and Update copies it into the shown grid column by column over
 * UpdateTimeLength, so a new frame sweeps in from the left unless it is loaded instantly. Update
 * also advances the timers behind the pulsing selection highlight and the swaying side arrows.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNA_Minesweeper.Menus
{
    public class MenuRenderer
    {
        /// <summary>
        /// Used in the constructor for its content manager.
        /// </summary>
        private Game1 game;

        /// <summary>
        /// Drawn for code 0, and also as the fallback for any code that no branch in Draw
        /// recognizes.
        /// </summary>
        private Texture2D empty;
        private Texture2D filled;

        /// <summary>
        /// Arrow art drawn just outside the left and right grid edges while DrawArrow is set.
        /// </summary>
        private Texture2D menuLeft;
        private Texture2D menuRight;

        private bool drawArrow = false;
        /// <summary>
        /// Phase in radians for the arrow sway; Update advances it by 5 per unit of timeDiff and
        /// never wraps it.
        /// </summary>
        private float arrowTimer = 0.0f;

        /// <summary>
        /// Codes 2-5 draw menu1-menu4 dimmed and codes 6-9 draw the b variants at full colour; the
        /// b variants are also the pulsing overlay for a selected 2-5 tile.
        /// </summary>
        private Texture2D menu1;
        private Texture2D menu2;
        private Texture2D menu3;
        private Texture2D menu4;
        private Texture2D menu1b;
        private Texture2D menu2b;
        private Texture2D menu3b;
        private Texture2D menu4b;
        private Texture2D menuA;
        private Texture2D menuB;
        private Texture2D menuX;
        private Texture2D menuY;
        private Texture2D menuStart;
        private Texture2D menuStartDisabled;
        private Texture2D menuPeriod;
        private Texture2D menuDash;
        private Texture2D menuSlash;
        private Texture2D menuAsterisk;
        private Texture2D menuColon;
        private Texture2D menuLParen;
        private Texture2D menuRParen;
        /// <summary>
        /// The order of these lists is part of the code table: Draw indexes menuAlphabet by code
        /// minus 10, menuNumbers by code minus 40, and menuBoardTiles by code plus 32 or plus 50.
        /// </summary>
        private List<Texture2D> menuAlphabet = new List<Texture2D>();
        private List<Texture2D> menuNumbers = new List<Texture2D>();
        private List<Texture2D> menuBoardTiles = new List<Texture2D>();

        /// <summary>
        /// Time per radian of the selection pulse; Update divides elapsed time by it, so 0.25
        /// advances the pulse 4 radians per unit of time and one full fade cycle takes about 1.57.
        /// </summary>
        private const float selectionTimePeriod = 0.25f;
        /// <summary>
        /// Code whose cells get the pulsing overlay; only 2-5 produce one, so the default -1 shows
        /// nothing extra.
        /// </summary>
        private int selectedTile = -1;
        private float selectionTimer = 0.0f;

        private const int boardWidth = 28;
        private const int boardHeight = 12;
        /// <summary>
        /// Frame being swept in, indexed [row, column] like every grid here.
        /// </summary>
        private int[,] nextTileDisplay;
        /// <summary>
        /// Frame actually drawn; Update copies columns into it from nextTileDisplay.
        /// </summary>
        private int[,] tileDisplay;

        private Texture2D bgTexture;

        /// <summary>
        /// Duration of one full column sweep, in the same units as the timeDiff passed to Update.
        /// </summary>
        private float updateTimeLength = 1.0f;
        /// <summary>
        /// True from LoadNextFrame until Update sees currentTimer reach updateTimeLength; exposed
        /// as UpdateInProgress.
        /// </summary>
        private bool nextDisplayLoaded = false;
        private float currentTimer = 0.0f;

        public MenuRenderer(Game1 g)
        {
            game = g;

            // Both grids start at code 0, so the first Draw shows only empty tiles.
            tileDisplay = new int[boardHeight, boardWidth];
            nextTileDisplay = new int[boardHeight, boardWidth];
            for (int numY = 0; numY < boardHeight; ++numY)
            {
                for (int numX = 0; numX < boardWidth; ++numX)
                {
                    tileDisplay[numY, numX] = 0;
                    nextTileDisplay[numY, numX] = 0;
                }
            }

            empty = g.Content.Load<Texture2D>("Textures/Tiles/default");
            filled = g.Content.Load<Texture2D>("Textures/Tiles/filled");

            menuLeft = g.Content.Load<Texture2D>("Textures/Menu/left");
            menuRight = g.Content.Load<Texture2D>("Textures/Menu/right");
            menu1 = g.Content.Load<Texture2D>("Textures/Menu/menu1");
            menu2 = g.Content.Load<Texture2D>("Textures/Menu/menu2");
            menu3 = g.Content.Load<Texture2D>("Textures/Menu/menu3");
            menu4 = g.Content.Load<Texture2D>("Textures/Menu/menu4");
            menu1b = g.Content.Load<Texture2D>("Textures/Menu/menu1b");
            menu2b = g.Content.Load<Texture2D>("Textures/Menu/menu2b");
            menu3b = g.Content.Load<Texture2D>("Textures/Menu/menu3b");
            menu4b = g.Content.Load<Texture2D>("Textures/Menu/menu4b");
            menuA = g.Content.Load<Texture2D>("Textures/Menu/menuButtonA3");
            menuB = g.Content.Load<Texture2D>("Textures/Menu/menuButtonB3");
            menuX = g.Content.Load<Texture2D>("Textures/Menu/menuButtonX3");
            menuY = g.Content.Load<Texture2D>("Textures/Menu/menuButtonY3");
            menuStart = g.Content.Load<Texture2D>("Textures/Menu/startButton");
            menuStartDisabled = g.Content.Load<Texture2D>("Textures/Menu/startButtonDisabled");
            menuPeriod = g.Content.Load<Texture2D>("Textures/Menu/textPeriod");
            menuDash = g.Content.Load<Texture2D>("Textures/Menu/textDash");
            menuSlash = g.Content.Load<Texture2D>("Textures/Menu/textSlash");
            menuAsterisk = g.Content.Load<Texture2D>("Textures/Menu/textAsterisk");
            menuColon = g.Content.Load<Texture2D>("Textures/Menu/textColon");
            menuLParen = g.Content.Load<Texture2D>("Textures/Menu/textLeftParen");
            menuRParen = g.Content.Load<Texture2D>("Textures/Menu/textRightParen");

            // Added in digit order so menuNumbers[d] is the texture for digit d.
            menuNumbers.Add(g.Content.Load<Texture2D>("Textures/Menu/text0"));
            menuNumbers.Add(g.Content.Load<Texture2D>("Textures/Menu/text1"));
            menuNumbers.Add(g.Content.Load<Texture2D>("Textures/Menu/text2"));
            menuNumbers.Add(g.Content.Load<Texture2D>("Textures/Menu/text3"));
            menuNumbers.Add(g.Content.Load<Texture2D>("Textures/Menu/text4"));
            menuNumbers.Add(g.Content.Load<Texture2D>("Textures/Menu/text5"));
            menuNumbers.Add(g.Content.Load<Texture2D>("Textures/Menu/text6"));
            menuNumbers.Add(g.Content.Load<Texture2D>("Textures/Menu/text7"));
            menuNumbers.Add(g.Content.Load<Texture2D>("Textures/Menu/text8"));
            menuNumbers.Add(g.Content.Load<Texture2D>("Textures/Menu/text9"));

            bgTexture = g.Content.Load<Texture2D>("Textures/BGShapes/singlepixel");

            // Added in A-Z order so code 10 + i maps to the i-th letter.
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textA"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textB"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textC"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textD"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textE"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textF"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textG"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textH"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textI"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textJ"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textK"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textL"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textM"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textN"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textO"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textP"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textQ"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textR"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textS"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textT"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textU"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textV"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textW"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textX"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textY"));
            menuAlphabet.Add(g.Content.Load<Texture2D>("Textures/Menu/textZ"));

            // Position in this list is fixed by Draw: code -32 + i draws entry i as a plain tile
            // (for example, -22 gives index 10, the bomb), and code -50 + i for i up to 13 draws
            // entry i with entry 14 (selection1) laid over it.
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/blank"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/one"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/two"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/three"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/four"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/five"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/six"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/seven"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/eight"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/flag"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/bomb"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/bomb_wrong"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/gem"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/default"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/selection1"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/selection2"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/selection3"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/selection4"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/blank_red"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/blank_blue"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/blank_green"));
            menuBoardTiles.Add(game.Content.Load<Texture2D>("Textures/Tiles/blank_yellow"));
        }

        /// <summary>
        /// Starts an animated sweep to nextDisplay, the same as passing instant as false.
        /// </summary>
        public void LoadNextFrame(int[,] nextDisplay)
        {
            LoadNextFrame(nextDisplay, false);
        }

        /// <summary>
        /// Copies nextDisplay element by element, so it must be at least 12 rows by 28 columns, and
        /// the caller may reuse or change its array afterwards.
        /// </summary>
        public void LoadNextFrame(int[,] nextDisplay, bool instant)
        {
            for (int numY = 0; numY < boardHeight; ++numY)
            {
                for (int numX = 0; numX < boardWidth; ++numX)
                {
                    nextTileDisplay[numY, numX] = nextDisplay[numY, numX];
                }
            }
            // An instant load copies the frame straight into the shown grid and moves the timer to
            // its end, so the next Update clears the pending flag without any visible sweep.
            if (instant)
            {
                currentTimer = updateTimeLength;
                for (int numX = 0; numX < boardWidth; ++numX)
                {
                    for (int numY = 0; numY < boardHeight; ++numY)
                    {
                        tileDisplay[numY, numX] = nextTileDisplay[numY, numX];
                    }
                }
            }
            else
            {
                // Reloading mid-sweep restarts at column 0, and columns already copied from the
                // previous frame stay visible until the new sweep passes them.
                currentTimer = 0.0f;
            }
            // Set even for instant loads, so UpdateInProgress stays true until the next Update
            // call.
            nextDisplayLoaded = true;
        }

        /// <summary>
        /// Writes 28 spaces across row n, which WriteTextToDisplay turns into code 0 (empty) for
        /// every column.
        /// </summary>
        public static void ClearLine(int[,] display, int n)
        {
            MenuRenderer.WriteTextToDisplay(display, 0, n, "                            ");
        }

        /// <summary>
        /// Puts a raw code at column x, row y, with the grid indexed [y, x]; use it for codes that
        /// have no character, such as the button codes -1 to -6 or the negative board-tile codes.
        /// </summary>
        public static void WriteValueToDisplay(int[,] display, int x, int y, int value)
        {
            display[y, x] = value;
        }

        /****************************************************
         * 00-09 = empty, filled and menu tiles
         * 10-35 = letters
         * 36 - asterisk
         * 37 - dash
         * 38 - period
         * 39 - slash
         * 40-49 = 0-9
         * -1,-2,-3,-4 = A,B,X,Y
         * -5 = Start Button
         * **************************************************/
        public static void WriteTextToDisplay(int[,] display, int x, int y, string text)
        {
            // Writes one code per character starting at column x; x plus the text length must stay
            // within the 28 columns, or the array access throws.
            for (int n = 0; n < text.Length; ++n)
            {
                int value = 0;
                switch (text[n])
                {
                    case ' ':
                        value = 0;
                        break;
                    case '*':
                        value = 36;
                        break;
                    case '-':
                        value = 37;
                        break;
                    case '.':
                        value = 38;
                        break;
                    case '/':
                        value = 39;
                        break;
                    // The colon and the parentheses below use codes 50-52, above the digit range
                    // 40-49.
                    case ':':
                        value = 52;
                        break;
                    case '0':
                        value = 40;
                        break;
                    case '1':
                        value = 41;
                        break;
                    case '2':
                        value = 42;
                        break;
                    case '3':
                        value = 43;
                        break;
                    case '4':
                        value = 44;
                        break;
                    case '5':
                        value = 45;
                        break;
                    case '6':
                        value = 46;
                        break;
                    case '7':
                        value = 47;
                        break;
                    case '8':
                        value = 48;
                        break;
                    case '9':
                        value = 49;
                        break;
                    case '(':
                        value = 50;
                        break;
                    case ')':
                        value = 51;
                        break;
                    default:
                        // Any other character becomes its offset from 'A' plus 10, so 'A' gives
                        // 10, 'M' gives 22 and 'Z' gives 35.
                        value = text[n] - 'A' + 10;
                        break;
                }
                display[y, x + n] = value;
            }
        }

        /// <summary>
        /// Called once per tick with the elapsed time; it always advances both pulse timers, but
        /// advances the sweep only while a frame is pending.
        /// </summary>
        public void Update(float timeDiff)
        {
            selectionTimer += timeDiff / selectionTimePeriod;
            arrowTimer += 5.0f * timeDiff;
            if (nextDisplayLoaded)
            {
                currentTimer += timeDiff;
                // When the sweep time runs out, the flag is cleared before the copy below, so that
                // copy takes all 28 columns and the frame ends complete even if large ticks
                // skipped some.
                if (currentTimer >= updateTimeLength)
                {
                    currentTimer = 0.0f;
                    nextDisplayLoaded = false;
                } 
                
                {
                    // Number of columns revealed so far, rounded down plus one so the first column
                    // appears on the first tick. With updateTimeLength 1.0 and currentTimer 0.5,
                    // 28 * 0.5 / 1.0 = 14, plus 1 gives 15. The division only runs while
                    // currentTimer is below updateTimeLength, which keeps the result at most 28.
                    int drawToIndex = nextDisplayLoaded ? (int)(boardWidth * currentTimer / updateTimeLength) + 1 : boardWidth;
                    // Each tick recopies from column 0, so afterwards every column up to
                    // drawToIndex matches nextTileDisplay.
                    for (int numX = 0; numX < drawToIndex; ++numX)
                    {
                        for (int numY = 0; numY < boardHeight; ++numY)
                        {
                            tileDisplay[numY, numX] = nextTileDisplay[numY, numX];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must run between the caller's SpriteBatch.Begin and End. It draws in layers at fixed
        /// screen positions: a translucent backdrop, the optional arrows, then each cell's texture
        /// and any selection overlay.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // Top-left screen corner of the grid in pixels; cell (row, col) lands at (304 +
            // 24*col, 216 + 24*row).
            int drawOffsetX = 304;
            int drawOffsetY = 216;

            // Single-pixel texture stretched to 672 by 288 pixels, covering the whole grid, tinted
            // dark and half transparent.
            spriteBatch.Draw(bgTexture, new Rectangle(drawOffsetX, drawOffsetY, 24 * boardWidth, 24 * boardHeight), new Color(20, 20, 20, 128));

            if (drawArrow)
            {
                // Both arrows use the same sine, subtracted on the left and added on the right, so
                // they move outward and back together by up to 1.5 pixels as mirror images.
                spriteBatch.Draw(menuLeft, new Rectangle((int)(drawOffsetX - 24 - 1.5 * Math.Sin(arrowTimer)), drawOffsetY, 24, 24), Color.White);
                spriteBatch.Draw(menuRight, new Rectangle((int)(drawOffsetX + boardWidth * 24 + 1.5 * Math.Sin(arrowTimer)), drawOffsetY, 24, 24), Color.White);
            }

            for (int numY = 0; numY < boardHeight; ++numY)
            {
                for (int numX = 0; numX < boardWidth; ++numX)
                {
                    // Reset for each cell; only codes 2-5 change the tint before the first draw.
                    Texture2D texture = empty;
                    Color color = Color.White;
                    // The range checks come first; codes outside every range fall through to the
                    // switch, and codes the switch lacks keep the empty texture.
                    if (10 <= tileDisplay[numY, numX] && tileDisplay[numY, numX] <= 35)
                    {
                        texture = menuAlphabet[tileDisplay[numY, numX] - 10];
                    }
                    else if (40 <= tileDisplay[numY, numX] && tileDisplay[numY, numX] <= 49)
                    {
                        texture = menuNumbers[tileDisplay[numY, numX] - 40];
                    }
                    else if (-32 <= tileDisplay[numY, numX] && tileDisplay[numY, numX] <= -11)
                    {
                        texture = menuBoardTiles[tileDisplay[numY, numX] + 32];
                    }
                    else if (-50 <= tileDisplay[numY, numX] && tileDisplay[numY, numX] <= -37)
                    {
                        spriteBatch.Draw(menuBoardTiles[tileDisplay[numY, numX] + 50],
                                new Rectangle(numX * 24 + drawOffsetX,
                                        numY * 24 + drawOffsetY,
                                        24,
                                        24),
                                color);
                        texture = menuBoardTiles[14];
                    }
                    else
                    {
                        switch (tileDisplay[numY, numX])
                        {
                            case 0:
                                texture = empty;
                                break;
                            case 1:
                                texture = filled;
                                break;
                            case 2:
                                // Codes 2-5 are tinted to half intensity and half alpha; when
                                // their code is selected, the pulsing overlay below lays the
                                // bright variant on top.
                                color = new Color(128, 128, 128, 128);
                                texture = menu1;
                                break;
                            case 3:
                                color = new Color(128, 128, 128, 128);
                                texture = menu2;
                                break;
                            case 4:
                                color = new Color(128, 128, 128, 128);
                                texture = menu3;
                                break;
                            case 5:
                                color = new Color(128, 128, 128, 128);
                                texture = menu4;
                                break;
                            case 6:
                                texture = menu1b;
                                break;
                            case 7:
                                texture = menu2b;
                                break;
                            case 8:
                                texture = menu3b;
                                break;
                            case 9:
                                texture = menu4b;
                                break;
                            case -1:
                                texture = menuA;
                                break;
                            case -2:
                                texture = menuB;
                                break;
                            case -3:
                                texture = menuX;
                                break;
                            case -4:
                                texture = menuY;
                                break;
                            case -5:
                                texture = menuStart;
                                break;
                            case -6:
                                texture = menuStartDisabled;
                                break;
                            case 36:
                                texture = menuAsterisk;
                                break;
                            case 37:
                                texture = menuDash;
                                break;
                            case 38:
                                texture = menuPeriod;
                                break;
                            case 39:
                                texture = menuSlash;
                                break;
                            case 50:
                                texture = menuLParen;
                                break;
                            case 51:
                                texture = menuRParen;
                                break;
                            case 52:
                                texture = menuColon;
                                break;
                            default:
                                break;
                        }
                    }

                    spriteBatch.Draw(texture,
                            new Rectangle(numX * 24 + drawOffsetX,
                                    numY * 24 + drawOffsetY,
                                    24,
                                    24),
                           color);
                    // Codes -1 to -10 get a second full-white draw of the same texture, stacked on
                    // the first.
                    if (tileDisplay[numY, numX] < 0 && tileDisplay[numY, numX] > -11)
                    {
                        spriteBatch.Draw(texture,
                                new Rectangle(numX * 24 + drawOffsetX,
                                        numY * 24 + drawOffsetY,
                                        24,
                                        24),
                               Color.White);
                    }
                    // Alpha swings between 0 and 1 as (1 + sin(selectionTimer)) / 2; for example,
                    // selectionTimer at π/2 gives 1 and at 3π/2 gives 0. It is computed for every
                    // cell but used only by the overlay.
                    color = new Color(1.0f, 1.0f, 1.0f, (float)(1 + Math.Sin(selectionTimer)) / 2);
                    // Every cell holding the selected code is highlighted, so several matching
                    // cells all pulse together.
                    if (tileDisplay[numY, numX] == selectedTile)
                    {
                        // Only codes 2-5 have an overlay; each lays its bright b variant over the
                        // dimmed base tile.
                        switch (selectedTile)
                        {
                            case 2:
                                spriteBatch.Draw(menu1b, new Rectangle(numX * 24 + drawOffsetX, numY * 24 + drawOffsetY, 24, 24), color);
                                break;
                            case 3:
                                spriteBatch.Draw(menu2b, new Rectangle(numX * 24 + drawOffsetX, numY * 24 + drawOffsetY, 24, 24), color);
                                break;
                            case 4:
                                spriteBatch.Draw(menu3b, new Rectangle(numX * 24 + drawOffsetX, numY * 24 + drawOffsetY, 24, 24), color);
                                break;
                            case 5:
                                spriteBatch.Draw(menu4b, new Rectangle(numX * 24 + drawOffsetX, numY * 24 + drawOffsetY, 24, 24), color);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read by Draw each frame, so toggling it shows or hides the side arrows immediately.
        /// </summary>
        public bool DrawArrow
        {
            get { return drawArrow; }
            set { drawArrow = value; }
        }

        /// <summary>
        /// Set to a menu code 2-5 to pulse every cell holding that code; other values show no
        /// highlight.
        /// </summary>
        public int SelectedTile
        {
            get { return selectedTile; }
            set { selectedTile = value; }
        }

        /// <summary>
        /// Changing it mid-sweep rescales progress, since Update compares currentTimer against the
        /// new value and divides by it on the next tick.
        /// </summary>
        public float UpdateTimeLength
        {
            get { return updateTimeLength; }
            set { updateTimeLength = value; }
        }

        /// <summary>
        /// True while a loaded frame has not yet fully swept in, including the one tick after an
        /// instant load.
        /// </summary>
        public bool UpdateInProgress { get { return nextDisplayLoaded; } }

        /// <summary>
        /// Grid size in cells, fixed at 28 columns by 12 rows; frames passed to LoadNextFrame need
        /// at least this size.
        /// </summary>
        public int Width { get { return boardWidth; } }
        public int Height { get { return boardHeight; } }
    }
}
