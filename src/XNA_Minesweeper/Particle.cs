/*
 * Holds one particle's motion, spin, size, tint and age, moved by simple Euler steps. Initialize
 * reuses the object for a new particle: it resets the age, picks a random starting rotation and
 * sets a white tint, so callers must set Color after it. Update advances the particle by a time
 * step in seconds, and Active stays true until the age reaches Lifetime.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace XNA_Minesweeper
{
    // A simple particle class with position, velocity and acceleration
    public class Particle
    {
        public Vector2 Position; 
        public Vector2 Velocity;
        public Vector2 Acceleration;


        private float lifetime;
        public float Lifetime
        {
            get { return lifetime; }
            set { lifetime = value; }
        }

        private float timeSinceStart;
        public float TimeSinceStart
        {
            get { return timeSinceStart; }
            set { timeSinceStart = value; }
        }

        private float scale;
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        private float rotation;
        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        private float rotationSpeed;
        public float RotationSpeed
        {
            get { return rotationSpeed; }
            set { rotationSpeed = value; }
        }
        
        public Color Color { get; set; }

        /// <summary>
        /// A particle with zero lifetime is never active; an age equal to Lifetime already counts
        /// as finished.
        /// </summary>
        public bool Active { get { return TimeSinceStart < Lifetime; } }

        public void Initialize(Vector2 position, Vector2 velocity, Vector2 acceleration, float lifetime, float scale, float rotationSpeed)
        {
            this.Position = position;
            this.Velocity = velocity;
            this.Acceleration = acceleration;
            this.Lifetime = lifetime;
            this.Scale = scale;
            this.RotationSpeed = rotationSpeed;

            // reset time
            this.TimeSinceStart = 0.0f;

            this.Rotation = Game1.RandomBetween(0, MathHelper.TwoPi);
            this.Color = Color.White;
        }

        public void Update(float dt)
        {
            // Velocity is updated before position, so the new velocity moves the particle.
            // Starting at rest with acceleration (0, 400) and dt 0.5, velocity becomes (0, 200)
            // and the position moves by (0, 100).
            this.Velocity += this.Acceleration * dt;
            this.Position += this.Velocity * dt;
            this.Rotation += this.RotationSpeed * dt;
            this.TimeSinceStart += dt;
        }
    }
}
