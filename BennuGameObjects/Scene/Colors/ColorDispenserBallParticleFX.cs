/*
 * Attaches a fire-like particle effect to a color dispenser ball, with one emitter group per ball
 * color shared by all balls in a particle system. The constructor calls CreateParticleFX. That
 * method either builds the group (image strip, multi-emitter, and motion, opacity, scale and color
 * modifiers) or reuses the existing one, then registers the ball as one more emitter object.
 * Update must be called each frame to trigger the group. Destroy removes the whole group by id,
 * which includes the emitter that other balls of the same color are registered on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using BennuGameObjects.Modifiers;
using BennuGameObjects.Data;

namespace BennuGameObjects.Scene.Colors
{
    public class ColorDispenserBallParticleFX
	{
        /// <summary>
        /// Shared key; the image strip is added at most once per particle system.
        /// </summary>
        const string COLOR_DISPENSER_IMAGE_STRIP_KEY = "ColorDispenserFire";

        ColorDispenserBall colorDispenserBall;
        ParticleSystem backParticleSystem;
        EmitterGroup emitterGroup;
        MultiEmitter ballEmitter;
        ColorDispenserBallModifier ballModifier;
        Color2Modifier ballColorModifier;
        Opacity3Modifier ballOpacityModifier;
        int index;
        string fxId;

		public ColorDispenserBallParticleFX(ParticleSystem newBackParticleSystem, ColorDispenserBall newColorDispenserBall, int newIndex)
		{
			backParticleSystem = newBackParticleSystem;
            colorDispenserBall = newColorDispenserBall;
            index = newIndex;
            CreateParticleFX(newBackParticleSystem);
		}

        /// <summary>
        /// Swaps the color modifier for a new one built from a pair of palette entries. For colors
        /// other than Red, Orange or Yellow no new modifier is built, so the current one is applied
        /// again.
        /// </summary>
        public void ChangeColor(GameColor newColor)
        {
            ballEmitter.RemoveModifier(ballColorModifier);
            // Each color uses two consecutive palette entries: Red 0–1, Orange 2–3, Yellow 4–5.
            switch (newColor)
            {
                case GameColor.Red:
                    ballColorModifier = new Color2Modifier(ref colors[0], ref colors[1], 32);
                    break;
                case GameColor.Orange:
                    ballColorModifier = new Color2Modifier(ref colors[2], ref colors[3], 32);
                    break;
                case GameColor.Yellow:
                    ballColorModifier = new Color2Modifier(ref colors[4], ref colors[5], 32);
                    break;
            }
            ballEmitter.ApplyModifier(ballColorModifier);
            // Yellow also gets a newly built opacity modifier, with the same values as the one set
            // in CreateParticleFX.
            if (newColor == GameColor.Yellow)
            {
                ballEmitter.RemoveModifier(ballOpacityModifier);
                ballOpacityModifier = new Opacity3Modifier(0.45f, 0.8f, 0.65f, 0.4f, 32);
                ballEmitter.ApplyModifier(ballOpacityModifier);
            }
        }

        void CreateParticleFX(ParticleSystem particleSystem)
		{
            // The id includes the ball's color, so balls of the same color share one group and one
            // emitter.
            fxId = "ColorDispenserBallFX" + colorDispenserBall.GameColor;

			// Only create the emitter group if the particle system doesn't have it yet
            if (!particleSystem.ContainsEmitterGroup(fxId))
            {
                emitterGroup = new EmitterGroup(fxId, particleSystem.UseZoomMatrix);
                if (!particleSystem.ImageStrips.ContainsKey(COLOR_DISPENSER_IMAGE_STRIP_KEY))
                {
                    ImageStrip ballImageStrip = new ImageStrip(COLOR_DISPENSER_IMAGE_STRIP_KEY);
                    ballImageStrip.Asset = "Content\\Textures\\Particles\\fire";
                    ballImageStrip.FrameHeight = 64;
                    ballImageStrip.FrameWidth = 64;
                    ballImageStrip.Frames = 4;

                    particleSystem.ImageStrips.Add(COLOR_DISPENSER_IMAGE_STRIP_KEY, ballImageStrip);
                }
                // Emits 3 particles per trigger, each with lifespan 500 and speed 30 with a range
                // of 10.
                ballEmitter = new MultiEmitter(150);
                ballEmitter.DischargeQuantity = 3;
                ballEmitter.ParticleLifespan = 500;
                ballEmitter.ParticleSpeed = 30f;
                ballEmitter.ParticleSpeedRange = 10f;

                ballModifier = new ColorDispenserBallModifier(colorDispenserBall, true);
                ballEmitter.ApplyModifier(ballModifier);
                ballOpacityModifier = new Opacity3Modifier(0.45f, 0.8f, 0.65f, 0.4f, 32);
                ballEmitter.ApplyModifier(ballOpacityModifier);
                ballEmitter.ApplyModifier(new Scale2Modifier(0.5f, 0.1f));
                ballEmitter.ImageStrip = COLOR_DISPENSER_IMAGE_STRIP_KEY;
                ballEmitter.Frame = 4;

                emitterGroup.AddEmitter(ballEmitter);

                particleSystem.AddEmitterGroup(emitterGroup);
                // Runs only when the group is built here, after the emitter and its modifiers
                // exist, because it removes and re-adds modifiers on ballEmitter.
                ChangeColor(colorDispenserBall.GameColor);
            }
            else
            {
                // Reuse expects the ball emitter to be the group's first emitter; in this branch
                // this instance holds no references to the color or opacity modifiers.
                emitterGroup = particleSystem.GetEmitterGroup(fxId);
                ballEmitter = (MultiEmitter)emitterGroup.Emitters[0];
            }
            // Each ball, whether it built the group or reused it, is registered as a source on the
            // shared emitter.
            ballEmitter.AddEmitterObject(colorDispenserBall);
        }


        /// <summary>
        /// Static palette shared by all instances and passed by reference into Color2Modifier.
        /// </summary>
        static Color[] colors = { new Color(32, 8, 8),     new Color(92, 32, 32),
                                  new Color(32, 32, 4),    new Color(92, 92, 16),
                                  new Color(16, 16,16),    new Color(32, 32, 32) };

        public void Update()
		{
            // Triggers the whole shared group, so every ball that shares it triggers it once per
            // call of its own Update.
            emitterGroup.Trigger();
		}

		public void Bloom()
		{
		}

		public void Destroy()
		{
            // Removes the group by its color id from the particle system.
            backParticleSystem.RemoveEmitterGroup(fxId);
		}
	}
}
