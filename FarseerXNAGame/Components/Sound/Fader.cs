using System;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerXNAGame.Components.Sound
{
    /// <summary>
    /// Moves a volume linearly from one value to another over a time.
    /// </summary>
    public class Fader
    {
        private float fromVolume;
        private float toVolume;
        private int milliseconds;
        private DateTime startTime;

        public void Fade(float from, float to, int milliseconds)
        {
            fromVolume = from;
            toVolume = to;
            this.milliseconds = milliseconds;
            // Wall-clock time, not game time, so a fade runs on while the game is paused or
            // slowed.
            startTime = DateTime.Now;
        }

        /// <summary>
        /// Gets the volume for now, within 0 and 1.
        /// </summary>
        public float UpdateVolume()
        {
            // Zero or negative milliseconds keep this 1 and give the target volume at once,
            // skipping the division.
            float amount = 1f;
            // For example, 500 ms into a 2000 ms fade gives 0.25, capped at 1 once the fade has
            // ended.
            if (milliseconds > 0)
                amount = (float)Math.Min((DateTime.Now - startTime).TotalMilliseconds / milliseconds, 1);
            return MathHelper.Clamp(MathHelper.Lerp(fromVolume, toVolume, amount), 0f, 1f);
        }
    }
}
