/*
 * Rotates a puppet scene object by a fixed amount on each Update, clockwise by default or the
 * other way when the flag is false; the amount is per call, so the turning rate follows the update
 * rate, and gameTime is not used.
 */
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;

namespace BennuGameObjects.PuppetTheatre.Modifiers
{
    public class FixedRotationPuppetModifier : PuppetModifier
    {
        private float speed;
        private bool rotatingClockwise;

        public FixedRotationPuppetModifier(float newSpeed, bool newRotatingClockwise = true)
        {
            speed = newSpeed;
            rotatingClockwise = newRotatingClockwise;
        }

        public override void Update(PuppetSceneObject puppetSceneObject, GameTime gameTime)
        {
            if (rotatingClockwise)
            {
                puppetSceneObject.Rotate(speed);
            }
            else
            {
                puppetSceneObject.Rotate(-speed);
            }
        }
    }
}
