// Stand-in for the Mercury particle engine: emits from a point within an arc around a direction.
using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Emitters
{
    public class SprayEmitter : Emitter
    {
        private float spread;

        /// <summary>Centre of the arc in radians.</summary>
        public float Direction { get; set; }

        /// <summary>Direction and spread (the arc's width) in radians.</summary>
        public SprayEmitter(uint budget, float direction, float newSpread)
            : base(budget)
        {
            Direction = direction;
            spread = newSpread;
        }

        internal override void GetSpawnPoint(out Vector2 offset, out float orientation)
        {
            offset = Vector2.Zero;
            orientation = Direction + RandomFloat(-spread, spread) / 2;
        }
    }
}
