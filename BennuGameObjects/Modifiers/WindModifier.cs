/*
 * Particle modifier that moves particles against changes in the scene's screen offset and gives
 * each a small random orientation. UpdateEmitter stores the offset step in offsetDiff, which
 * UpdateParticle subtracts from each particle.
 */
using System;
using FarseerGames.FarseerXNAGame.Scene;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using ProjectGlobals;

namespace BennuGameObjects.Modifiers
{
    public class WindModifier : Modifier
    {
        private SceneManager sceneManager;
        /// <summary>
        /// Starts at zero, so the first nonzero offset counts as one whole step.
        /// </summary>
        private Vector2 previousScreenOffset;
        private Vector2 offsetDiff;

        public WindModifier(SceneManager newSceneManager)
        {
            sceneManager = newSceneManager;
        }

        public override void UpdateEmitter(float totalTime, float elapsedTime, Emitter emitter)
        {
            Vector2 newScreenOffset = sceneManager.ScreenOffset;
            if (newScreenOffset != previousScreenOffset)
            {
                // Example: an offset moving from (100, 0) to (104, 0) gives (4, 0), and each
                // particle moves by (-4, 0).
                offsetDiff = newScreenOffset - previousScreenOffset;
                previousScreenOffset = newScreenOffset;
            }
            else
            {
                offsetDiff = Vector2.Zero;
            }
        } 

        public override void UpdateParticle(float totalTime, float elapsedTime, Particle spawn)
        {
            // Next() % 3 - 1 is -1, 0 or 1, so the orientation is -0.01, 0 or 0.01.
            spawn.SetOrientation((GlobalSettings.Instance.Random.Next() % 3 - 1) / 100.0f);
            spawn.Position -= offsetDiff;
        }

        public override void DisposeReferences()
        {
            sceneManager = null;
        }
    }
}
