/*
 * Supplies tuning constants for a short smoke puff: 10 to 20 slow particles at speeds of 2 to 20,
 * living 1 to 2.5 seconds, drawn with alpha blending rather than the additive light of the
 * fireworks. InitializeParticle is not overridden here, so particle setup is left to the base
 * class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XNA_Minesweeper
{
    public class GemSmokeParticleSystem : ParticleSystem
    {
        public GemSmokeParticleSystem(Game1 game, int howManyEffects)
            : base(game, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            textureFilename = "smoke";

            minNumParticles = 10;
            maxNumParticles = 20;

            minInitialSpeed = 2;
            maxInitialSpeed = 20;

            minAcceleration = -1.0f;
            maxAcceleration = -5.0f;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            minLifetime = 1.0f;
            maxLifetime = 2.5f;

            minScale = 0.15f;
            maxScale = 0.3f;

            blendState = BlendState.AlphaBlend;
        }
    }
}
