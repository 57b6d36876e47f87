/*
 * Particle modifier that stretches a line emitter from an origin physics body to either a second
 * body or a fixed point, forming a tail between them. On each emitter update it may push the start
 * point 40 units toward the target, then sets the emitter's screen position, length and angle, and
 * records how far the screen offset moved since it last changed. UpdateParticle then moves each
 * particle back by that scroll delta, so particles already emitted stay in place in the scene
 * while the view scrolls. The emitter passed in must be a LineEmitter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame.Scene;
using MercuryParticleEngine.Modifiers;
using MercuryParticleEngine.Emitters;

namespace BennuGameObjects.Modifiers
{
    public class BirdTailModifier : Modifier
    {
        SceneManager sceneManager;
        Body originObject;
        Body destinationObject;
        Vector2 destinationPos;
        Vector2 lastPosition;
        Vector2 positionDiff;
        Vector2 previousScreenOffset;
        Vector2 offsetDiff;

        bool isInitial;

        /// <summary>
        /// The target follows a body, read fresh on every update.
        /// </summary>
        public BirdTailModifier(SceneManager newSceneManager, Body newOriginObject, Body newDestinationObject,
                                bool newIsInitial)
            : this(newSceneManager, newOriginObject, newIsInitial)
        {
            destinationObject = newDestinationObject;
        }

        /// <summary>
        /// The target is a fixed point in the same coordinate space as body positions.
        /// </summary>
        public BirdTailModifier(SceneManager newSceneManager, Body newOriginObject, Vector2 newDestinationPos,
                                bool newIsInitial)
            : this(newSceneManager, newOriginObject, newIsInitial)
        {
            destinationPos = newDestinationPos;
        }

        /// <summary>
        /// Shared setup; saving the current screen offset makes the first update see no scroll.
        /// </summary>
        BirdTailModifier(SceneManager newSceneManager, Body newOriginObject, bool newIsInitial)
        {
            sceneManager = newSceneManager;
            originObject = newOriginObject;
            isInitial = newIsInitial;
            previousScreenOffset = sceneManager.ScreenOffset;
        }

        public override void UpdateEmitter(float totalTime, float elapsedTime, Emitter emitter)
        {
            Vector2 originPos = originObject.Position;
            Vector2 destPos;

            if (destinationObject != null)
                destPos = destinationObject.Position - originPos;
            else
                destPos = destinationPos - originPos;

            // An initial tail starts 40 units along the direction to the target, e.g. a target
            // straight to the right moves the origin +40 on X.
            if (isInitial)
            {
                Vector2 normDestPos = destPos;
                normDestPos.Normalize();

                originPos.X += normDestPos.X * 40f;
                originPos.Y += normDestPos.Y * 40f;
            }

            // Recomputed so that the length and angle measure from the shifted start rather than
            // from the body. For example, destPos (0, 100) gives length 100 and angle π/2 via
            // Atan2(y, x).
            if (destinationObject != null)
                destPos = destinationObject.Position - originPos;
            else
                destPos = destinationPos - originPos;

            Vector2 screenOffsetPos = sceneManager.ScreenOffset;
            // Subtracting the screen offset turns scene coordinates into the screen coordinates
            // the emitter uses.
            emitter.Position = originPos - screenOffsetPos;

            ((LineEmitter)emitter).Length = destPos.Length();
            ((LineEmitter)emitter).Angle = (float)Math.Atan2(destPos.Y, destPos.X);

            positionDiff = originPos - lastPosition;
            lastPosition = originPos;

            // offsetDiff holds the scroll since the previous update, or zero when the view did not
            // move, so particles are shifted only on frames that scroll.
            if (screenOffsetPos != previousScreenOffset)
            {
                offsetDiff = screenOffsetPos - previousScreenOffset;
                previousScreenOffset = screenOffsetPos;
            }
            else
                offsetDiff = Vector2.Zero;
        }

        public override void UpdateParticle(float totalTime, float elapsedTime, MercuryParticleEngine.Particle spawn)
        {
            // Moves each particle against the scroll so it keeps its scene position.
            spawn.Position -= offsetDiff;
        }

        /// <summary>
        /// Drops the held references; the modifier is not meant to be updated after this.
        /// </summary>
        public override void DisposeReferences()
        {
            sceneManager = null;
            originObject = null;
            destinationObject = null;
        }
    }
}
