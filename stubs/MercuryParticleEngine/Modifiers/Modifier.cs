// Stand-in for the Mercury particle engine: the base of everything that changes an emitter or its particles each update.
using MercuryParticleEngine.Emitters;

namespace MercuryParticleEngine.Modifiers
{
    /// <summary>
    /// An emitter's modifiers run at every update of the system it is in: UpdateEmitter before it releases,
    /// ParticleSpawned for each new particle, UpdateParticle for each live particle. Times are in milliseconds.
    /// </summary>
    public abstract class Modifier
    {
        public virtual void UpdateEmitter(float totalTime, float elapsedTime, Emitter emitter)
        {
        }

        public virtual void ParticleSpawned(float totalTime, float elapsedTime, Particle spawn)
        {
        }

        public virtual void UpdateParticle(float totalTime, float elapsedTime, Particle spawn)
        {
        }

        /// <summary>Drops the references to game objects (ParticleSystem.RemoveEmitter with disposeReferences).</summary>
        public virtual void DisposeReferences()
        {
        }

        /// <summary>Age rounded down to one of the given number of steps.</summary>
        internal static float Sample(float age, byte samples)
        {
            return (float)System.Math.Floor(age * samples) / samples;
        }
    }
}
