/*
 * Wraps one fire emitter for a block. The constructor builds the emitter and its fixed modifiers.
 * Initialize binds the emitter to a block, adds a color modifier for the block's game color and
 * registers the emitter with the scene's back particle system. Update discharges particles, and
 * Remove takes out the color modifier and the emitter that Initialize added, so the two calls pair
 * up.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using BennuGameObjects.Modifiers;

namespace BennuGameObjects.Scene.Blocks
{
	public class BlockParticleFX
	{
		MercuryParticleEngine.Emitters.Emitter emitter;
		MercuryParticleEngine.Modifiers.Color2Modifier colorModifier;
		BennuGameObjects.Modifiers.BlockFireModifier blockFireModifier;

		public BlockParticleFX()
		{
			this.CreateParticleFX();
		}

		public void SetBlock(Block block)
		{
			this.blockFireModifier.Block = block;
		}

		/// <summary>
		/// Green and Blue get their own dark start and mid colors; every other color falls back to
		/// dark red.
		/// </summary>
		void GetParticleColors(FarseerGames.FarseerXNAGame.GameColor color, out Color initialBallColor, out Color midBallColor)
		{
			switch (color)
			{
				case FarseerGames.FarseerXNAGame.GameColor.Green:
					initialBallColor = new Color(4, 16, 4);
					midBallColor = new Color(16, 64, 16);
					break;
				case FarseerGames.FarseerXNAGame.GameColor.Blue:
					initialBallColor = new Color(0, 0, 64);
					midBallColor = new Color(16, 16, 128);
					break;
				default:
					initialBallColor = new Color(32, 0, 0);
					midBallColor = new Color(92, 16, 16);
					break;
			}
		}

		void CreateParticleFX()
		{
			ImageStrip imageStrip = new ImageStrip("fire");
			imageStrip.Asset = @"Content\Textures\Particles\fire";
			imageStrip.FrameHeight = 64;
			imageStrip.FrameWidth = 64;
			imageStrip.Frames = 4;

			// With a zero radius, every particle starts at the emitter's position.
			this.emitter = new CircleEmitter(
				400,							//releaseQuantity
				0.0f,							//radius
				true,							//spawnOnPerimeter
				CircleEmitter.RadialSpread.Random); //spread

			//Discharge Quantity
			this.emitter.DischargeQuantity = 1;

			//Particle lifespan
			this.emitter.ParticleLifespan = 800;

			//Particle speed
			this.emitter.ParticleSpeed = 40.0f;
			this.emitter.ParticleSpeedRange = 20.0f;

			// Kept in a field so SetBlock and Initialize can point it at the current block.
			this.blockFireModifier = new BlockFireModifier();
			this.emitter.ApplyModifier(blockFireModifier);

			//add an Opacity3Modifier 
			this.emitter.ApplyModifier(new Opacity3Modifier(0.0f, 0.4f, 0.2f, 0.0f, 32));

			//apply a scalemodifier
			this.emitter.ApplyModifier(new Scale2Modifier(0.5f, 0.1f));

			//set image source
			this.emitter.ImageStrip = "fire";
			this.emitter.Frame = 2;
		}

		public void Initialize(Block block)
		{
			this.blockFireModifier.Block = block;

			Color initialBallColor, midBallColor;
			this.GetParticleColors(block.GameColor, out initialBallColor, out midBallColor);
			// Each Initialize makes a new color modifier, but Remove takes off only the one stored
			// here, so each Initialize needs its own Remove before the next call.
			this.colorModifier = new Color2Modifier(ref initialBallColor, ref midBallColor, 32);
			this.emitter.ApplyModifier(colorModifier);
			block.SceneManager.BackParticleSystem.AddEmitter(this.emitter);
		}

		public void Remove(Block block)
		{
			this.emitter.RemoveModifier(colorModifier);
			block.SceneManager.BackParticleSystem.RemoveEmitter(this.emitter, false);
		}

		public void Update()
		{
			// Each call triggers one discharge of the emitter.
			this.emitter.Trigger();
		}
	}
}
