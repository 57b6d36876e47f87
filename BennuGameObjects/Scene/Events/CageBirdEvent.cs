#region Using Directives

using System;
using Microsoft.Xna.Framework;
using System.Xml;
using FarseerGames.FarseerXNAGame.Scene.Events;
using FarseerGames.FarseerXNAGame.Scene;
using ProjectGlobals;
using BennuGameObjects.Scene.Blocks;

#endregion

namespace BennuGameObjects.Scene.Events
{
    /// <summary>
    /// This kind of event will put a specific block to visible when the player crash it into a rectangule
    /// definned in the level. Once the block appear the PathBuilding class made the block movement
    /// to do it a bridge for next levels
    /// </summary>
    public class CageBirdEvent : BirdPositionEvent
    {
        #region Variables

        /// <summary>
        /// Once this is set, the event stops running base.Update and only zooms.
        /// </summary>
        private bool birdIsCaged;

        #endregion

        #region Main methods

        public CageBirdEvent(SceneManager newSceneManager, Rectangle newPositionRect)
            : base(newSceneManager, newPositionRect)
        {
            // Scaled objects are recalculated from the current zoom when the event is created.
            GlobalSettings.Instance.RecalculateScaleObjects();
            birdIsCaged = false;
        }

        /// <summary>
        /// When the bird is inside the rectangule, activate the path buildings and move on to the level selection
        /// </summary>
        protected override void OnBirdInsideRectangle(GameTime gameTime)
        {

            // Show each block that need to be visible for this level
            foreach (SceneObject sceneObject in sceneManager.SceneObjects)
            {
                if (sceneObject is PathBuilding)
                {
                    PathBuilding pathBuilding = (PathBuilding)sceneObject;
                    pathBuilding.IsActive = true;
                }
            }
            // Setting this makes Update skip base.Update from now on.
            birdIsCaged = true;
            ((BennuSceneManager)sceneManager).NextGameState = FarseerGames.FarseerXNAGame.Scene.GameState.MainMenu;

        }

        public override void Update(GameTime gameTime)
        {
            if (birdIsCaged)
            {
                // Zoom rises by 0.005 per update until it reaches 0.3. For example, going from 0.1
                // takes 40 updates. A zoom already at or above 0.3 is left alone.
                if (GlobalSettings.Instance.Zoom < 0.3f)
                {
                    GlobalSettings.Instance.Zoom += 0.005f;
                    GlobalSettings.Instance.RecalculateScaleObjects();
                }

                return;
            }
            base.Update(gameTime);

            
        }

        #endregion

        #region Static Methods

        public static new CageBirdEvent FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            Rectangle newRect = GetRectangleFromXmlNode(node);
            // An empty rectangle counts as missing. This throws instead of returning null.
            if (newRect == Rectangle.Empty)
            {
                throw new Exception("Rectangle wasn't specified");
            }
            CageBirdEvent newEvent = new CageBirdEvent(sceneManager, newRect);
            return newEvent;
        }

        #endregion
    }
}
