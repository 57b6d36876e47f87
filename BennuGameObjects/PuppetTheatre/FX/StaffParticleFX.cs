/*
 * Builds a particle emitter at the puppet's right arm and keeps it firing until its StaffModifier
 * reports the Exploded state. The constructor stores the puppet and both particle systems, then
 * builds the emitter and adds it to the front system. The isSet flag picks one of two emitter
 * setups and is also passed on to StaffModifier. Update has to be called repeatedly, since each
 * call triggers a single discharge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using BennuGameObjects.Modifiers;

namespace BennuGameObjects.PuppetTheatre.FX
{
    public class StaffParticleFX
    {
        private Puppet puppet;

        private ParticleSystem frontParticleSystem;
        private ParticleSystem backParticleSystem;

        private Emitter emitter;
        private StaffModifier staffModifier;

        private bool isSet;

        public StaffModifier StaffModifier
        {
            get { return staffModifier; }
        }

        /// <summary>
        /// puppet must be stored before CreateParticleFX runs, because both the emitter position
        /// and StaffModifier read it.
        /// </summary>
        public StaffParticleFX (ParticleSystem newFrontParticleSystem, ParticleSystem newBackParticleSystem, Puppet newPuppet, bool newIsSet)
        {
            puppet = newPuppet;

            frontParticleSystem = newFrontParticleSystem;
            backParticleSystem = newBackParticleSystem;

            isSet = newIsSet;

            CreateParticleFX (frontParticleSystem);
        }

        private void CreateParticleFX (ParticleSystem particleSystem)
        {
            emitter = new Emitter (800);

            // When isSet, each trigger emits one particle with lifespan 16800, speed 75 and range
            // 10, tinted between two dark reds; otherwise five particles with lifespan 3000, speed
            // 50 and range 20.
            if (isSet)
            {
                emitter.DischargeQuantity = 1;
                emitter.ParticleLifespan = 800 * 21;
                emitter.ParticleSpeed = 500 * 0.15f;
                emitter.ParticleSpeedRange = 200 * 0.05f;

                Color color1 = new Color(32, 8, 8);
                Color color2 = new Color(92, 32, 32);
                emitter.ApplyModifier(new Color2Modifier(ref color1, ref color2, 32));
            }
            else
            {
                emitter.DischargeQuantity = 5;
                emitter.ParticleLifespan = 200 * 15;
                emitter.ParticleSpeed = 500 * 0.1f;
                emitter.ParticleSpeedRange = 200 * 0.1f;
            }

            // Starts at the right arm's second texture, shifted by subtracting the scene's
            // ScreenOffset.
            emitter.Position = puppet.PuppetSegments["RightArm"].PuppetTextures[1].AbsolutePosition - puppet.SceneManager.ScreenOffset;

            // Kept in a field so Update and the StaffModifier property can read its State.
            staffModifier = new StaffModifier(puppet, isSet);

            emitter.ApplyModifier(staffModifier);
            emitter.ApplyModifier(new Opacity3Modifier(0.5f, 0.05f, 0.025f, 0, 32));
            emitter.ApplyModifier(new Scale2Modifier(0.5f, 0.5f));

            emitter.ImageStrip = "IntroFire";
            emitter.Frame = 4;

            particleSystem.AddEmitter(emitter);
        }

        public void Update()
        {
            // Once the state is Exploded, Update triggers no further discharges.
            if (staffModifier.State != StaffModifier.CurrentState.Exploded)
            {
                emitter.Trigger();
            }
        }
    }
}
