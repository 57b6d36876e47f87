/*
 * Base for scene events that fire while the first player bird is strictly inside a rectangle. Each
 * Update reads that bird's position from the scene manager, tests it against positionRect and
 * calls the subclass hook OnBirdInsideRectangle. The hook runs on every Update while the bird
 * stays inside, not only when it enters. The rectangle is saved as a "Rectangle" attribute of four
 * comma-separated integers, and GetRectangleFromXmlNode reads it back.
 */
#region Using Directives
using System;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace FarseerGames.FarseerXNAGame.Scene.Events
{
    /// <summary>
    /// An base class for events that occur when the bird is inside a specific rectangle
    /// </summary>
    public abstract class BirdPositionEvent : EventSceneObject
    {        
        #region Fields
        protected Rectangle positionRect;
        #endregion 

        #region Event Handling
        /// <summary>
        /// Event that occurs when the bird is inside the specified rectangle
        /// </summary>
        protected abstract void OnBirdInsideRectangle(GameTime gameTime);
        #endregion

        #region Update and Draw
        public BirdPositionEvent(SceneManager newSceneManager, Rectangle newPositionRect) : base(newSceneManager)
        {
            positionRect = newPositionRect;
        }

        /// <summary>
        /// The bounds are exclusive. With a rectangle of (0, 0, 100, 50), a bird at (50, 20)
        /// triggers the hook, while birds at (0, 20) or (100, 20) do not.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The scene manager must be a BennuSceneManager with at least one player bird, and
            // only bird 0 is tested.
            Vector2 bird1Pos = ((BennuGameObjects.Scene.BennuSceneManager)sceneManager).PlayerBirds[0].Position;

            // Check if inside the rectangle
            if (positionRect.Left < bird1Pos.X && positionRect.Left + positionRect.Width > bird1Pos.X &&
                positionRect.Top < bird1Pos.Y && positionRect.Top + positionRect.Height > bird1Pos.Y)
            {
                // Make the event happen
                OnBirdInsideRectangle(gameTime);
            }
        }
        #endregion

        #region Load and save methods
        /// <summary>
        /// Returns Rectangle.Empty when the attribute is absent. Otherwise it expects four integers
        /// in left, top, width, height order, which is the order SetXMLNode writes.
        /// </summary>
        public static Rectangle GetRectangleFromXmlNode(XmlNode node)
        {
            string[] properties = new string[4];
            XmlAttribute xmlAttribute;

            if ((xmlAttribute = node.Attributes["Rectangle"]) == null) return Rectangle.Empty;

            properties = node.Attributes["Rectangle"].Value.Split(new Char[] { ',' });
            return new Rectangle(Convert.ToInt32(properties[0]), 
                                 Convert.ToInt32(properties[1]), 
                                 Convert.ToInt32(properties[2]), 
                                 Convert.ToInt32(properties[3]));
        }

        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            // Creating the rectangle attribute
            XmlAttribute newAttribute = document.CreateAttribute("Rectangle");
            newAttribute.Value = positionRect.Left + "," + 
                                 positionRect.Top + "," + 
                                 positionRect.Width + "," + 
                                 positionRect.Height;
            xmlNode.Attributes.Append(newAttribute);

            return true;
        }
        #endregion
    }
}
