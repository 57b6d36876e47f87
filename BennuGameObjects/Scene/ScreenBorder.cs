using System;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BennuGameObjects.Scene
{
    /// <summary>
    /// This class represents a frame on the sides of the screen that limits it when drawn in a graphic
    /// </summary>
    public class ScreenBorder :
        SceneObject
    {

        #region Attributes

        /// <summary>
        /// Contact points for the borders
        /// </summary>
        private Body[] borderBodies;

        #endregion

        #region Properties

        /// <summary>
        /// Position information
        /// </summary>
        private Vector2 position;
        public override Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// Width of the frame
        /// </summary>
        private int width;

        /// <summary>
        /// Height of the frame
        /// </summary>
        private int height;

        /// <summary>
        /// Size of the border
        /// </summary>
        private int borderWidth;

        #endregion

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newSceneManager"></param>
        /// <param name="newPosition"></param>
        /// <param name="newWidth"></param>
        /// <param name="newHeight"></param>
        /// <param name="newBorderWidth"></param>
        public ScreenBorder(SceneManager newSceneManager, Vector2 newPosition, int newWidth, int newHeight, int newBorderWidth) :
            base(newSceneManager)
        {
            width = newWidth;
            height = newHeight;
            borderWidth = newBorderWidth;
            position = newPosition;

            // LoadBorders reads width, height, borderWidth and position, so those assignments must
            // come first.
            LoadBorders();
        }

        /// <summary>
        /// Loads the borders
        /// </summary>
        public void LoadBorders()
        {
            // Array order is left, right, top, bottom.
            borderBodies = new Body[4];

            borderBodies[0] = BodyFactory.Instance.CreateRectangleBody(sceneManager.PhysicsSimulator, borderWidth,
                              height, 1.0f);
            // All four borders are static and flagged non-removable, so the simulation keeps them
            // fixed in place.
            borderBodies[0].IsStatic = true;
            borderBodies[0].IsRemovable = false;
            // The centre sits half a border width outside position.X, so the inner edge lies
            // exactly on position.X. Using /2f avoids integer truncation: a border of 15 gives
            // 7.5, not 7. For position (0,0), width 800, height 600 and border 20, the centre is
            // (-10, 300).
            borderBodies[0].Position = new Vector2(position.X - borderWidth / 2f, position.Y + height / 2f);
            GeomFactory.Instance.CreateRectangleGeom(sceneManager.PhysicsSimulator, borderBodies[0],
                                                     borderWidth, height);

            borderBodies[1] = BodyFactory.Instance.CreateRectangleBody(sceneManager.PhysicsSimulator, borderWidth,
                              height, 1.0f);
            borderBodies[1].IsStatic = true;
            borderBodies[1].IsRemovable = false;
            // In the same example the centre is (810, 300), so the inner edge lies on X = 800.
            borderBodies[1].Position = new Vector2(position.X + width + borderWidth / 2f, position.Y + height / 2f);
            GeomFactory.Instance.CreateRectangleGeom(sceneManager.PhysicsSimulator, borderBodies[1],
                                                     borderWidth, height);


            borderBodies[2] = BodyFactory.Instance.CreateRectangleBody(sceneManager.PhysicsSimulator, borderWidth,
                              height, 1.0f);
            borderBodies[2].IsStatic = true;
            borderBodies[2].IsRemovable = false;
            // In the example the centre is (400, -10), so the inner edge lies on Y = 0. Its
            // geometry is width by borderWidth.
            borderBodies[2].Position = new Vector2(position.X + width / 2f, position.Y - borderWidth / 2f);
            GeomFactory.Instance.CreateRectangleGeom(sceneManager.PhysicsSimulator, borderBodies[2],
                                                     width, borderWidth);

            borderBodies[3] = BodyFactory.Instance.CreateRectangleBody(sceneManager.PhysicsSimulator, borderWidth,
                              height, 1.0f);
            borderBodies[3].IsStatic = true;
            borderBodies[3].IsRemovable = false;
            // In the example the centre is (400, 610), so the inner edge lies on Y = 600.
            borderBodies[3].Position = new Vector2(position.X + width / 2f, position.Y + height + borderWidth / 2f);
            GeomFactory.Instance.CreateRectangleGeom(sceneManager.PhysicsSimulator, borderBodies[3],
                                                     width, borderWidth);
            
            // Bodies are added only after all four are positioned and given geometry.
            foreach (Body body in borderBodies)
                sceneManager.PhysicsSimulator.Add(body);

        }

        /// <summary>
        /// Returns whether a given body belongs to this object or not
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public override SceneObject ContainsBody(Body body)
        {
            // Any of the four border bodies maps to this object. Any other body, or null, gives
            // null.
            if (Array.IndexOf(borderBodies, body) >= 0)
                return this;
            return null;
        }

        /// <summary>
        /// Draw function, dummy function
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="currentScreenLayer"></param>
        /// <param name="gameTime"></param>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
        }

        #endregion

    }

}
