using System;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BennuGameObjects.Bonus
{
    /// <summary>
    /// This class represents the polygon that is the kite head of the Bennu game
    /// </summary>
    public class KiteHead :
        TexturedEditableSceneObject
    {

        #region Attributes

        /// <summary>
        /// Direction of the force to apply
        /// </summary>
        private Vector2 direction;

        /// <summary>
        /// Change direction every
        /// </summary>
        public float DIRECTION_CHANGE_TIME = 5000.0f;
        
        /// <summary>
        /// Time elapsed since last direction change
        /// </summary>
        TimeSpan timeElapsed;

        #endregion

        #region Properties

        /// <summary>
        /// Position information
        /// </summary>
        public override Vector2 Position 
        { 
            get
            {
                return body.Position;
            }
            set
            {
                body.Position = value;
            }
        }

        /// <summary>
        /// Direction of the body this object is associated with
        /// </summary>
        public override float Rotation 
        { 
            get
            {
                return body.Rotation;
            }
            set
            {
                body.Rotation = value;
            }
        }

        /// <summary>
        /// Force vector of the head
        /// </summary>
        public Vector2 Direction
        {
            get
            {
                return direction;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newSceneManager"></param>
        /// <param name="newPosition"></param>
        public KiteHead(SceneManager newSceneManager, Vector2 newPosition) :
            base(newSceneManager, "Content\\Textures\\KiteHead", ScreenLayer.Middle)
        {
            // The force starts along +X with magnitude 120. Quarter turns keep that magnitude, so
            // the head cycles through four directions of equal strength.
            direction = new Vector2(120, 0);
            timeElapsed = TimeSpan.Zero;
            FinalizeBody(newPosition);
        }

        /// <summary>
        /// Create Body
        /// </summary>
        /// <returns></returns>
        protected override Body CreateBody()
        {
            // The diamond below spans -21..21 in X and -14..14 in Y around the body origin.
            Body body = BodyFactory.Instance.CreateBody(1, BodyFactory.MOIForRectangle(21, 14, 1));
            Vector2[] vertices = new Vector2[4];
            vertices[0] = new Vector2(0, -14);
            vertices[1] = new Vector2(-21, 0);
            vertices[2] = new Vector2(0, 14);
            vertices[3] = new Vector2(21, 0);
            
            Geom geom = new Geom(body, vertices, 10);

            return body;
        }
        
        /// <summary>
        /// Update head
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // The force is applied every update before the timer check, so a new direction first
            // acts on the following update.
            body.ApplyForce(direction);
            timeElapsed += gameTime.ElapsedGameTime;

            // DIRECTION_CHANGE_TIME is in milliseconds and the test is strict, so exactly 5000 ms
            // elapsed does not yet turn the force.
            if (timeElapsed.TotalMilliseconds > DIRECTION_CHANGE_TIME)
            {
                // This is a 90 degree turn about Z. (120, 0) becomes about (0, 120), then (-120,
                // 0), then (0, -120), then back, with possible float rounding.
                direction = Vector2.Transform(direction, Matrix.CreateRotationZ(MathHelper.ToRadians(90)));
                // The timer resets to zero instead of subtracting the threshold, so overshoot is
                // dropped and each period lasts at least DIRECTION_CHANGE_TIME.
                timeElapsed = TimeSpan.Zero;
            }
        }

        #endregion
    }
}
