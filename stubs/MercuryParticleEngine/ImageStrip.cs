// Stand-in for the Mercury particle engine: a texture of equal frames, loaded by asset name when first drawn.
using Microsoft.Xna.Framework;

namespace MercuryParticleEngine
{
    public class ImageStrip
    {
        public string Asset { get; set; }
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public int Frames { get; set; }

        /// <summary>The strip is known by the key it is added under in ParticleSystem.ImageStrips.</summary>
        public ImageStrip(string name)
        {
        }

        /// <summary>Source rectangle of a 1-based frame; frames run left to right, then top to bottom.</summary>
        internal Rectangle GetFrame(int frame, int textureWidth)
        {
            int index = (frame - 1) % Frames;
            int columns = System.Math.Max(1, textureWidth / FrameWidth);
            return new Rectangle(index % columns * FrameWidth, index / columns * FrameHeight, FrameWidth, FrameHeight);
        }
    }
}
