/*
 * Particle modifier that anchors an emitter to one texture of a puppet's Torso segment, offset and
 * rotated together with that texture, and makes up for screen scrolling. Each emitter update turns
 * the texture's absolute position into screen space and adds the rotated offset. It raises the
 * discharge from 2 to 3 while the texture moves and stores the scroll since the last change.
 * UpdateParticle uses that stored scroll to move each particle back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame.Scene;
using MercuryParticleEngine.Modifiers;
using MercuryParticleEngine.Emitters;
using BennuGameObjects.Scene.Colors;
using BennuGameObjects.PuppetTheatre;

namespace BennuGameObjects.Modifiers
{
    public class PuppetBirdTailModifier : Modifier
    {
        Puppet birdPuppet;
        Vector2 lastPosition;
        Vector2 positionDiff;
        Vector2 offset;
        Vector2 previousScreenOffset;
        Vector2 offsetDiff;
        int textureIndex;

        public PuppetBirdTailModifier(Puppet newBirdPuppet, Vector2 newOffset, int newTextureIndex)
        {
            birdPuppet = newBirdPuppet;
            offset = newOffset;
            textureIndex = newTextureIndex;
        }

        public override void UpdateEmitter(float totalTime, float elapsedTime, Emitter emitter)
        {
            // Assumes a segment named Torso exists and that textureIndex lies within its texture
            // list.
            PuppetTexture tailTexture = birdPuppet.PuppetSegments["Torso"].PuppetTextures[textureIndex];
            Vector2 position = tailTexture.AbsolutePosition - birdPuppet.SceneManager.ScreenOffset;

            // The offset turns with the texture, e.g. offset (10, 0) at orientation π/2 ends up at
            // about (0, 10) from the texture.
            emitter.Position = position + Vector2.Transform(offset, Matrix.CreateRotationZ(tailTexture.AbsoluteOrientation));

            positionDiff = position - lastPosition;
            lastPosition = position;

            // A moving tail emits 3 particles per discharge and a resting one emits 2. The first
            // update compares against a zero lastPosition, so it normally counts as moving.
            if (positionDiff.Length() == 0)
                emitter.DischargeQuantity = 2;
            else
                emitter.DischargeQuantity = 3;

            Vector2 screenOffsetPos = birdPuppet.SceneManager.ScreenOffset;
            // The scroll delta is recorded only on frames where the offset changed; otherwise it
            // is zero, so particles are not shifted.
            if (screenOffsetPos != previousScreenOffset)
            {
                offsetDiff.X = screenOffsetPos.X - previousScreenOffset.X;
                offsetDiff.Y = screenOffsetPos.Y - previousScreenOffset.Y;
                previousScreenOffset.X = screenOffsetPos.X;
                previousScreenOffset.Y = screenOffsetPos.Y;
            }
            else
            {
                offsetDiff.X = 0f;
                offsetDiff.Y = 0f;
            }
        }

        public override void UpdateParticle(float totalTime, float elapsedTime, MercuryParticleEngine.Particle spawn)
        {
            // Moves the particle against the scroll so it stays fixed in scene space.
            spawn.Position.X -= offsetDiff.X;
            spawn.Position.Y -= offsetDiff.Y;
        }

        public override void DisposeReferences()
        {
            birdPuppet = null;
        }
    }
}
