// Stand-in for the Mercury particle engine: emits particles from a point in random directions when triggered.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MercuryParticleEngine.Modifiers;

namespace MercuryParticleEngine.Emitters
{
    public class Emitter
    {
        #region Fields

        internal static readonly Random random = new Random();

        public Vector2 Position;

        private uint budget;
        private bool triggered;
        internal readonly List<Modifier> modifiers = new List<Modifier>();
        internal readonly List<Particle> particles = new List<Particle>();

        #endregion

        #region Properties

        /// <summary>Particles released per trigger; 0 releases none.</summary>
        public uint DischargeQuantity { get; set; }

        /// <summary>Lifespan in milliseconds.</summary>
        public uint ParticleLifespan { get; set; }

        /// <summary>Speed in pixels per second.</summary>
        public float ParticleSpeed { get; set; }

        /// <summary>Width of the random band around ParticleSpeed.</summary>
        public float ParticleSpeedRange { get; set; }

        public float ParticleScale { get; set; }
        public Color ParticleColor { get; set; }
        public float ParticleOpacity { get; set; }

        /// <summary>Key of the image strip the particles are drawn from; none draws the default dot.</summary>
        public string ImageStrip { get; set; }

        /// <summary>1-based frame of the image strip.</summary>
        public byte Frame { get; set; }

        #endregion

        /// <summary>Budget: the most particles alive at once.</summary>
        public Emitter(uint newBudget)
        {
            budget = newBudget;
            DischargeQuantity = 1;
            ParticleLifespan = 1000;
            ParticleScale = 1;
            ParticleColor = Color.White;
            ParticleOpacity = 1;
            Frame = 1;
        }

        #region Methods

        public void ApplyModifier(Modifier modifier)
        {
            if (modifier != null)
                modifiers.Add(modifier);
        }

        public void RemoveModifier(Modifier modifier)
        {
            modifiers.Remove(modifier);
        }

        /// <summary>Releases DischargeQuantity particles at the next update.</summary>
        public void Trigger()
        {
            triggered = true;
        }

        internal void Update(float totalTime, float elapsedTime)
        {
            Modifier[] current = modifiers.ToArray();

            //Modifiers place the emitter (and may trigger it) before it releases
            foreach (Modifier modifier in current)
                modifier.UpdateEmitter(totalTime, elapsedTime, this);

            particles.RemoveAll(delegate(Particle particle)
            {
                particle.lived += elapsedTime;
                return particle.lived >= particle.lifespan;
            });
            foreach (Particle particle in particles)
            {
                particle.Position.X += (float)Math.Cos(particle.orientation) * particle.speed * elapsedTime / 1000;
                particle.Position.Y += (float)Math.Sin(particle.orientation) * particle.speed * elapsedTime / 1000;
            }

            if (triggered)
            {
                triggered = false;
                Emit(totalTime, elapsedTime, current);
            }

            //New particles too, so that they are drawn as the modifiers have them
            foreach (Particle particle in particles)
            {
                particle.age = particle.lived / particle.lifespan;
                foreach (Modifier modifier in current)
                    modifier.UpdateParticle(totalTime, elapsedTime, particle);
            }
        }

        internal virtual void Emit(float totalTime, float elapsedTime, Modifier[] current)
        {
            for (uint i = 0; i < DischargeQuantity; i++)
                Spawn(Position, totalTime, elapsedTime, current);
        }

        /// <summary>Where a new particle starts, relative to the emitter, and which way it moves.</summary>
        internal virtual void GetSpawnPoint(out Vector2 offset, out float orientation)
        {
            offset = Vector2.Zero;
            orientation = RandomFloat(0, MathHelper.TwoPi);
        }

        internal void Spawn(Vector2 origin, float totalTime, float elapsedTime, Modifier[] current)
        {
            if (particles.Count >= budget)
                return;

            Vector2 offset;
            Particle particle = new Particle();
            GetSpawnPoint(out offset, out particle.orientation);
            particle.Position = origin + offset;
            particle.speed = ParticleSpeed + RandomFloat(-ParticleSpeedRange, ParticleSpeedRange) / 2;
            particle.scale = ParticleScale;
            particle.color = ParticleColor.ToVector3();
            particle.opacity = ParticleOpacity * ParticleColor.A / 255f;
            particle.lifespan = ParticleLifespan;
            particles.Add(particle);

            foreach (Modifier modifier in current)
                modifier.ParticleSpawned(totalTime, elapsedTime, particle);
        }

        internal static float RandomFloat(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        #endregion
    }
}
