/*
 * Two explosion effects that differ only in the tuning constants they set: a short, bright burst
 * with additive blending and a slower, longer-lived, larger cloud with alpha blending; each
 * constructor passes its effect count straight to the base.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace XNA_Minesweeper
{
    public class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem(Game1 game, int howManyEffects) :
            base(game, howManyEffects) { }

        protected override void InitializeConstants()
        {
            textureFilename = "explosion";

            minInitialSpeed = 4.0f;
            maxInitialSpeed = 50.0f;

            minAcceleration = -1.0f;
            maxAcceleration = -5.0f;

            minLifetime = 0.25f;
            maxLifetime = 0.5f;

            minScale = 0.15f;
            maxScale = 0.2f;

            minNumParticles = 20;
            maxNumParticles = 25;

            // Symmetric about zero, so particles can spin in either direction.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            // Additive blending brightens where particles overlap, giving a flash; the smoke below
            // uses alpha blending so it covers rather than glows.
            blendState = BlendState.Additive;
        }
    }

    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(Game1 game, int howManyEffects) :
            base(game, howManyEffects) { }

        protected override void InitializeConstants()
        {
            textureFilename = "smoke";

            minInitialSpeed = 2.0f;
            maxInitialSpeed = 20.0f;

            minAcceleration = -1.0f;
            maxAcceleration = -5.0f;

            // Even the shortest smoke lifetime is twice the explosion's longest, so the smoke
            // lingers after the flash.
            minLifetime = 1.0f;
            maxLifetime = 2.5f;

            minScale = 0.20f;
            maxScale = 0.40f;

            minNumParticles = 10;
            maxNumParticles = 20;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            blendState = BlendState.AlphaBlend;
        }
    }
}
