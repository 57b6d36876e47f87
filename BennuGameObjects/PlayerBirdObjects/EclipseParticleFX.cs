/*
 * Builds and drives the fire particle effect drawn around the Eclipse. The constructor adds one
 * emitter group holding a single sun emitter to the given particle system. It also registers the
 * fire image strip under its key if that system does not have it yet. The owner calls Update every
 * frame to trigger the group, SetEclipseFinished when the eclipse ends to retune the emitter, and
 * DisposeReferences on disposal.
 */
using MercuryParticleEngine;
using MercuryParticleEngine.Modifiers;
using MercuryParticleEngine.Emitters;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using FarseerGames.FarseerPhysics.Dynamics;
using BennuGameObjects.Scene;
using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.PlayerBirdObjects
{
    /// <summary>
    /// Eclipse mais bonitinho e fixe que vai com setagens especiais do particle engine no seu emitter.
    /// </summary>
    public class EclipseParticleFX
    {
        private const string ECLIPSE_IMAGE_STRIP_KEY = "EclipseSunFire";

        Eclipse eclipse;
        ParticleSystem backParticleSystem;

        EmitterGroup fireEmitterGroup;
        Emitter sunEmitter;
        /// <summary>
        /// Modificador de escala, para ser chamado quando passar o estado do eclipse para terminado.
        /// </summary>
        Scale2Modifier scaleModifier;

        Color2Modifier sunColorModifier;

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="newBackParticleSystem">Back particle system.</param>
        /// <param name="newEclipse">Eclipse</param>
        public EclipseParticleFX(ParticleSystem newBackParticleSystem, Eclipse newEclipse)
        {
            eclipse = newEclipse;
            backParticleSystem = newBackParticleSystem;

            CreateParticleFX(newBackParticleSystem);
        }

        /// <summary>
        /// Cria um particle FX.
        /// </summary>
        /// <param name="particleSystem">Particle system.</param>
        private void CreateParticleFX(ParticleSystem particleSystem)
        {
            ImageStrip imageStrip;

            fireEmitterGroup = new EmitterGroup("Eclipse", particleSystem.UseZoomMatrix);

            // The strip is registered once per particle system; later instances find the key and
            // reuse the same strip.
            if (!particleSystem.ImageStrips.ContainsKey(ECLIPSE_IMAGE_STRIP_KEY))
            {
                imageStrip = new ImageStrip(ECLIPSE_IMAGE_STRIP_KEY);
                imageStrip.Asset = "Content\\Textures\\Particles\\fire";
                imageStrip.FrameHeight = 64;
                imageStrip.FrameWidth = 64;
                // Four 64x64 frames; the emitter below draws frame index 2.
                imageStrip.Frames = 4;
                particleSystem.ImageStrips.Add(ECLIPSE_IMAGE_STRIP_KEY, imageStrip);
            }

            sunEmitter = new Emitter(250);

            sunEmitter.DischargeQuantity = 3;
            sunEmitter.ParticleLifespan = 1500;
            sunEmitter.ParticleSpeed = 10;
            sunEmitter.ParticleSpeedRange = 10;
            // The emitter is placed once, at the eclipse's position at creation, and nothing here
            // moves it later.
            sunEmitter.Position = eclipse.Position;

            sunEmitter.ApplyModifier(new Opacity3Modifier(0, 0.5f, 0.25f, 0, (byte)32));
            
            // Kept in a field so SetEclipseFinished can change its initial and ultimate scale in
            // place.
            scaleModifier = new Scale2Modifier(0.5f, 0.4f);
            sunEmitter.ApplyModifier(scaleModifier);

            sunEmitter.ImageStrip = ECLIPSE_IMAGE_STRIP_KEY;
            sunEmitter.Frame = 2;
            fireEmitterGroup.AddEmitter(sunEmitter);

            particleSystem.AddEmitterGroup(fireEmitterGroup);

            Color originalTint = new Color(117, 55, 55);
            Color endTint = new Color(242, 55, 55);
            // Kept in a field because SetEclipseFinished swaps it for a new pair.
            sunColorModifier = new Color2Modifier(ref originalTint, ref endTint, 32);
            sunEmitter.ApplyModifier(sunColorModifier);
        }

        #region Update
        public void Update()
        {
            // Each call emits one discharge, so the effect keeps going only while the owner keeps
            // calling Update.
            fireEmitterGroup.Trigger();

        }
        #endregion

        #region SetEclipseFinished
        public void SetEclipseFinished()
        {
            // Finished look: particles live longer, vary more in speed and start and end a little
            // larger, and the colour pair is raised on green and blue from 55 to 65.
            sunEmitter.ParticleLifespan = 2000;
            sunEmitter.ParticleSpeed = 10f;
            sunEmitter.ParticleSpeedRange = 15;
            scaleModifier.initial = 0.55f;
            scaleModifier.ultimate = 0.45f;
            // The old colour modifier is removed first so that only one colour modifier acts on
            // the emitter.
            sunEmitter.RemoveModifier(sunColorModifier);
            Color originalTint = new Color(117, 65, 65);
            Color endTint = new Color(242, 65, 65);
            sunColorModifier = new Color2Modifier(ref originalTint, ref endTint, 32);
            sunEmitter.ApplyModifier(sunColorModifier);
        }
        #endregion

        #region DisposeReferences
        public void DisposeReferences()
        {
            // Only the eclipse reference is dropped here.
            eclipse = null;
        }
        #endregion
    }
}
