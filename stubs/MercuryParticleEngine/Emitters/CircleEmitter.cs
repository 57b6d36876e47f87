// Stand-in for the Mercury particle engine: emits from within a circle, or from its rim when it is a ring.
using System;
using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Emitters
{
    public class CircleEmitter : Emitter
    {
        public enum RadialSpread
        {
            Random
        }

        private float radius;
        private bool ring;

        /// <summary>Particles leave in random directions (RadialSpread.Random).</summary>
        public CircleEmitter(uint budget, float newRadius, bool newRing, RadialSpread spread)
            : base(budget)
        {
            radius = newRadius;
            ring = newRing;
        }

        internal override void GetSpawnPoint(out Vector2 offset, out float orientation)
        {
            float angle = RandomFloat(0, MathHelper.TwoPi);
            float distance = ring ? radius : RandomFloat(0, radius);
            offset = new Vector2((float)Math.Cos(angle) * distance, (float)Math.Sin(angle) * distance);
            orientation = RandomFloat(0, MathHelper.TwoPi);
        }
    }
}
