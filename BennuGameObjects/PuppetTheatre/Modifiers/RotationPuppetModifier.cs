using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame;

namespace BennuGameObjects.PuppetTheatre.Modifiers
{
    /// <summary>
    /// Class that represents a rotation puppet modifier.
    /// </summary>
    public class RotationPuppetModifier : PuppetModifier
    {
        private float centerOrientation;
        private float maxRotation;
        private float minRotation;
        private float speed;
        private bool rotatingToMax;

        /// <summary>
        /// Creates a new instance of the class 'RotationPuppetModifier'.
        /// </summary>
        /// <param name="newMaxRotation">The maximum rotation</param>
        /// <param name="newMinRotation">The minimum rotation</param>
        /// <param name="newSpeed">The speed</param>
        /// <param name="newRotatingToMax">The rotating side at the beginning of the rotation</param>
        public RotationPuppetModifier(float newMaxRotation, float newMinRotation, float newSpeed, bool newRotatingToMax = false) : this(0, newMaxRotation, newMinRotation, newSpeed, newRotatingToMax)
        {
        }

        /// <summary>
        /// Creates a new instance of the class 'RotationPuppetModifier'.
        /// </summary>
        /// <param name="newCenterOrientation">The center orientation</param>
        /// <param name="newMaxRotation">The maximum rotation</param>
        /// <param name="newMinRotation">The minimum rotation</param>
        /// <param name="newSpeed">The speed</param>
        /// <param name="newRotatingToMax">The rotating side at the beginning of the rotation</param>
        public RotationPuppetModifier(float newCenterOrientation, float newMaxRotation, float newMinRotation, float newSpeed, bool newRotatingToMax = false)
        {
            // Angles arrive in degrees and are stored as radians. speed is passed to Rotate
            // unchanged, and Puppet.Rotate reads it as degrees. The swing expects minRotation
            // below maxRotation.
            centerOrientation = MathHelper.ToRadians(newCenterOrientation);
            maxRotation = MathHelper.ToRadians(newMaxRotation);
            minRotation = MathHelper.ToRadians(newMinRotation);
            speed = newSpeed;
            rotatingToMax = newRotatingToMax;
        }

        /// <summary>
        /// Update logic of the rotation puppet modifier.
        /// </summary>
        /// <param name="puppetSceneObject">The puppet that will be modified</param>
        /// <param name="gameTime">The game time</param>
        public override void Update(PuppetSceneObject puppetSceneObject, GameTime gameTime)
        {
            // A puppet's rotation wraps into [0, 2pi]: take the turn nearest to the swing
            float orientation = puppetSceneObject.Rotation - centerOrientation;
            // Example: center 0, max 30, min -30 and Rotation 350 degrees. The orientation is 6.11
            // rad, which is more than 0.52 + pi, so it becomes -0.17 rad, or -10 degrees.
            if (orientation > maxRotation + MathHelper.Pi)
            {
                orientation -= MathHelper.TwoPi;
            }
            else if (orientation < minRotation - MathHelper.Pi)
            {
                orientation += MathHelper.TwoPi;
            }

            // On the update that crosses a bound, only the direction flips and no turn is made.
            // The puppet can pass a bound by up to one speed step, and each reversal costs one
            // idle update.
            if (rotatingToMax)
            {
                if (orientation > maxRotation)
                {
                    rotatingToMax = false;
                }
                else
                {
                    puppetSceneObject.Rotate(speed);
                }
            }
            else
            {
                if (orientation < minRotation)
                {
                    rotatingToMax = true;
                }
                else
                {
                    puppetSceneObject.Rotate(-speed);
                }
            }
        }
    }
}
