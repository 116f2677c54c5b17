using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace XNA_Minesweeper
{
    /// <summary>
    /// Draws the backdrop plus fixed pools of bombs and shapes. Dead entries are reused rather than
    /// allocated, so at most 10 bombs and 20 shapes show at once.
    /// </summary>
    public class GameBackground
    {
        const int maxBombs = 10;                        // max number of AnimationBombs Possible in existance at once
        const int maxShapes = 20;                       // max number if AnimationShapes Possible in existance at once
        /// <summary>
        /// Spawn delays are drawn uniformly from [0, 3) seconds.
        /// </summary>
        const float maxAddTime = 3f;                    // maximum number of seconds that we will wait. minimum will be 0. 0-maximum

        // textures
        Texture2D background;                           // background texture
        List<Texture2D> bgShapes;                       // list of background shape textures
        Texture2D spikyBomb;                            // non-animated bomb texture
        List<Texture2D> bombAnimation;                  // all of the bomb animation textures

        // timing variables
        float bombTimeCounter = 0;                      // counter for a new bomb to be launched
        float shapeTimeCounter = 0;                     // counter for a new shape to be drawn

        Random rand = new Random();                     // used for a variety of random numbers

        // lists of animation things
        AnimationBomb[] bombList = new AnimationBomb[maxBombs];
        AnimationShape[] shapeList = new AnimationShape[maxShapes];
        /// <summary>
        /// This is below the 1f passed in Load, so the first bomb and the first shape spawn
        /// immediately.
        /// </summary>
        float timeToNextAddBomb = 0.1f;
        float timeToNextAddShape = 0.1f;

        public GameBackground()
        {
        }

        /// <summary>
        /// Must run before Update or Draw, because the pools are filled only here and would
        /// otherwise hold nulls.
        /// </summary>
        public void Load(ContentManager Content)
        {
            // load all of the necessary textures
            background = Content.Load<Texture2D>(@"Textures/background");
            spikyBomb = Content.Load<Texture2D>(@"Textures/Bomb/Spiky");
            bgShapes = new List<Texture2D>();
            bgShapes.Add(Content.Load<Texture2D>(@"Textures/BGShapes/Pattern1"));
            bgShapes.Add(Content.Load<Texture2D>(@"Textures/BGShapes/Pattern2"));
            bgShapes.Add(Content.Load<Texture2D>(@"Textures/BGShapes/Pattern3"));
            bombAnimation = new List<Texture2D>();
            bombAnimation.Add(Content.Load<Texture2D>(@"Textures/Bomb/bomb00"));
            bombAnimation.Add(Content.Load<Texture2D>(@"Textures/Bomb/bomb01"));
            bombAnimation.Add(Content.Load<Texture2D>(@"Textures/Bomb/bomb02"));
            bombAnimation.Add(Content.Load<Texture2D>(@"Textures/Bomb/bomb03"));
            bombAnimation.Add(Content.Load<Texture2D>(@"Textures/Bomb/bomb04"));
            bombAnimation.Add(Content.Load<Texture2D>(@"Textures/Bomb/bomb05"));
            bombAnimation.Add(Content.Load<Texture2D>(@"Textures/Bomb/bomb06"));
            bombAnimation.Add(Content.Load<Texture2D>(@"Textures/Bomb/bomb07"));

            // create all of the AnimationBombs and AnimationShapes
            for (int i = 0; i < maxBombs; i++)
            {
                bombList[i] = new AnimationBomb();
            }
            for (int i = 0; i < maxShapes; i++)
            {
                shapeList[i] = new AnimationShape();
            }

            // launch one new bomb. mainly used to launch a bomb initially so we dont wait fo rthe bomb to be launched. looks a little better. same thing for shapes.
            AddBomb(1f);
            AddShape(1f);
            // After the first spawn the delay is re-rolled in [0, 3), so each later call spawns
            // only once the accumulated seconds reach the new delay. Between one and five shapes
            // start.
            AddShape(1f);
            AddShape(1f);
            AddShape(1f);
            AddShape(1f);
        }

        public void Update(float timeDiff)
        {
            // loop through the bomb list and update it if we need to
            for (int i = 0; i < maxBombs; i++)
            {
                if (!bombList[i].dead)
                {
                    bombList[i].Update(timeDiff);
                }
            }

            // loop through the shape list and update it if we need to
            for (int i = 0; i < maxShapes; i++)
            {
                if (!shapeList[i].dead)
                {
                    shapeList[i].Update(timeDiff);
                }
            }

            // add some new bombs and shapes if necessary
            AddBomb(timeDiff);
            AddShape(timeDiff);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            // draw the background
            spriteBatch.Draw(background, new Rectangle(0, 0, GameBoard.XResolution, GameBoard.YResolution), Color.White);

            // draw the necessary bombs
            for (int i = 0; i < maxBombs; i++)
            {
                if (!bombList[i].dead)
                {
                    // Origin (256, 256) is the pivot for rotation and placement. Scale is
                    // size/1024, so size 200 draws at about 0.195.
                    spriteBatch.Draw(spikyBomb,
                                     bombList[i].position,
                                     null,
                                     new Color((byte)20, (byte)20, (byte)20, (byte)bombList[i].currentAlpha),
                                     bombList[i].rotationAngle,
                                     new Vector2(256f, 256f),
                                     new Vector2(bombList[i].size / 1024f, bombList[i].size / 1024f),
                                     SpriteEffects.None,
                                     0f);
                }
            }

            // draw the necessary shapes
            for (int i = 0; i < maxShapes; i++)
            {
                if (!shapeList[i].dead)
                {
                    // patternIndex comes from rand.Next(bgShapes.Count) in AddShape, so it is a
                    // valid index into bgShapes.
                    spriteBatch.Draw(bgShapes[shapeList[i].patternIndex],
                                     shapeList[i].position,
                                     null,
                                     new Color((byte)20, (byte)20, (byte)20, (byte)shapeList[i].currentAlpha),
                                     0,
                                     new Vector2(128f, 128f),
                                     new Vector2(shapeList[i].currentSize / 256f, shapeList[i].currentSize / 256f),
                                     SpriteEffects.None,
                                     0f);
                }
            }

            spriteBatch.End();
        }

        private void AddBomb(float timeDiff)
        {
            // incrase a time counter
            bombTimeCounter += timeDiff;

            // if the counter is bigger than the amount of time we need to wait until we add a new bomb
            if (bombTimeCounter >= timeToNextAddBomb)
            {
                // go through all of the AnimationBombs and find one that is dead.
                for (byte i = 0; i < maxBombs; i++)
                {
                    if (bombList[i].dead)
                    {
                        // get a random starting position
                        float x = (float)(rand.NextDouble() * GameBoard.XResolution);
                        float y = (float)(rand.NextDouble() * GameBoard.YResolution);

                        // get a random direction
                        float dx = (float)rand.NextDouble();
                        float dy = (float)rand.NextDouble();

                        // create the new bomb at the new position and with the new direction. random height
                        bombList[i].Set(new Vector2(x, y), new Vector2(dx, dy), rand.Next(150, 250));
                        timeToNextAddBomb = (float)(rand.NextDouble() * maxAddTime);    // next time to add a bomb. random
                        bombTimeCounter = 0;                                            // reset the counter
                        break;                                                          // break so we dont add more than one. dont want our checks to take too long
                    }
                }
            }
        }

        private void AddShape(float timeDiff)
        {
            // increase the time counter
            shapeTimeCounter += timeDiff;

            // if we need to start the animation
            if (shapeTimeCounter >= timeToNextAddShape)
            {
                // find a dead shape and animate it
                for (byte i = 0; i < maxShapes; i++)
                {
                    if (shapeList[i].dead)
                    {
                        float x = (float)(rand.NextDouble() * GameBoard.XResolution);       // random starting x
                        float y = (float)(rand.NextDouble() * GameBoard.YResolution);       // random staring y
                        float dx = (float)(rand.NextDouble() - .5);                         // random velocity dx. can be positive or negative
                        float dy = (float)(rand.NextDouble() - .5);                         // random velocity dy. can be positive or negative
                        // Next(bgShapes.Count) gives 0 to 2 with three patterns loaded. The other
                        // two ranges are 50 to 149 and 50 to 199, since their upper bounds are
                        // excluded.
                        shapeList[i].Set(rand.Next(bgShapes.Count),                         // get a random pattern image and reset the shape
                                         new Vector2(x, y),
                                         new Vector2(dx, dy),
                                         rand.Next(50, 150),
                                         rand.Next(50, 200));
                        timeToNextAddShape = (float)(rand.NextDouble() * maxAddTime);           // get a random time to the next shape
                        shapeTimeCounter = 0;                                               // reset the counter
                        break;                                                              // dont want any more animation. 
                    }
                }
            }
        }
    }
}
