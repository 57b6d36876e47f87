// Stand-in for the Mercury particle engine: emits along a line centred on its position, across the line.
using System;
using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Emitters
{
    public class LineEmitter : Emitter
    {
        public float Length { get; set; }

        /// <summary>Angle of the line in radians; particles leave at a right angle to it (Angle + pi/2).</summary>
        public float Angle { get; set; }

        public LineEmitter(uint budget, float length)
            : base(budget)
        {
            Length = length;
        }

        internal override void GetSpawnPoint(out Vector2 offset, out float orientation)
        {
            float along = RandomFloat(-Length, Length) / 2;
            offset = new Vector2((float)Math.Cos(Angle) * along, (float)Math.Sin(Angle) * along);
            orientation = Angle + MathHelper.PiOver2;
        }
    }
}
