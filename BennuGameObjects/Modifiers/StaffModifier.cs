/*
 * Drives a particle emitter through the life of a staff projectile. While it sits on the staff,
 * the discharge rate follows the motion of the puppet's right arm. HitTarget sends it toward a
 * point; on arrival it switches to explosion particle settings and raises OnExplosion, and after
 * EXPLOSION_TIME it marks itself Exploded. UpdateEmitter must be called each frame for any of this
 * to advance.
 */
using System;

using Microsoft.Xna.Framework;

using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;

using FarseerGames.FarseerXNAGame;

using ProjectGlobals;


namespace BennuGameObjects.Modifiers
{
    public class StaffModifier:Modifier
    {

        public enum CurrentState
        {
            OnStaff,
            Travelling,
            Exploding,
            Exploded
        }

        /// <summary>
        /// Distance the emitter moves per UpdateEmitter call while travelling, not per second;
        /// IMPACT_DISTANCE is how close counts as arrival.
        /// </summary>
        public const float TRAVEL_SPEED = 12f;
        public const float IMPACT_DISTANCE = 8f;
        /// <summary>
        /// Milliseconds of wall-clock time between impact and the Exploded state.
        /// </summary>
        public const float EXPLOSION_TIME = 700f;

        private NoArgsEvent onExplosion;

        public event NoArgsEvent OnExplosion
        {
            add
            {
                onExplosion += value;
            }
            remove
            {
                onExplosion -= value;
            }
        }

        private BennuGameObjects.PuppetTheatre.Puppet setPuppet;

        private Vector2 lastPosition;
        private Vector2 positionDiff;

        private Vector2 targetPosition;

        private CurrentState currentState;

        private DateTime explosionStartTime;

        /// <summary>
        /// When true, the smaller explosion settings (shorter lifespan, slower particles) are used.
        /// </summary>
        private bool isSet;

        public CurrentState State
        {
            get
            {
                return currentState;
            }
        }

        public StaffModifier(BennuGameObjects.PuppetTheatre.Puppet newSetPuppet, bool newIsSet)
        {
            setPuppet = newSetPuppet;
            isSet = newIsSet;

            currentState = CurrentState.OnStaff;
        }

        public override void UpdateEmitter(float totalTime, float elapsedTime, Emitter emitter)
        {
            switch (currentState)
            {
                case CurrentState.OnStaff:
                    {
                        // Compares the second texture of the RightArm segment with its position
                        // from the previous call; the first call measures from the zero vector.
                        Vector2 currentPosition = setPuppet.PuppetSegments["RightArm"].PuppetTextures[1].AbsolutePosition;
                        positionDiff = currentPosition - lastPosition;
                        lastPosition = currentPosition;

                        // A still arm emits 2 particles per discharge and a moving arm emits 5.
                        if (positionDiff.Length() == 0)
                        {
                            emitter.DischargeQuantity = 2;
                        }
                        else
                        {
                            emitter.DischargeQuantity = 5;
                        }
                
                    }
                    break;
                case CurrentState.Travelling:
                    {
                        Vector2 directionVector = targetPosition - emitter.Position;
                        directionVector.Normalize();
                        // Moves a fixed 12 units and then tests the distance: from 30 units away
                        // the distance becomes 18 and then 6, so the second call triggers the
                        // impact because 6 is within 8.
                        emitter.Position += directionVector * TRAVEL_SPEED;
                        if ((targetPosition - emitter.Position).Length() <= IMPACT_DISTANCE)
                        {
                            currentState = CurrentState.Exploding;
                            if (isSet)
                            {
                                emitter.ParticleLifespan = 2500;
                                emitter.ParticleSpeed = 60;
                                emitter.ParticleSpeedRange = 25;
                            }
                            else
                            {
                                emitter.ParticleLifespan = 3000;
                                emitter.ParticleSpeed = 80;
                                emitter.ParticleSpeedRange = 55;
                            }
                            // DateTime.Now is wall-clock time, so the explosion timer does not
                            // depend on the frame times passed in.
                            explosionStartTime = DateTime.Now;
                            if (onExplosion != null)
                            {
                                onExplosion();
                            }
                        }
                    }
                    break;
                case CurrentState.Exploding:
                    {
                        // Exploded has no case, so once it is reached the emitter is left as it
                        // is.
                        if ((DateTime.Now - explosionStartTime).TotalMilliseconds >= EXPLOSION_TIME)
                        {
                            currentState = CurrentState.Exploded;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Works from any state and restarts travel toward the new point.
        /// </summary>
        public void HitTarget(Vector2 newTargetPosition)
        {
            targetPosition = newTargetPosition;
            currentState = CurrentState.Travelling;
        }

        /// <summary>
        /// Drops all OnExplosion subscribers.
        /// </summary>
        public override void DisposeReferences()
        {
            onExplosion = null;
        }
    }
}
