using System;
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
    /// Pooled background bomb. Set revives it, and Update fades it in, then runs a six-second frame
    /// sequence and a fade-out, and finally marks it dead.
    /// </summary>
    public class AnimationBomb
    {
        const float lifetime = 6f;          // in seconds
        const float speed = 25f;            // number of pixels a split bomb moves per second

        float currentLife;                  // number of seconds that have passed since the bomb was launched

        public int currentFrame;            // the number of the frame we are currently showing
        public int currentAlpha;            // the current transparency value out of 256
        public int size = 200;              // current size of the bomb
        public float maxAlpha = 128f;       // the maximum for the alpha. 128 means about 50% opaque

        public bool dead;                   // has this bomb expired?

        public Vector2 position;            // the current position of the bomb
        public Vector2 direction;           // the direction the bomb is going to go from split time
        public float rotationAngle;         // the current rotation angle
        private float rotationSpeed = -0.5f;// how fast the bomb can rotate. can be either clockwise (positive) or counter clockwise (negative)
        
        private Random rand = new Random(); // used to see if we should make the bomb rotate opposite way it was going

        /// <summary>
        /// Starts dead so the pool skips it until Set is called.
        /// </summary>
        public AnimationBomb()
        {
            position = Vector2.Zero;
            currentLife = 0;
            currentFrame = 0;
            dead = true;
        }

        public void Set(Vector2 pos, Vector2 dir, int height)
        {
            // change the values so everything is as it should be for a new bomb
            position = pos;
            direction = dir;
            size = height;
            currentLife = 0;
            currentFrame = 0;
            // Only the sign changes, so the rate stays 0.5 and each reuse picks a spin direction
            // relative to the previous one.
            rotationSpeed *= (rand.Next(2) == 0) ? 1 : -1;
            dead = false;
        }

        public void Update(float timeDiff)   // timeDiff is the amount of time since the last frame
        {
            // update position and rotation based on how much time has passed
            position = position + timeDiff * direction * speed;
            rotationAngle = rotationAngle + timeDiff * rotationSpeed;

            // do things by specific frames

            // if we are at the first frame and we are not at full transparency yet, increase by the max over 1.8 seconds. never go into greater than 128
            if (currentFrame == 0 && currentAlpha < maxAlpha)
            {
                // At 60 fps, timeDiff is about 0.0167, which gives (int)1.18 = 1 per update, so
                // the fade-in takes about 128 updates.
                currentAlpha += (int)(maxAlpha * timeDiff / 1.8f); 
                if (currentAlpha >= (int)maxAlpha)
                {
                    currentAlpha = (int)maxAlpha;
                    currentFrame = 1;
                }
                // Returning here keeps currentLife at zero during the fade-in, so the lifetime
                // starts counting only once full alpha is reached.
                return;
            }

            // incerase the current life of the bomb by the amount of time that has passed
            currentLife += timeDiff;

            // if we are beyond the lifetime, we are dead
            if (currentLife > lifetime)
            {
                currentFrame = 7;
                // Set does not reset currentAlpha, so zeroing it here lets a reused bomb fade in
                // from nothing.
                currentAlpha = 0;
                dead = true;
                return;
            }
            
            // for the first 4.2 seconds, incerase the frame linearly at a rate of 1 frame every 0.6 seconds.
            // if the lifetime is 6 seconds, that leaves the last 1.8 seconds for the implosion
            if (currentLife < 4.2f)
                currentFrame = (int)(currentLife / 0.6f) + 1;
            
            // show the last frame, implode, ie decrease in alpha every second at a rate of 128/1.8;
            else
            {
                currentFrame = 7;
                // Life 4.2 gives 128 and life 6 gives 0, so alpha never exceeds maxAlpha here.
                currentAlpha = (byte)((lifetime - currentLife) * maxAlpha / 1.8f);
            }
        }
    }
}
