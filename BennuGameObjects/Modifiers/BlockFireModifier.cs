/*
 * Keeps a particle emitter on a Block in screen space. When the screen offset changes, it moves
 * particles already emitted by the same amount in the opposite direction. Block must be set before
 * the first update.
 */
using MercuryParticleEngine.Modifiers;
using Microsoft.Xna.Framework;
using MercuryParticleEngine.Emitters;
using BennuGameObjects.Scene.Blocks;
using MercuryParticleEngine;

namespace BennuGameObjects.Modifiers
{
    public class BlockFireModifier : Modifier
    {
		private Block block;
		public Block Block
		{
			get { return block; }
			set { block = value; }
		}

        private Vector2 lastPosition;
        private Vector2 positionDiff;
		private Vector2 previousScreenOffset;
		private Vector2 offsetDiff;

        public override void UpdateEmitter(float totalTime, float elapsedTime,
            Emitter emitter)
        {
            Vector2 newPosition = block.Position;
			Vector2 currentScreenOffset = block.SceneManager.ScreenOffset;
			emitter.Position = newPosition - currentScreenOffset;
            this.positionDiff = newPosition - this.lastPosition;
            this.lastPosition = newPosition;
			emitter.DischargeQuantity = 4;
			// Keeping offsetDiff non-zero only on a frame where the offset changes shifts
			// particles once per scroll. For example, an offset going from (0,0) to (5,0) moves
			// each particle by (-5,0).
			if (currentScreenOffset != this.previousScreenOffset)
			{
				this.offsetDiff = currentScreenOffset - this.previousScreenOffset;
				this.previousScreenOffset = currentScreenOffset;
			}
			else
				this.offsetDiff = Vector2.Zero;
        }

		public override void UpdateParticle(float totalTime, float elapsedTime,
			Particle spawn)
		{
			spawn.Position -= offsetDiff;
		}
    }
}
