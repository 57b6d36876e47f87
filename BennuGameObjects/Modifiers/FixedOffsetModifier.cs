using System;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame.Scene;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;

namespace BennuGameObjects.Modifiers
{
    /// <summary>
    /// Works with a SceneManager to select the desired location the emitter should be at.
    /// This modifier will pick the location from the SceneManager.Camera class.
    /// </summary>
    public class FixedOffsetModifier : Modifier
    {
        /// <summary>
        /// The sceneManager the SceneObject resides in
        /// </summary>
        private SceneManager sceneManager;

        /// <summary>
        /// Sets the position of the emitter.
        /// This is absolute, i.e. it will not move with the SceneManager's Camera class.
        /// </summary>
        public Vector2 FixedPosition
        {
            get { return fixedPosition; }
            set { fixedPosition = value; }
        }
        private Vector2 fixedPosition;

        private Vector2 previousScreenOffset; //to relative position between two changes
        private Vector2 offsetDiff;

        public FixedOffsetModifier(SceneManager newSceneManager, Vector2 newFixedPosition)
        {
            sceneManager = newSceneManager;
            // Seeding from the current offset stops the first update from treating the whole
            // offset as movement.
            previousScreenOffset = sceneManager.ScreenOffset;
            fixedPosition = newFixedPosition;
        }

        public override void UpdateEmitter(float totalTime, float elapsedTime, Emitter emitter)
        {
            Vector2 currentScreenOffset = sceneManager.ScreenOffset;
            // Converts the world position to screen space, e.g. a fixed position of (100,50) with
            // a screen offset of (30,10) places the emitter at (70,40).
            emitter.Position = fixedPosition - sceneManager.ScreenOffset;

            // Calculate the Difference of Positions
            if (currentScreenOffset != previousScreenOffset)
            {
                offsetDiff = currentScreenOffset - previousScreenOffset;
                previousScreenOffset = currentScreenOffset;
            }
            else
            {
                // Resetting to zero keeps particles from drifting on frames where the camera has
                // not moved.
                offsetDiff = Vector2.Zero;
            }
        }
        public override void UpdateParticle(float totalTime, float elapsedTime, MercuryParticleEngine.Particle spawn)
        {
            // Shifts live particles by the offset change last measured in UpdateEmitter, so they
            // stay put in the world as the camera moves.
            spawn.Position -= offsetDiff;
        }

        #region IDisposable Members

        public override void DisposeReferences()
        {
            sceneManager = null;
        }

        #endregion

    }
}
