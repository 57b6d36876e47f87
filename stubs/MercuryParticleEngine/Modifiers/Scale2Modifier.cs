// Stand-in for the Mercury particle engine: scales particles from an initial to an ultimate scale over their life.
using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Modifiers
{
    public class Scale2Modifier : Modifier
    {
        public float initial;
        public float ultimate;

        public Scale2Modifier(float newInitial, float newUltimate)
        {
            initial = newInitial;
            ultimate = newUltimate;
        }

        public override void UpdateParticle(float totalTime, float elapsedTime, Particle spawn)
        {
            spawn.scale = MathHelper.Lerp(initial, ultimate, spawn.age);
        }
    }
}
