/*
 * Sets up a gem explosion effect by overriding the base particle system's constant setup. It fills
 * in the texture name and the ranges for speed, acceleration, lifetime, scale, particle count and
 * rotation, and selects additive blending.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace XNA_Minesweeper
{
    public class GemParticleSystem : ParticleSystem
    {
        /// <summary>
        /// howManyEffects goes to the base constructor unchanged.
        /// </summary>
        public GemParticleSystem(Game1 game, int howManyEffects) :
            base(game, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            textureFilename = "gemExplosion";

            minInitialSpeed = 4;
            maxInitialSpeed = 50;

            minAcceleration = -1.0f;
            maxAcceleration = -5.0f;

            minLifetime = 0.25f;
            maxLifetime = 0.5f;

            minScale = 0.2f;
            maxScale = 0.4f;

            minNumParticles = 20;
            maxNumParticles = 25;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            // Additive blending sums overlapping particle colours, so dense bursts look brighter.
            blendState = BlendState.Additive;
        }
    }
}
