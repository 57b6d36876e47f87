// Stand-in for the Mercury particle engine: one particle, in the screen space its emitter's modifiers keep it in.
using Microsoft.Xna.Framework;

namespace MercuryParticleEngine
{
    public class Particle
    {
        public Vector2 Position;

        /// <summary>Direction of motion in radians.</summary>
        public float orientation;

        /// <summary>Lived part of the lifespan, 0 at birth and 1 at death.</summary>
        public float age;

        internal float speed;
        internal float scale;
        internal Vector3 color;
        internal float opacity;
        internal float lived;
        internal float lifespan;

        public void SetOrientation(float newOrientation)
        {
            orientation = newOrientation;
        }
    }
}
