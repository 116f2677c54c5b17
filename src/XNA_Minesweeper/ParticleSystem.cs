using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNA_Minesweeper
{
    /// <summary>
    /// Base class of the particle effects (explosions, smoke, gems, fireworks).
    /// Subclasses fill in the constants in InitializeConstants; the particles are
    /// allocated once and taken from a free queue for each burst.
    /// </summary>
    public abstract class ParticleSystem
    {
        private Game1 game;

        // Constants set by the subclasses in InitializeConstants
        protected string textureFilename;

        protected float minInitialSpeed;
        protected float maxInitialSpeed;

        protected float minAcceleration;
        protected float maxAcceleration;

        protected float minLifetime;
        protected float maxLifetime;

        protected float minScale;
        protected float maxScale;

        protected int minNumParticles;
        protected int maxNumParticles;

        protected float minRotationSpeed;
        protected float maxRotationSpeed;

        protected BlendState blendState;

        private Texture2D texture;
        private Vector2 origin;
        private SpriteBatch spriteBatch;

        private Particle[] particles;
        private Queue<Particle> freeParticles;

        /// <summary>
        /// Makes room for howManyEffects bursts of up to maxNumParticles particles each.
        /// </summary>
        protected ParticleSystem(Game1 game, int howManyEffects)
        {
            this.game = game;

            // InitializeConstants must run before the pool is sized from maxNumParticles and
            // before textureFilename is loaded. It is a virtual call from the base constructor, so
            // a subclass's own constructor body has not run yet.
            InitializeConstants();

            // The pool is sized once and never grows. For example, 4 effects with at most 20
            // particles each gives 80 particles.
            particles = new Particle[howManyEffects * maxNumParticles];
            freeParticles = new Queue<Particle>(particles.Length);
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = new Particle();
                freeParticles.Enqueue(particles[i]);
            }

            texture = game.Content.Load<Texture2D>(textureFilename);
            // This is integer division, so a 33×33 texture gets its origin at (16, 16).
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
        }

        protected abstract void InitializeConstants();

        /// <summary>
        /// Starts a particle at where, going in a random direction.
        /// </summary>
        protected virtual void InitializeParticle(Particle p, Vector2 where)
        {
            float radians = Game1.RandomBetween(0, MathHelper.TwoPi);
            Vector2 direction = new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));

            float speed         = Game1.RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration  = Game1.RandomBetween(minAcceleration, maxAcceleration);
            float lifetime      = Game1.RandomBetween(minLifetime, maxLifetime);
            float scale         = Game1.RandomBetween(minScale, maxScale);
            float rotationSpeed = Game1.RandomBetween(minRotationSpeed, maxRotationSpeed);

            p.Initialize(where, speed * direction, acceleration * direction, lifetime, scale, rotationSpeed);
        }

        /// <summary>
        /// Starts a burst at the screen position where; fewer particles when not enough are free.
        /// </summary>
        public void AddParticles(Vector2 where)
        {
            // Random.Next excludes its upper bound, hence the +1, so a burst can reach
            // maxNumParticles.
            int numParticles = Game1.Random.Next(minNumParticles, maxNumParticles + 1);

            // When the pool runs dry the burst is silently cut short, and no particle is reused
            // while still active.
            for (int i = 0; i < numParticles && freeParticles.Count > 0; i++)
            {
                InitializeParticle(freeParticles.Dequeue(), where);
            }
        }

        public void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            foreach (Particle p in particles)
            {
                if (p.Active)
                {
                    p.Update(dt);
                    // Only a particle that went inactive during this update is queued. Ones
                    // already free are skipped by the outer check, so none is queued twice.
                    if (!p.Active)
                    {
                        freeParticles.Enqueue(p);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the active particles tinted by color, fading in and out with their age.
        /// </summary>
        public void Render(Color color)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, blendState);

            foreach (Particle p in particles)
            {
                if (!p.Active)
                    continue;

                float t = p.TimeSinceStart / p.Lifetime;
                // This is a parabola that is zero at birth and death and full at mid-life. For
                // example, t = 0.25 gives 0.75, and t = 0.5 gives 1.
                float alpha = 4 * t * (1 - t);
                Color tint = new Color(color.ToVector4() * p.Color.ToVector4()) * alpha;

                spriteBatch.Draw(texture, p.Position, null, tint, p.Rotation, origin, p.Scale, SpriteEffects.None, 0.0f);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Frees every particle.
        /// </summary>
        public void Reset()
        {
            // The queue is emptied first so each particle ends up in it exactly once.
            freeParticles.Clear();
            foreach (Particle p in particles)
            {
                p.TimeSinceStart = p.Lifetime;
                freeParticles.Enqueue(p);
            }
        }
    }
}
