#region File Description

//-----------------------------------------------------------------------------
// WalkingMotionPuppetModifier.cs
//-----------------------------------------------------------------------------

#endregion


#region Using Statements


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;

#endregion

namespace BennuGameObjects.PuppetTheatre.Modifiers
{
    /// <summary>
    /// Moves the puppet across the stage, bobbing up and down
    /// as if it was walking.
    /// </summary>
    public class WalkingMotionPuppetModifier : PuppetModifier
    {
        #region Fields
        private float walkingSpeed;
        private float verticalSpeed;
        private float maxHeight;
        private float minHeight;
        private bool goingUp;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructs a new instance of walking modifier.
        /// </summary>
        /// <param name="newWalkingSpeed">The speed of the
        /// modifier when it is moving.</param>
        /// <param name="newVerticalSpeed">The vertical speed of the modifier.</param>
        /// <param name="newMaxHeight">The maximum height of the modifier.</param>
        /// <param name="newMinHeight">The minimum height of the modifier.</param>
        /// <param name="newGoingUp">Whether or not the puppet is currently
        /// moving up.</param>
        public WalkingMotionPuppetModifier(float newWalkingSpeed, float newVerticalSpeed,
            float newMaxHeight, float newMinHeight, bool newGoingUp = false)
        {
            walkingSpeed = newWalkingSpeed;
            verticalSpeed = newVerticalSpeed;
            maxHeight = newMaxHeight;
            minHeight = newMinHeight;
            goingUp = newGoingUp;
        }
        #endregion

        #region Update
        /// <summary>
        /// Updates the walking modifier.
        /// </summary>
        /// <param name="puppetSceneObject">The puppet.</param>
        /// <param name="gameTime">A snapshot of the game's timing state.</param>
        public override void Update(PuppetSceneObject puppetSceneObject,
            GameTime gameTime)
        {
            // Position returns a struct copy. Its fields are changed on the copy, which is written
            // back at the end, because assigning to a field of the property directly does not
            // compile.
            Vector2 currentPosition =
                puppetSceneObject.Position;
            // Horizontal movement runs on every update with no stopping point, and a negative
            // speed walks left. gameTime is unused, so the pace follows the update rate.
            currentPosition.X += walkingSpeed;

            // Going up adds to Y, so maxHeight must be the larger bound. On the update that
            // crosses a bound, only the direction flips and Y stays put.
            if (goingUp)
            {
                if (currentPosition.Y > maxHeight)
                    goingUp = false;
                else
                    currentPosition.Y += verticalSpeed; 
            }
            else
            {
                if (currentPosition.Y < minHeight)
                    goingUp = true;
                else
                    currentPosition.Y -= verticalSpeed; 
            }

            puppetSceneObject.Position = currentPosition;
        }
        #endregion
    }
}
