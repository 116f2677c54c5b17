/*
 * Sets up a burst of long-lived, randomly coloured particles with additive blending, spawned
 * around a screen position that is stored before the burst. SetParticleLocation records the point,
 * and the parameterless AddParticles passes it to the base AddParticles, so set the location first
 * or Vector2.Zero is used. InitializeParticle gives each particle a random direction, a small
 * position jitter, and random speed, spin, size and colour.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XNA_Minesweeper
{
    public class FireworksParticleSystem : ParticleSystem
    {

        /// <summary>
        /// Screen position used by the parameterless AddParticles; it stays at Vector2.Zero until
        /// SetParticleLocation is called.
        /// </summary>
        Vector2 location;


        public FireworksParticleSystem(Game1 game, int howManyEffects)
            : base(game, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            textureFilename = "winParticle";

            minNumParticles = 20;
            maxNumParticles = 25;

            minInitialSpeed = 100;
            maxInitialSpeed = 400;

            minAcceleration = -1.0f;
            maxAcceleration = -5.0f;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            // Equal bounds make every particle live exactly 10 seconds.
            minLifetime = 10.0f;
            maxLifetime = 10.0f;

            minScale = 0.25f;
            maxScale = 0.3f;

            blendState = BlendState.Additive;
        }

        public void SetParticleLocation(Vector2 screenPos)
        {
            this.location = screenPos;
        }

        public void AddParticles()
        {
            AddParticles(this.location);
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            // A uniform random angle turned into a unit vector, so the speed alone sets how fast
            // the particle travels.
            float radians = Game1.RandomBetween(0, MathHelper.TwoPi);
            Vector2 direction = new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
            where = new Vector2(where.X + Game1.RandomBetween(-24, 24), where.Y + Game1.RandomBetween(-24, 24));

            float speed         = Game1.RandomBetween(this.minInitialSpeed, this.maxInitialSpeed);
            float acceleration  = Game1.RandomBetween(this.minAcceleration, this.maxAcceleration);
            float lifetime      = Game1.RandomBetween(this.minLifetime, this.maxLifetime);
            float scale         = Game1.RandomBetween(this.minScale, this.maxScale);
            float rotationSpeed = Game1.RandomBetween(this.minRotationSpeed, this.maxRotationSpeed);

            // A fixed (0, 400) acceleration pulls each particle down the screen, since screen Y
            // grows downward, which bends the burst into arcs.
            p.Initialize(where, speed * direction, new Vector2(0.0f, 400.0f), lifetime, scale, rotationSpeed);

            // Initialize resets Color to white, so the tint must be set after it. The low, middle
            // and high bytes of the random value become red, green and blue, and alpha is fixed at
            // 128.
            int randomColor = Game1.Random.Next(16777215);
            byte red = (byte)(randomColor & 0xFF);
            byte green = (byte)((randomColor >> 8) & 0xFF);
            byte blue = (byte)((randomColor >> 16) & 0xFF);

            p.Color = new Color(red, green, blue, (byte)128);
        }
    }
}
