/*
 * Particle modifier that moves an emitter in a circle linked to a scene object and can briefly
 * widen that circle. Each UpdateEmitter advances an angle, places the emitter on a circle of
 * currentRadius rotated by the object's rotation, and records how far the emitter and the scene's
 * screen offset moved since the last call. UpdateParticle then applies those deltas: in Normal
 * state particles follow the emitter, and during a bloom they are shifted against screen
 * scrolling. Bloom starts a state machine that goes Expanding, then Contracting, then Normal on
 * wall-clock timers, and radius 11 is restored at the end.
 */
using System;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.Modifiers
{
    public class ColorDispenserBallModifier : Modifier
    {
        /// <summary>
        /// Times are milliseconds measured with DateTime.Now; speeds are radius units per
        /// UpdateEmitter call, so the size reached depends on call rate: at about 16 ms per call,
        /// expansion runs roughly 8 calls, adding about 64 to the radius, and contraction runs
        /// roughly 250 calls, removing about 62.
        /// </summary>
        public const float EXPAND_TIME = 125f;
        public const float CONTRACT_TIME = 4000f;
        public const float EXPAND_SPEED = 8f;
        public const float CONTRACT_SPEED = 0.25f;
        public const float BALL_SPEED = 30f;
        public const float ANGLE_CHANGE = 0.05f;

        public enum State { Normal, Expanding, Contracting };

        private SceneObject sceneObject;
        private DateTime beginningTime;
        private State currentState;
        private Matrix rotationMatrix;
        private Vector2 previousScreenOffset;
        private Vector2 offsetDiff;
        private Vector2 positionDiff;
        private Vector2 lastPosition;
        private float currentAngle;
        private float currentRadius;
        /// <summary>
        /// Chooses the start angle, 0 or π, so two modifiers built with opposite flags begin on
        /// opposite sides of the circle.
        /// </summary>
        private bool isFirst;

        public float CurrentRadius
        {
            get { return currentRadius; }
            set { currentRadius = value; }
        }

        public ColorDispenserBallModifier(SceneObject newSceneObject, bool newIsFirst)
        {
            sceneObject = newSceneObject;
            isFirst = newIsFirst;

            if (isFirst)
            {
                currentAngle = 0;
            }
            else
            {
                currentAngle = (float)Math.PI;
            }       

            currentRadius = 11;
            rotationMatrix = new Matrix();
        }

        public override void UpdateEmitter(float totalTime, float elapsedTime, Emitter emitter)
        {
            // 0.05 radians per call means one full turn takes about 126 calls.
            currentAngle += ANGLE_CHANGE;

            // Wraps the angle back into the range 0 to 2π so it cannot grow without bound.
            if (currentAngle > (float)Math.PI * 2)
            {
                currentAngle -= (float)Math.PI * 2;
            }

            emitter.Position.X = currentRadius * (float)Math.Cos(currentAngle);
            emitter.Position.Y = currentRadius * (float)Math.Sin(currentAngle);

            Matrix.CreateRotationZ(sceneObject.Rotation, out rotationMatrix);
            // Rotates the circle point by the scene object's rotation, so the orbit turns with the
            // object.
            Vector2.Transform(ref emitter.Position, ref rotationMatrix, out emitter.Position);

            // Movement since the previous call; lastPosition starts at zero, so the first delta
            // equals the whole first position.
            positionDiff.X = emitter.Position.X - lastPosition.X;
            positionDiff.Y = emitter.Position.Y - lastPosition.Y;
            lastPosition.X = emitter.Position.X;
            lastPosition.Y = emitter.Position.Y;

            // offsetDiff is zero on calls where the screen offset did not change, so particles are
            // not shifted then.
            if (sceneObject.SceneManager.ScreenOffset != previousScreenOffset)
            {
                offsetDiff.X = sceneObject.SceneManager.ScreenOffset.X - previousScreenOffset.X;
                offsetDiff.Y = sceneObject.SceneManager.ScreenOffset.Y - previousScreenOffset.Y;

                previousScreenOffset.X = sceneObject.SceneManager.ScreenOffset.X;
                previousScreenOffset.Y = sceneObject.SceneManager.ScreenOffset.Y;
            }
            else
            {
                offsetDiff.X = 0;
                offsetDiff.Y = 0;
            }

            if (currentState != State.Normal)
            {
                // Particle speed scales inversely with the radius: at radius 11 it is 30, and at
                // radius 22 it is 15.
                emitter.ParticleSpeed = BALL_SPEED * 11 / currentRadius;

                if (currentState == State.Expanding)
                {
                    TimeSpan time = DateTime.Now - beginningTime;

                    if (time.TotalMilliseconds < ColorDispenserBallModifier.EXPAND_TIME)
                    {
                        currentRadius += EXPAND_SPEED;
                    }
                    else
                    {
                        currentState = State.Contracting;
                        beginningTime = DateTime.Now;
                    }
                }
                else if (currentState == State.Contracting)
                {
                    if ((DateTime.Now - beginningTime).TotalMilliseconds < ColorDispenserBallModifier.CONTRACT_TIME)
                    {
                        currentRadius -= CONTRACT_SPEED;
                    }
                    else
                    {
                        // Resets to the same radius the constructor uses, whatever contraction
                        // left.
                        currentRadius = 11;
                        currentState = State.Normal;
                    }
                }
            }
        }

        public override void UpdateParticle(float totalTime, float elapsedTime, Particle spawn)
        {
            if (currentState != State.Normal)
            {
                // During a bloom, particles are pushed opposite to the screen offset change;
                // otherwise they are carried along with the emitter's movement.
                spawn.Position.X -= offsetDiff.X;
                spawn.Position.Y -= offsetDiff.Y;
            }
            else
            {
                spawn.Position.X += positionDiff.X;
                spawn.Position.Y += positionDiff.Y;
            }
        }

        public void Bloom()
        {
            // Calling this during a bloom restarts expansion from the current radius rather than
            // from 11.
            currentState = State.Expanding;
            beginningTime = DateTime.Now;
        }

        public override void DisposeReferences()
        {
            // After this, UpdateEmitter throws because it reads sceneObject.
            sceneObject = null;
        }
    }
}
