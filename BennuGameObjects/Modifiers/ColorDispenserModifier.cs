/*
 * Moves a particle emitter in a circle around a scene object and makes its particles follow either
 * the emitter or the camera. Each UpdateEmitter call advances the angle and places the emitter in
 * screen space from the object's position and rotation. It also records how far the emitter and
 * the screen offset moved since the last call, and UpdateParticle applies one of those two deltas.
 * Bloom starts a timed cycle that widens the circle for 125 ms, shrinks it for 4 seconds and then
 * restores the resting radius.
 */
using System;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.Modifiers
{
	public class ColorDispenserModifier : Modifier
	{
		public enum State
		{
			Normal,
			Expanding,
			Contracting
		}

		public const float EXPAND_TIME = 125.0f;
		public const float CONTRACT_TIME = 4000.0f;
		public const float EXPAND_SPEED = 8.0f;
		public const float CONTRACT_SPEED = 0.25f;
		public const float BALL_SPEED = 30.0f;
		public const float ANGLE_CHANGE = 0.05f;

		SceneObject sceneObject;
		DateTime beginningTime;
		State currentState;
		Matrix rotationMatrix;
		Vector2 previousScreenOffset;
		Vector2 offsetDiff;
		Vector2 positionDiff;
		Vector2 lastPosition;
		float currentAngle;
		float currentRadius;
		bool isFirst;

		public float CurrentRadius
		{
			get { return this.currentRadius; }
			set { this.currentRadius = value; }
		}

		/// <summary>
		/// isFirst sets a starting angle of 0 or pi, so a pair built with opposite flags circles on
		/// opposite sides.
		/// </summary>
		public ColorDispenserModifier(SceneObject newSceneObject, bool newIsFirst)
		{
			this.sceneObject = newSceneObject;
			this.isFirst = newIsFirst;
			if (this.isFirst)
			{
				this.currentAngle = 0.0f;
			}
			else
			{
				this.currentAngle = MathHelper.Pi;
			}
			this.currentRadius = 11.0f;
			this.rotationMatrix = new Matrix();
		}

		public override void UpdateEmitter(float totalTime, float elapsedTime, Emitter emitter)
		{
			Vector2 emitterOffset = sceneObject.Position;
			Vector2 currentOffset = sceneObject.SceneManager.ScreenOffset;
			// At 0.05 radians per call, a full turn takes about 126 calls.
			currentAngle += ANGLE_CHANGE;
			if (currentAngle > MathHelper.TwoPi)
			{
				currentAngle -= MathHelper.TwoPi;
			}

			emitter.Position = new Vector2(currentRadius * (float)Math.Cos(currentAngle), currentRadius * (float)Math.Sin(currentAngle));

			Matrix.CreateRotationZ(sceneObject.Rotation, out rotationMatrix);
			Vector2.Transform(ref emitter.Position, ref rotationMatrix, out emitter.Position);
			// The offset is rotated by the object's rotation, then moved to the object's position
			// minus the screen offset, which gives screen coordinates.
			emitter.Position += (emitterOffset - currentOffset);
			positionDiff.X = emitter.Position.X - lastPosition.X;
			positionDiff.Y = emitter.Position.Y - lastPosition.Y;
			lastPosition.X = emitter.Position.X;
			lastPosition.Y = emitter.Position.Y;

			if (currentOffset != previousScreenOffset)
			{
				offsetDiff.X = currentOffset.X - previousScreenOffset.X;
				offsetDiff.Y = currentOffset.Y - previousScreenOffset.Y;
				previousScreenOffset.X = currentOffset.X;
				previousScreenOffset.Y = currentOffset.Y;
			}
			else
			{
				offsetDiff.X = 0.0f;
				offsetDiff.Y = 0.0f;
			}

			if (currentState != State.Normal)
			{
				// Speed scales inversely with radius: 330/11 = 30 at the resting radius, and 6 at
				// a radius of 55.
				emitter.ParticleSpeed = (BALL_SPEED * 11.0f) / currentRadius;

				if (currentState == State.Expanding)
				{
					// Timing uses wall-clock milliseconds while the radius changes per call, so
					// the size reached depends on the call rate; at 60 calls a second, about 8
					// expanding steps add some 64 to the radius and 240 contracting steps take
					// away about 60.
					TimeSpan span = DateTime.Now - beginningTime;
					if (span.TotalMilliseconds < EXPAND_TIME)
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
					TimeSpan span = DateTime.Now - beginningTime;
					if (span.TotalMilliseconds < CONTRACT_TIME)
					{
						currentRadius -= CONTRACT_SPEED;
					}
					else
					{
						currentRadius = 11.0f;
						currentState = State.Normal;
					}
				}
			}
		}

		public override void UpdateParticle(float totalTime, float elapsedTime, MercuryParticleEngine.Particle spawn)
		{
			// While blooming, particles are shifted against camera movement so they stay in place
			// in the world; otherwise they move with the emitter and trail it.
			if (currentState != State.Normal)
			{
				spawn.Position -= offsetDiff;
			}
			else
			{
				spawn.Position += positionDiff;
			}
		}

		public void Bloom()
		{
			this.currentState = State.Expanding;
			this.beginningTime = DateTime.Now;
		}

		public override void DisposeReferences()
		{
			this.sceneObject = null;
		}
	}
}
