using System;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using Microsoft.Xna.Framework;
using Xunit;

namespace Bennu.Tests
{
    public class ParticleTests
    {
        // Moves every particle like the game's modifiers follow a scrolling screen.
        class ShiftModifier : Modifier
        {
            public int Spawned;
            public bool Disposed;

            public override void ParticleSpawned(float totalTime, float elapsedTime, Particle spawn) { Spawned++; }
            public override void UpdateParticle(float totalTime, float elapsedTime, Particle spawn) { spawn.Position.Y += 1; }
            public override void DisposeReferences() { Disposed = true; }
        }

        static TimeSpan time;

        static void Step(ParticleSystem system, int milliseconds)
        {
            time += TimeSpan.FromMilliseconds(milliseconds);
            system.Update(new GameTime(time, TimeSpan.FromMilliseconds(milliseconds)));
        }

        [Fact]
        public void TriggeredGroupReleasesItsQuantityOnceAndSurvivesBeingMoved()
        {
            ParticleSystem back = new ParticleSystem(null, false), front = new ParticleSystem(null, false);
            Emitter emitter = new Emitter(100);
            ShiftModifier shift = new ShiftModifier();
            emitter.ApplyModifier(shift);
            emitter.ApplyModifier(null);
            emitter.DischargeQuantity = 5;
            EmitterGroup group = new EmitterGroup("fire", false);
            group.AddEmitter(emitter);
            back.AddEmitterGroup(group);

            group.Trigger();
            Step(back, 16);
            Step(back, 16);
            Assert.Equal(5, shift.Spawned);

            emitter.DischargeQuantity = 0;
            group.Trigger();
            Step(back, 16);
            Assert.Equal(5, shift.Spawned);

            back.RemoveEmitterGroup("fire");
            front.AddEmitterGroup(new EmitterGroup("fire", false));
            front.AddEmitterGroup(group);
            emitter.DischargeQuantity = 2;
            group.Trigger();
            Step(front, 16);
            Assert.False(back.ContainsEmitterGroup("fire"));
            Assert.Same(group, front.GetEmitterGroup("fire"));
            Assert.Equal(7, shift.Spawned);
            Assert.False(shift.Disposed);
        }

        [Fact]
        public void ModifiersChangeParticlesAsTheyAgeAndMove()
        {
            ParticleSystem system = new ParticleSystem(null, false);
            SprayEmitter emitter = new SprayEmitter(10, 0, 0);
            emitter.Position = new Vector2(100, 100);
            emitter.ParticleSpeed = 100;
            emitter.ParticleLifespan = 1000;
            emitter.ApplyModifier(new Scale2Modifier(1, 0));
            emitter.ApplyModifier(new Opacity3Modifier(0, 1, 0.25f, 0, 100));
            emitter.ApplyModifier(new ShiftModifier());
            system.AddEmitter(emitter);

            emitter.Trigger();
            for (int i = 0; i < 6; i++)
                Step(system, 50);

            Particle particle = emitter.particles[0];
            Assert.Equal(0.25f, particle.age, 3);
            Assert.Equal(0.75f, particle.scale, 3);
            Assert.Equal(1, particle.opacity, 3);
            Assert.Equal(new Vector2(125, 106), particle.Position);

            Step(system, 500);
            Assert.Equal(0.25f, particle.scale, 3);
            Assert.Equal(1 / 3f, particle.opacity, 2);
        }

        [Fact]
        public void ParticlesExpireAfterTheirLifespanAndTimedTriggersRelease()
        {
            ParticleSystem system = new ParticleSystem(null, false);
            LineEmitter emitter = new LineEmitter(100, 600);
            emitter.ParticleLifespan = 100;
            emitter.DischargeQuantity = 3;
            emitter.ApplyModifier(new TimedTriggerController(1000));
            system.AddEmitter(emitter);

            Step(system, 999);
            Assert.Empty(emitter.particles);
            Step(system, 1);
            Assert.Equal(3, emitter.particles.Count);
            Step(system, 99);
            Assert.Equal(3, emitter.particles.Count);
            Step(system, 1);
            Assert.Empty(emitter.particles);
        }
    }
}
