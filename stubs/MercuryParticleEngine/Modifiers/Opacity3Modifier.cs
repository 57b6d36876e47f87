// Stand-in for the Mercury particle engine: fades particles through an initial, a median and an ultimate opacity.
using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Modifiers
{
    public class Opacity3Modifier : Modifier
    {
        private float initial;
        private float median;
        private float medianAge;
        private float ultimate;
        private byte samples;

        /// <summary>The opacity goes from initial to median at medianAge (0..1 of the life), then to ultimate.</summary>
        public Opacity3Modifier(float newInitial, float newMedian, float newMedianAge, float newUltimate, byte newSamples)
        {
            initial = newInitial;
            median = newMedian;
            medianAge = newMedianAge;
            ultimate = newUltimate;
            samples = newSamples;
        }

        public override void UpdateParticle(float totalTime, float elapsedTime, Particle spawn)
        {
            float age = Sample(spawn.age, samples);
            if (age < medianAge)
                spawn.opacity = MathHelper.Lerp(initial, median, age / medianAge);
            else
                spawn.opacity = MathHelper.Lerp(median, ultimate, (age - medianAge) / (1 - medianAge));
        }
    }
}
