// Stand-in for the Mercury particle engine: tints particles from an initial to an ultimate colour over their life.
using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Modifiers
{
    public class Color2Modifier : Modifier
    {
        private Vector3 initial;
        private Vector3 ultimate;
        private byte samples;

        /// <summary>Samples: the number of steps the colour changes in.</summary>
        public Color2Modifier(ref Color newInitial, ref Color newUltimate, byte newSamples)
        {
            initial = newInitial.ToVector3();
            ultimate = newUltimate.ToVector3();
            samples = newSamples;
        }

        public override void UpdateParticle(float totalTime, float elapsedTime, Particle spawn)
        {
            spawn.color = Vector3.Lerp(initial, ultimate, Sample(spawn.age, samples));
        }
    }
}
