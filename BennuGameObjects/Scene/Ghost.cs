/*
 * Background drawing that drifts right across the level and wraps to x=0, bobs vertically around
 * the point where it was placed, and pulses its tint alpha between 205 and 255. Setting Position
 * records that point as the centre of the bobbing. The drift speed, bob speed and bob range are
 * chosen at random in the constructor. FromXmlNode builds a ghost from the shared drawing
 * attributes.
 */
using System;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;

namespace BennuGameObjects.Scene
{
    public class Ghost : DrawingSceneObject
    {
        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // Update changes the position field directly, so only explicit Position sets move
                // the bobbing centre.
                base.Position = value;
                originalPosition = new Vector2(position.X, position.Y);
            }
        }

        Vector2 originalPosition;
        VariableState oscillationState;
        VariableState opacityState;
        /// <summary>
        /// Bobbing range in pixels on each side of the centre, an integer from 0 to 49.
        /// </summary>
        float oscilation;
        float speedX;
        float speedY;

        public Ghost(SceneManager newSceneManager, string newTexturePath, bool newFitLevel, Vector2 newScrollSpeed)
            : base(newSceneManager, newTexturePath, Vector2.Zero, newFitLevel, newScrollSpeed)
        {
            Random random = new Random();
            oscillationState = VariableState.Decreasing;
            oscilation = random.Next(50);
            opacityState = VariableState.Decreasing;
            // Horizontal step is 0.5 or 1.0 per update; the vertical step is 0 or 0.125, so some
            // ghosts do not bob at all.
            speedX = (0.5f + random.Next(2) * 0.5f);
            speedY = (random.Next(2) * 0.125f);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Wraps to the left edge once x reaches the physics scene width.
            if (position.X < sceneManager.PhysicsSimulator.SceneWidth)
            {
                position.X += speedX;
            }
            else
            {
                position.X = 0;
            }
            // The Decreasing state moves y down the screen until centre + range, then reverses.
            // With centre 100, range 20 and step 0.125, y reaches 120 after 160 updates and then
            // heads toward 80.
            if (oscillationState == VariableState.Decreasing)
            {
                if (position.Y < originalPosition.Y + oscilation)
                {
                    position.Y += speedY;
                }
                else
                {
                    oscillationState = VariableState.Increasing;
                }
            }
            else
            {
                if (position.Y > originalPosition.Y - oscilation)
                {
                    position.Y -= speedY;
                }
                else
                {
                    oscillationState = VariableState.Decreasing;
                }
            }
            // Alpha rises by 1 per update to 255, then falls to 205, so a full cycle is about 100
            // updates; a starting alpha below 205 simply rises first.
            if (opacityState == VariableState.Decreasing)
            {
                if (tintColor.A < 255)
                {
                    tintColor.A++;
                }
                else
                {
                    opacityState = VariableState.Increasing;
                }
            }
            else
            {
                if (tintColor.A > 205)
                {
                    tintColor.A--;
                }
                else
                {
                    opacityState = VariableState.Decreasing;
                }
            }
        }

        /// <summary>
        /// Returns null when the shared attribute reader reports failure; the tint is assigned to
        /// the field after construction.
        /// </summary>
        public static Ghost FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            string newAbsoluteTexturePath = null;
            Vector2 newPosition = Vector2.Zero;
            float newRotation = 0;
            bool newFitLevel = false;
            Color newTintColor = Color.White;
            Vector2 newScrollSpeed = Vector2.Zero;
            if (DrawingSceneObject.GetDrawingSceneObjectAttributes(node, ref newAbsoluteTexturePath, ref newPosition, ref newRotation, ref newFitLevel, ref newTintColor, ref newScrollSpeed))
            {
                Ghost ghost = new Ghost(sceneManager, newAbsoluteTexturePath, newFitLevel, newScrollSpeed);
                ghost.SetGenericAttributesFromXmlNode(node);
                ghost.Rotation = newRotation;
                ghost.tintColor = newTintColor;
                return ghost;
            }
            return null;
        }

        private enum VariableState
        {
            Increasing,
            Decreasing,
        }
    }
}
