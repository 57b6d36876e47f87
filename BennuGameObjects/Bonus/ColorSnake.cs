using System;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using ProjectGlobals;
using MercuryParticleEngine;
using System.Collections.Generic;

namespace BennuGameObjects.Bonus
{
    /// <summary>
    /// This class represents a Color Snake bonus
    /// </summary>
    public class ColorSnake :
        SceneObject
    {

        #region Constants

        /// <summary>
        /// Time it takes the snake to advance
        /// </summary>
        public const float SNAKE_ADVANCE_TIME = 500f;

        #endregion
        #region Attributes

        /// <summary>
        /// Snake blocks that are part of this snake
        /// </summary>
        private List<ColorSnakeBlock> blocks;

        /// <summary>
        /// Physics joints that keep the snake together
        /// </summary>
        private List<Joint> joints;

        /// <summary>
        /// Time elapsed since last movement of the snake
        /// </summary>
        private TimeSpan timeElapsed;

        #endregion

        #region Properties

        private Vector2 position;
        /// <summary>
        /// Position of the bonus
        /// </summary>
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

        #endregion
        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newSceneManager"></param>
        /// <param name="newPosition"></param>
        public ColorSnake(SceneManager newSceneManager, Vector2 newPosition)
            : base(newSceneManager)
        {
            position = newPosition;
            blocks = new List<ColorSnakeBlock>();
            joints = new List<Joint>();

            for (int i = 0; i < blocks.Count - 1; i++)
            {
                Vector2 jointPosition = (blocks[i].Position + blocks[i + 1].Position) / 2;
                
                RevoluteJoint joint = new RevoluteJoint(blocks[i].Body, blocks[i + 1].Body, jointPosition);
                joints.Add(joint);
                sceneManager.PhysicsSimulator.Add(joint);
            }

            for (int i = 0; i < blocks.Count; i++)
                blocks[i].Body.ApplyForce(new Vector2(1,0));
               
            timeElapsed = TimeSpan.Zero;
        }

        /// <summary>
        /// Draw function
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="currentScreenLayer"></param>
        /// <param name="gameTime"></param>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            if (currentScreenLayer != ScreenLayer.Middle)
                return;

            foreach (ColorSnakeBlock block in blocks)
                block.Draw(spriteBatch, currentScreenLayer, gameTime);
        }

        /// <summary>
        /// Returns whether a given body belongs to this object or not
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public override SceneObject ContainsBody(Body body)
        {
            // Returns the owning block, not the snake itself; null when no block owns the body.
            for (int i = 0; i < blocks.Count; i++)
                if (blocks[i].Body == body)
                    return blocks[i];

            return null;
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            timeElapsed += gameTime.ElapsedGameTime;

            // SNAKE_ADVANCE_TIME is compared against milliseconds, so blocks are pushed at most
            // once every half second.
            if (timeElapsed.TotalMilliseconds > SNAKE_ADVANCE_TIME)
            {

                for (int i = 0; i < blocks.Count; i++)
                {
                    // A zero normal means no contact was recorded since this block was last
                    // pushed, so it gets no force.
                    if (blocks[i].ContactNormal != Vector2.Zero)
                    {
                        // Rotating the contact normal by 90 degrees gives the tangent of the
                        // touched surface, so the push runs along it rather than into it. Example:
                        // normal (0,-1) becomes (1,0), and times 230 gives (230, ~0).
                        Vector2 forceVector = 230 * Vector2.Transform(blocks[i].ContactNormal,
                                    Matrix.CreateRotationZ(MathHelper.ToRadians(90)));

                        // The float rotation leaves small residues. Components of 10 or less out
                        // of 230 are zeroed so near-axis pushes stay exactly on the axis.
                        if (Math.Abs(forceVector.X) <= 10)
                            forceVector.X = 0;
                        if (Math.Abs(forceVector.Y) <= 10)
                            forceVector.Y = 0;

                        blocks[i].Body.ApplyForce(forceVector);
                        // Clearing the normal means the block is pushed again only after a new
                        // contact sets it.
                        blocks[i].ContactNormal = Vector2.Zero;
                    }
                }
                
                // Reset to zero rather than reduced by the period, so leftover time past 500 is
                // dropped.
                timeElapsed = TimeSpan.Zero;
            }
        }

        #endregion

    }

}
