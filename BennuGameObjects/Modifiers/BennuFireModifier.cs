/*
 * Places a flame particle emitter each frame and moves its particles to match. UpdateEmitter picks
 * a world position from CurrentFlameState: it follows the bird head, chases a burning block, or
 * eases out to a source object and back. It then converts that position to screen space by
 * subtracting the scene's screen offset. It also stores how far the position and the screen offset
 * moved since the last call, and UpdateParticle uses these two deltas so particles either ride
 * along with the flame or only counter camera scroll. Callers switch the state and set Block or
 * SourceSceneObject from outside.
 */
using System;
using MercuryParticleEngine;
using MercuryParticleEngine.Modifiers;
using MercuryParticleEngine.Emitters;
using Microsoft.Xna.Framework;
using BennuGameObjects.PlayerBirdObjects;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.Scene.Blocks;

namespace BennuGameObjects.Modifiers
{
    public class BennuFireModifier : Modifier
    {
        public enum FlameState { Normal, Flaring, TailIsAway, BurningBlock, MovingToObject, MovingFromObject };

        /// <summary>
        /// World-space position of the flame; public, so other code can read or set it directly.
        /// </summary>
        public Vector2 currentPosition;

        private BirdHead birdHead;
        private SceneObject sourceSceneObject;
        private Block block;
        /// <summary>
        /// lastPosition and positionDiff hold the flame's movement between two UpdateEmitter calls;
        /// previousScreenOffset and offsetDiff hold the screen offset change, which is zero when
        /// the offset has not changed.
        /// </summary>
        private Vector2 lastPosition;
        private Vector2 positionDiff;
        private Vector2 previousScreenOffset;
        private Vector2 offsetDiff;
        /// <summary>
        /// Trail flames stop emitting while still and keep their particles fixed in world space
        /// instead of dragging them along.
        /// </summary>
        private bool isTrail;

        public Block Block
        {
            get { return block; }
            set { block = value; }
        }

        public SceneObject SourceSceneObject
        {
            get { return sourceSceneObject; }
            set { sourceSceneObject = value; }
        }

        public FlameState CurrentFlameState { get; set; }

        public BennuFireModifier(BirdHead newBirdHead, bool newIsTrail)
        {
            birdHead = newBirdHead;
            isTrail = newIsTrail;
            previousScreenOffset = birdHead.SceneManager.ScreenOffset;
        }

        public override void UpdateEmitter(float totalTime, float elapsedTime, Emitter emitter)
        {
            Vector2 thisScreenOffset;

            switch (CurrentFlameState)
            {
                case FlameState.BurningBlock:
                    // Moves 4 units per update straight toward the block until within 5 units.
                    // Once the block is destroyed, the flame hands over to the first child still
                    // Disappearing, or to null when there is none, after which this state leaves
                    // the position unchanged.
                    if (Block != null)
                    {
                        if (Block.CurrentState != Block.State.Destroyed)
                        {
                            Vector2 diffToBlock = (Block.Position - currentPosition);
                            if (diffToBlock.Length() > 5)
                            {
                                diffToBlock.Normalize();
                                currentPosition += diffToBlock * 4;
                            }
                        }
                        else
                        {
                            Block newBlock = null;
                            foreach (Block childBlock in Block.ChildBlocks)
                                if (childBlock.CurrentState == Block.State.Disappearing)
                                {
                                    newBlock = childBlock;
                                    break;
                                }

                            Block = newBlock;
                        }
                    }
                    break;
                case FlameState.MovingToObject:
                    if (sourceSceneObject != null)
                    {
                        // Eases by 15% of the remaining gap each update, so 100 units away becomes
                        // 85 and then 72.25, and turns back toward the bird head once within 5
                        // units.
                        Vector2 diffToObject = (sourceSceneObject.Position - currentPosition);
                        if (diffToObject.Length() > 5)
                        {
                            currentPosition += diffToObject * 0.15f;
                        }
                        else
                        {
                            CurrentFlameState = FlameState.MovingFromObject;
                        }
                    }
                    break;
                case FlameState.MovingFromObject:
                    if (sourceSceneObject != null)
                    {
                        // Eases back to the bird head the same way. On arrival only
                        // sourceSceneObject is cleared, so while the state stays MovingFromObject
                        // the position no longer changes.
                        Vector2 diffToBirdHead = (birdHead.Position - currentPosition);
                        if (diffToBirdHead.Length() > 5)
                        {
                            currentPosition += diffToBirdHead * 0.15f;
                        }
                        else
                            sourceSceneObject = null;
                    }

                    break;
                default:
                    // Normal, Flaring and TailIsAway all pin the flame to the bird head.
                    this.currentPosition = birdHead.Position;
                    break;
            }



            // The offset comes from the block's scene manager while a block is set, and from the
            // bird head's otherwise.
            thisScreenOffset = (Block != null) ? Block.SceneManager.ScreenOffset : birdHead.SceneManager.ScreenOffset;

            emitter.Position.X = currentPosition.X - thisScreenOffset.X;
            emitter.Position.Y = currentPosition.Y - thisScreenOffset.Y;
                
            positionDiff.X = currentPosition.X - lastPosition.X;
            positionDiff.Y = currentPosition.Y - lastPosition.Y;

            lastPosition.X = currentPosition.X;
            lastPosition.Y = currentPosition.Y;

            // A trail that moved less than 0.5 units this update emits nothing; any other flame
            // emits 4 particles per discharge.
            if (isTrail && positionDiff.Length() < 0.5f)
                emitter.DischargeQuantity = 0;
            else
                emitter.DischargeQuantity = 4;

            if (thisScreenOffset != previousScreenOffset)
            {
                offsetDiff.X = thisScreenOffset.X - previousScreenOffset.X;
                offsetDiff.Y = thisScreenOffset.Y - previousScreenOffset.Y;
                
                previousScreenOffset.X = thisScreenOffset.X;
                previousScreenOffset.Y = thisScreenOffset.Y;
            }
            else
            {
                offsetDiff.X = 0;
                offsetDiff.Y = 0;
            }
        }

        public override void ParticleSpawned(float totalTime, float elapsedTime, Particle spawn)
        {
            if (CurrentFlameState == FlameState.Flaring)
            {
                // Flaring pushes each new particle 29 units out along its orientation, read as
                // radians, so flares start away from the flame centre.
                spawn.Position.X += 29f * (float)Math.Cos(spawn.orientation);
                spawn.Position.Y += 29f * (float)Math.Sin(spawn.orientation);
            }
        }

        public override void UpdateParticle(float totalTime, float elapsedTime, Particle spawn)
        {
            // && binds tighter than ||. Trail particles always, and Flaring or TailIsAway
            // particles older than 0.35, only undo camera scroll and so stay put in the world;
            // every other particle also moves by the flame's own step and travels with it.
            if (isTrail || (CurrentFlameState == FlameState.Flaring || CurrentFlameState == FlameState.TailIsAway) && spawn.age > 0.35)
            {
                spawn.Position.X -= offsetDiff.X;
                spawn.Position.Y -= offsetDiff.Y;
            }
            else
            {
                spawn.Position.X += (positionDiff.X - offsetDiff.X);
                spawn.Position.Y += (positionDiff.Y - offsetDiff.Y);
            }
        }

        public override void DisposeReferences()
        {
            // After this, UpdateEmitter reads birdHead in the default states and in the screen
            // offset fallback, so the modifier should no longer be updated.
            birdHead = null;
            block = null;
        }
    }
}
