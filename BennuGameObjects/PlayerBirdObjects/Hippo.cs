/*
 * Drives a hippo that lifts the player's bird head and throws it toward the nearest block. GetMe
 * is the entry point: it raises OnGrab, places the body below the head, picks a clamped throw
 * direction and starts the Emerging state. Update then steps a state machine: push up, turn toward
 * the throw angle, apply the throw force to the head, wait, sink, and go inactive. The Inactive
 * and WaitingForAnotherHippo states have no Update case, so the body only moves under the physics
 * engine there. WaitForAnotherHippo freezes both the hippo and the head and turns off their first
 * geometries' collisions.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Utilities;
using BennuGameObjects.Scene.Blocks;
using Microsoft.Xna.Framework.Graphics;
using BennuGameObjects.Scene;
using ProjectGlobals;

namespace BennuGameObjects.PlayerBirdObjects
{
    /// <summary>
    /// Class that represents the player bird hippo.
    /// </summary>
    public class Hippo : TexturedEditableSceneObject
    {
        #region Enums

        /// <summary>
        /// States of the hippo.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Hippo is inactive.
            /// </summary>
            Inactive,

            /// <summary>
            /// Hippo is emerging.
            /// </summary>
            Emerging,

            /// <summary>
            /// Hippo is rotating.
            /// </summary>
            Rotating,

            /// <summary>
            /// Hippo is throwing.
            /// </summary>
            Throwing,

            /// <summary>
            /// Hippo is submerging.
            /// </summary>
            Submerging,

            /// <summary>
            /// Hippo is waiting for another one emerging.
            /// </summary>
            WaitingForAnotherHippo
        }

        #endregion

        #region Constants

        /// <summary>
        /// Initial height will be head body Y position plus that value.
        /// </summary>
        public const float INITIAL_POSITION_DIFF_Y = 80;

        /// <summary>
        /// Final height will be head body Y position plus that value.
        /// </summary>
        public const float FINAL_POSITION_DIFF_Y = -100;

        /// <summary>
        /// Distance the hippo sinks below the throwing height when submerging.
        /// </summary>
        public const float FINAL_POSITION_SUBMERGING_DIFF_Y = 200;

        /// <summary>
        /// Force that will be aplied upwards if it is in the Emerging state.
        /// </summary>
        public const float EMERGING_FORCE = 500000;

        /// <summary>
        /// Rotation torque force.
        /// </summary>
        public const float ROTATION_TORQUE = 7000000;

        /// <summary>
        /// Throw force.
        /// </summary>
        public const float THROW_FORCE = 50;
        /// <summary>
        /// Upper bound on the length of the force pushed into the bird head. With THROW_FORCE 50,
        /// any direction longer than 1100 units gets capped.
        /// </summary>
        public const float MAX_THROW_FORCE = 55000;

        /// <summary>
        /// Throwing time in milliseconds.
        /// </summary>
        public const float THROWING_TIME = 200;

        /// <summary>
        /// Default drag coefficient.
        /// </summary>
        public const float DEFAULT_DRAG_COEFFICIENT = 1.0E7f;

        /// <summary>
        /// Timer before another hippo comes.
        /// </summary>
        public const float ANOTHER_HIPPO_WAIT_TIME = 3000;

        /// <summary>
        /// Range of the random offset added to the throw direction.
        /// </summary>
        public const int DIRECTION_RANDOM_VALUE = 300;

        #endregion

        /// <summary>
        /// Raised at the very start of GetMe, before any state or body value is reset.
        /// </summary>
        public event ProjectGlobals.NoArgsEvent OnGrab;

        #region Private Attributes

        /// <summary>
        /// Set by GetMe and by each Update step. WaitForAnotherHippo and the public setter can also
        /// overwrite it.
        /// </summary>
        private State currentState;
        /// <summary>
        /// The head that gets thrown. Its body is the target of the throw force and of the
        /// collision filter.
        /// </summary>
        private BirdHead birdHead;

        /// <summary>
        /// Holds two reference heights in turn. GetMe sets it to the emerge start (head Y + 80),
        /// and Throwing later resets it to the height where sinking begins.
        /// </summary>
        private float initialPositionY;
        /// <summary>
        /// Filled by GetNearestBlock as an out argument; Update does not read it.
        /// </summary>
        private float distance;
        /// <summary>
        /// Target throw angle in radians, already clamped to [-130°, -40°] by GetMe.
        /// </summary>
        private float angle;

        private DateTime throwingStartTime;
        private DateTime hippoCollisionTime;

        /// <summary>
        /// Throw vector rebuilt along the clamped angle; its length scales the throw force.
        /// </summary>
        private Vector2 direction;

        /// <summary>
        /// True when the clamped angle points right of straight up. It picks whether the sprites
        /// are mirrored.
        /// </summary>
        private bool pointRight;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the current state of the hippo.
        /// </summary>
        public State CurrentState
        {
            get { return currentState; }
            set { currentState = value; }
        }

        #endregion

        #region Constructor/Initialization Method

        /// <summary>
        /// Creates a new instance of the class 'Hippo'.
        /// </summary>
        /// <param name="newSceneManager">The scene manager</param>
        public Hippo(SceneManager newSceneManager, BirdHead newBirdHead) : base(newSceneManager, "Content\\Textures\\HippoBack", ScreenLayer.Middle)
        {
            // Kept so that collision filtering, throwing and freezing all act on this one head.
            birdHead = newBirdHead;

            // The front texture lives in the scene manager's shared cache, so it is loaded once
            // for all hippos.
            if (!sceneManager.TextureCache.ContainsKey("HippoFront"))
            {
                sceneManager.TextureCache["HippoFront"] = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\HippoFront");
            }

            // Creates the body at the minimum float coordinates. It stays there until GetMe moves
            // it next to the head.
            FinalizeBody(new Vector2(float.MinValue, float.MinValue));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts wait for another hippo logic.
        /// </summary>
        public void WaitForAnotherHippo()
        {
            // Makes both bodies static and switches off collision only on each body's first
            // geometry. Geometries added later would still collide.
            currentState = State.WaitingForAnotherHippo;
            body.IsStatic = true;
            body.Geometries[0].CollisionEnabled = false;
            birdHead.Body.IsStatic = true;
            birdHead.Body.Geometries[0].CollisionEnabled = false;
            
            // Records when the wait began; nothing in Update reads it.
            hippoCollisionTime = DateTime.Now;
        }

        #endregion

        #region Protected Methods

        protected override Body CreateBody()
        {
            // Builds the hull from a vector file, shifted by (73, 64). The same vertices feed both
            // the body and the geometry, so they always match.
            Vector2[] vertices = FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\Hippo.ai", new Vector2(73, 64), false);

            Body hippoBody = BodyFactory.Instance.CreatePolygonBody(vertices, 10000);
            // Gravity is off, so the hippo moves only through the emerge, torque and submerge
            // forces applied in Update.
            hippoBody.IgnoreGravity = true;
            // The very high drag keeps the hippo from spinning while it emerges. Emerging lowers
            // it to 100 to allow the turn, and GetMe restores it.
            hippoBody.RotationalDragCoefficient = DEFAULT_DRAG_COEFFICIENT;

            Geom hippoGeometry = GeomFactory.Instance.CreatePolygonGeom(hippoBody, vertices, 10);
            // Category Cat2 with CollidesWith Cat2 means this geometry is tested only against
            // other Cat2 geometries.
            hippoGeometry.CollisionCategories = FarseerGames.FarseerPhysics.Enums.CollisionCategories.Cat2;
            hippoGeometry.CollidesWith = FarseerGames.FarseerPhysics.Enums.CollisionCategories.Cat2;
            hippoGeometry.Collision += new Geom.CollisionEventHandler(OnGeometryCollision);

            return hippoBody;
        }

        /// <summary>
        /// Returning false makes Farseer drop the contact. The hippo therefore pushes only the
        /// PlayerBird whose Head is this hippo's birdHead; scenery with no owner and other birds
        /// pass through.
        /// </summary>
        private bool OnGeometryCollision(Geom geometry1, Geom geometry2, ContactList contactList)
        {
            SceneObject sceneObject = sceneManager.GetBodyOwner(geometry2.Body);
            if (sceneObject == null)
            {
                return false;
            }

            if (sceneObject is PlayerBird && ((PlayerBird)sceneObject).Head == birdHead)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draw logic.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch</param>
        /// <param name="currentScreenLayer">Current render screen layer</param>
        /// <param name="gameTime">The game time</param>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            base.Draw(spriteBatch, currentScreenLayer, gameTime);

            if (currentScreenLayer == ScreenLayer.Front)
            {
                // Draws the front half over the same transform as the back sprite: position,
                // rotation, scale and flip. It is shifted by the screen offset unless the object
                // is fixed, at layer depth 1.
                spriteBatch.Draw(sceneManager.TextureCache["HippoFront"], Globals.ToIntVector(body.Position + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)), null, tintColor, body.Rotation, textureOrigin, body.Scale, spriteEffects, 1);
            }
        }

        /// <summary>
        /// Update logic.
        /// </summary>
        /// <param name="gameTime">The game time</param>
        public override void Update(GameTime gameTime)
        {
            switch (currentState)
            {
                case State.Emerging:
                    // Negative Y points up on screen. The force is applied again on every update
                    // until the height check passes.
                    body.ApplyForce(new Vector2(0, -EMERGING_FORCE));
                    // The stop height is initialPositionY − 100, which is 20 units above the
                    // head's Y when GetMe ran.
                    if (body.Position.Y < initialPositionY + FINAL_POSITION_DIFF_Y)
                    {
                        // Zeroing the velocity halts the rise. The low drag then lets the torque
                        // below actually turn the body.
                        body.LinearVelocity = Vector2.Zero;
                        body.RotationalDragCoefficient = 100;
                        currentState = State.Rotating;
                    }
                    break;
                case State.Rotating:
                    // Rotation 0 is treated as facing straight up (−π/2). With the body at
                    // rotation 0.3, for example, currentAngle = 0.3 − 1.571 ≈ −1.271.
                    float currentAngle = body.Rotation - (float)(Math.PI / 2);

                    // The turn counts as done within 0.15 rad of the target. Comparing wrapped
                    // angles keeps values that differ by 2π equal.
                    if (MathHelper.Distance(MathHelper.WrapAngle(currentAngle), MathHelper.WrapAngle(angle)) < 0.15f)
                    {
                        body.AngularVelocity = 0;
                        throwingStartTime = DateTime.Now;
                        // Example: a direction of length 1000 gives a force of length 50000, which
                        // is under the cap and is used as is. Length 1200 would give 60000, which
                        // is rescaled to 55000 along the same direction.
                        Vector2 throwForce = direction * THROW_FORCE;

                        if (throwForce.Length() > MAX_THROW_FORCE)
                        {
                            throwForce.Normalize();
                            throwForce *= MAX_THROW_FORCE;
                        }

                        birdHead.Body.ApplyForce(throwForce);
                        currentState = State.Throwing;
                    }
                    else
                    {
                        // The torque sign comes from comparing the two wrapped values directly. A
                        // full torque is applied every update until the angle falls inside the
                        // tolerance.
                        if (MathHelper.WrapAngle(angle) < MathHelper.WrapAngle(currentAngle))
                        {
                            body.ApplyTorque(-ROTATION_TORQUE);
                        }
                        else
                        {
                            body.ApplyTorque(ROTATION_TORQUE);
                        }
                    }
                    break;
                case State.Throwing:
                    // Measured in wall-clock time from DateTime.Now, not game time, so a paused or
                    // slowed game does not stretch this 200 ms window.
                    if ((DateTime.Now - throwingStartTime).TotalMilliseconds >= THROWING_TIME)
                    {
                        // Hands the head back to its normal state before the hippo sinks.
                        birdHead.CurrentState = BirdHead.State.Normal;
                        // Re-bases the height so the sink distance is measured from where throwing
                        // ended.
                        initialPositionY = body.Position.Y;
                        currentState = State.Submerging;
                    }
                    break;
                case State.Submerging:
                    // Pushes down with the same force used to emerge, until the body is 200 units
                    // below where throwing ended.
                    body.ApplyForce(new Vector2(0, EMERGING_FORCE));
                    if (body.Position.Y > initialPositionY + FINAL_POSITION_SUBMERGING_DIFF_Y)
                    {
                        currentState = State.Inactive;
                    }
                    break;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts get me logic.
        /// </summary>
        public void GetMe()
        {
            // Subscribers run before any state is changed. They still see the hippo's old state
            // and position.
            if (OnGrab != null)
            {
                OnGrab();
            }

            currentState = State.Emerging;
            // Resets the spin, speed and drag, so a hippo that was mid-action or submerging starts
            // cleanly.
            body.RotationalDragCoefficient = DEFAULT_DRAG_COEFFICIENT;
            body.Rotation = 0;
            body.LinearVelocity = Vector2.Zero;
            body.AngularVelocity = 0;
            // 80 units below the head, since positive Y is down. Emerging stops 100 above this
            // point.
            initialPositionY = birdHead.Position.Y + INITIAL_POSITION_DIFF_Y;
            body.Position = new Vector2(birdHead.Position.X, initialPositionY);

            Vector2 birdHeadPosition = birdHead.Position;
            Block block = ((BennuSceneManager)sceneManager).GetNearestBlock(ref birdHeadPosition, out distance);

            if (block != null)
            {
                // The random offset for each axis is Next(300) − 150, which falls in [−150, 149].
                // This scatters the aim around the block's position.
                direction = block.Position - birdHead.Position + new Vector2(ProjectGlobals.GlobalSettings.Instance.Random.Next(DIRECTION_RANDOM_VALUE) - DIRECTION_RANDOM_VALUE / 2f,
                                                                             ProjectGlobals.GlobalSettings.Instance.Random.Next(DIRECTION_RANDOM_VALUE) - DIRECTION_RANDOM_VALUE / 2f);
            }
            else
            {
                // With no block, the hippo aims straight up with length 500. That gives angle −90°
                // and a throw force of 25000.
                direction = new Vector2(0, -500);
            }

            angle = (float)Math.Atan2(direction.Y, direction.X);
            // Only upward throws between −130° and −40° are allowed. For example, a block at (300,
            // −100) relative to the head gives atan2 ≈ −18.4°, which is clamped to −40°.
            angle = MathHelper.Clamp(angle, MathHelper.ToRadians(-130), MathHelper.ToRadians(-40));
            float directionLength = direction.Length();
            // Keeps the original length but points along the clamped angle. For the example above,
            // length ≈ 316 becomes ≈ (242, −203).
            direction.X = directionLength * (float)Math.Cos(angle);
            direction.Y = directionLength * (float)Math.Sin(angle);

            // Because of the clamp, this reduces to angle ≥ −90°. Angles to the left of straight
            // up flip the sprites horizontally.
            pointRight = angle >= -(float)(Math.PI / 2) && angle <= (float)(Math.PI / 2);
            spriteEffects = pointRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Clears all subscribers so handlers do not keep references to a disposed hippo.
            OnGrab = null;
        }

        #endregion
    }
}
