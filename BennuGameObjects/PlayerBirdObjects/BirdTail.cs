/*
 * Extends a chain from a bird's head and ties it to whatever it reaches. Create steps a probe one
 * pixel at a time along the head's facing direction, takes a ball from a pool every ten steps, and
 * on reaching an attachable body joins head, balls and body with joints from a second pool. A miss
 * returns the balls to their pool, and Destroy returns both balls and joints. Update runs Destroy
 * once the connected body leaves the physics simulator, and so does any pooled joint's OnDispose
 * event. Draw renders attached links in alternating textures and pooled balls with a translucent
 * tint.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;

using BennuGameObjects.Scene;
using BennuGameObjects.Scene.Colors;

namespace BennuGameObjects.PlayerBirdObjects
{
    public class BirdTail : SceneObject
    {
        /// <summary>
        /// Created while joints hold the chain to a body; Destroyed otherwise, including before the
        /// first Create.
        /// </summary>
        public enum State 
        { 
            Created,
            Destroyed
        }

        /// <summary>
        /// Create drops a ball whenever its step counter is a multiple of this, so balls sit about
        /// ten pixels apart. Draw also uses it as the offset of the first link behind the first
        /// ball.
        /// </summary>
        public const float POINT_DISTANCE = 10f;
        /// <summary>
        /// Used as the Breakpoint of each ball-to-ball joint in Create; the head link and the end
        /// link get none.
        /// </summary>
        public const float MAX_POINT_DISTANCE = 75f;
        /// <summary>
        /// Create stops once the probe is this far from the head. The probe starts 49 pixels out
        /// and moves one pixel per step, so it runs at most steps 0 to 250 and drops balls at 0,
        /// 10, ..., 250. That gives at most 26 balls and 27 joints, within the pools of 30 and 31.
        /// </summary>
        public const float MAX_TOTAL_LENGTH = 300f;
        /// <summary>
        /// Length that CalculateForceDirectionVector scales its result to before rotating it.
        /// </summary>
        public const float DIRECTION_FORCE_APPLIED = 230f;
        /// <summary>
        /// Distance from the head centre at which the probe, and so the first ball, starts.
        /// </summary>
        public const float FIRST_BALL_DISTANCE = 49f;
        /// <summary>
        /// Number of balls built up front in the constructor; the joint pool holds one more.
        /// </summary>
        public const int BODY_CACHE_SIZE = 30;

        /// <summary>
        /// Balls currently in the chain, ordered from the head outward. Create fills it, and a miss
        /// or Destroy empties it back into ballCache.
        /// </summary>
        List<BirdTailBall> balls;
        /// <summary>
        /// Pool of unattached balls. Create dequeues from it, and Draw still renders these wherever
        /// they lie.
        /// </summary>
        Queue<BirdTailBall> ballCache;

        /// <summary>
        /// Joints the current chain added to the simulator, one more than the ball count. Destroy
        /// removes them all and returns them to jointCache.
        /// </summary>
        List<RevoluteJoint> joints;
        Queue<RevoluteJoint> jointCache;

        BirdHead birdHead;

        /// <summary>
        /// Body the chain end is joined to, or null when no chain holds. Update and Draw test it to
        /// decide whether a chain exists.
        /// </summary>
        Body connectedBody;
        SceneObject connectedSceneObject;
        /// <summary>
        /// World point one pixel past where the probe stopped. It is set on every Create, but Draw
        /// uses it as the far end only while connectedBody is set.
        /// </summary>
        Vector2 connectedPos;

        /// <summary>
        /// Centre of the index-1 chain texture, used as the rotation origin for every link sprite.
        /// </summary>
        Vector2 textureOrigin;
        Color dettachedChainColor;

        /// <summary>
        /// Starts as Destroyed. Create sets Created only after all joints are made, and Destroy
        /// resets it.
        /// </summary>
        private State state;
        /// <summary>
        /// Counts Create calls that found nothing to attach to; this class only ever increments it.
        /// </summary>
        private int missedGrabs;

        #region Properties
        /// <summary>
        /// Reads and writes go straight to the head, so the tail has no position of its own.
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return birdHead.Position;
            }
            set
            {
                birdHead.Position = value;
            }
        }

        public State CurrentState
        {
            get
            {
                return state;
            }
        }

        public int MissedGrabs
        {
            get
            {
                return missedGrabs;
            }
        }

        public List<BirdTailBall> Balls
        {
            get
            {
                return balls;
            }
        }

        public Body ConnectedBody
        {
            get
            {
                return connectedBody;
            }
        }

        public SceneObject ConnectedSceneObject
        {
            get
            {
                return connectedSceneObject;
            }
        }

        public Vector2 ConnectedPos
        {
            get
            {
                return connectedPos;
            }
        }
        #endregion

        /// <summary>
        /// The head's Id must already name chain textures in the texture cache, since the origin is
        /// read here from BirdTailChain&lt;Id&gt;1.
        /// </summary>
        public BirdTail(SceneManager newSceneManager, BirdHead newBirdHead)
            : base(newSceneManager)
        {
            birdHead = newBirdHead;

            balls = new List<BirdTailBall>(BODY_CACHE_SIZE);

            ballCache = new Queue<BirdTailBall>();
            // Fills the ball pool once; these objects are reused by every later chain.
            for (int i = 0; i < BODY_CACHE_SIZE; i++)
            {
                ballCache.Enqueue(new BirdTailBall(sceneManager));
            }

            joints = new List<RevoluteJoint>(BODY_CACHE_SIZE + 1);

            jointCache = new Queue<RevoluteJoint>();

            // One for the bird's head, one for each ball and one for the chain link
            for (int i = 0; i < BODY_CACHE_SIZE + 1; i++)
            {
                // When any pooled joint raises OnDispose, Destroy runs and releases the whole
                // chain.
                RevoluteJoint joint = new RevoluteJoint();

                // Attach the bird tail dispose method to the joint
                joint.OnDispose += new ProjectGlobals.NoArgsEvent(Destroy);
                jointCache.Enqueue(joint);
            }            

            connectedSceneObject = null;
            connectedBody = null;

            state = State.Destroyed;
            missedGrabs = 0;

            // Preparing sprite batch draw values
            textureOrigin = new Vector2(sceneManager.TextureCache[("BirdTailChain" + birdHead.Id + "1")].Width, sceneManager.TextureCache[("BirdTailChain" + birdHead.Id + "1")].Height) / 2;
            // An alpha of 192 makes loose pooled balls draw translucent.
            dettachedChainColor = new Color(218, 192, 192, 192);
        }

        #region Content loading and unloading
        /// <summary>
        /// Loads the two link textures for head Ids 0 and 1 under keys
        /// BirdTailChain&lt;Id&gt;&lt;index&gt;, skipping any key already cached.
        /// </summary>
        protected override void PreloadTextures(Dictionary<string, Texture2D> textureCache)
        {
            base.PreloadTextures(textureCache);

            if (!textureCache.ContainsKey("BirdTailChain01"))
            {
                textureCache["BirdTailChain01"] = Globals.ContentManager.Load<Texture2D>(@"Content\Textures\Chain01");
            }

            if (!textureCache.ContainsKey("BirdTailChain02"))
            {
                textureCache["BirdTailChain02"] = Globals.ContentManager.Load<Texture2D>(@"Content\Textures\Chain02");
            }

            if (!textureCache.ContainsKey("BirdTailChain11"))
            {
                textureCache["BirdTailChain11"] = Globals.ContentManager.Load<Texture2D>(@"Content\Textures\Chain11");
            }

            if (!textureCache.ContainsKey("BirdTailChain12"))
            {
                textureCache["BirdTailChain12"] = Globals.ContentManager.Load<Texture2D>(@"Content\Textures\Chain12");
            }
        }
        #endregion

        #region Update and draw routines
        /// <summary>
        /// Rotations are recomputed every frame from neighbouring positions, and each link is drawn
        /// at its ball with the screen offset subtracted.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            Vector2 direction;

            // Drawing the chain
            if (balls.Count > 0)
            {
                // First ball
                direction = balls[0].Position - birdHead.Position;
                // Normalised so the first link is drawn exactly POINT_DISTANCE back from the first
                // ball, toward the head.
                direction.Normalize();
                balls[0].Rotation = (float)Math.Atan2(direction.Y, direction.X) + MathHelper.ToRadians(90f);

                // Drawing first link
                DrawChainLink(spriteBatch, 2, balls[0].Position - direction * POINT_DISTANCE - sceneManager.ScreenOffset, Color.White, balls[0].Rotation);

                // Draws every ball but the last, alternating textures 1 and 2 by index. The last
                // ball is drawn only while attached, with the texture continuing the pattern: with
                // 3 balls, indices 0, 1 and 2 get textures 1, 2 and 1.
                for (int i = 0; i < balls.Count - 1; i++)
                {
                    direction = balls[i + 1].Position - balls[i].Position;
                    // 90 degrees is the sprite inclination angle
                    balls[i].Rotation = (float)Math.Atan2(direction.Y, direction.X) + MathHelper.ToRadians(90f);

                    DrawChainLink(spriteBatch, (i % 2 == 0) ? 1 : 2, balls[i].Position - sceneManager.ScreenOffset, Color.White, balls[i].Rotation);
                }

                if (connectedBody != null)
                {
                    direction = connectedPos - balls[balls.Count - 1].Position;
                    // 90 degrees is the sprite inclination angle
                    balls[balls.Count - 1].Rotation = (float)Math.Atan2(direction.Y, direction.X) + MathHelper.ToRadians(90f);

                    // Drawing link to the last point
                    DrawChainLink(spriteBatch, (balls.Count % 2 == 0) ? 2 : 1, balls[balls.Count - 1].Position - sceneManager.ScreenOffset, Color.White, balls[balls.Count - 1].Rotation);
                }
            }
            else if (connectedBody != null)
            {
                // With no balls, a single link is drawn 15 pixels (1.5 × POINT_DISTANCE) short of
                // the anchor, on the head-to-anchor line.
                direction = connectedPos - birdHead.Position;
                direction.Normalize();

                DrawChainLink(spriteBatch, 1, connectedPos - direction * POINT_DISTANCE * 1.5f - sceneManager.ScreenOffset, Color.White, (float)Math.Atan2(direction.Y, direction.X) + MathHelper.ToRadians(90f));
            }
            
            // Drawing balls dettached from the chain
            foreach (BirdTailBall ball in ballCache)
            {
                // Every pooled ball is drawn, including ones never attached, using its own stored
                // rotation.
                DrawChainLink(spriteBatch, 1, ball.Position - sceneManager.ScreenOffset, dettachedChainColor, ball.Rotation);
            }
        }

        /// <summary>
        /// Picks BirdTailChain&lt;head Id&gt;&lt;textureIndex&gt; from the cache and draws it about
        /// textureOrigin at unit scale.
        /// </summary>
        private void DrawChainLink(SpriteBatch spriteBatch, int textureIndex, Vector2 position, Color color, float rotation)
        {
            spriteBatch.Draw(sceneManager.TextureCache[("BirdTailChain" + birdHead.Id + textureIndex)],
                             position,
                             null,
                             color,
                             rotation,
                             textureOrigin,
                             1f,
                             SpriteEffects.None,
                             0f);
        }

        /// <summary>
        /// True once the connected body is no longer in the simulator's body list while the chain
        /// is Created.
        /// </summary>
        private bool RopeShouldBeDestroyed()
        {
            return !sceneManager.PhysicsSimulator.BodyList.Contains(connectedBody) && (state == State.Created);
        }

        /// <summary>
        /// Takes a joint from the pool, binds it to the two bodies at the anchor with a fixed bias
        /// and softness, records it and adds it to the simulator. Queue.Dequeue throws if the pool
        /// is empty, so a chain can use at most BODY_CACHE_SIZE + 1 joints.
        /// </summary>
        private RevoluteJoint InitializeJoint(Body body1, Body body2, Vector2 anchor)
        {
            RevoluteJoint joint = jointCache.Dequeue();

            joint.Body1 = body1;
            joint.Body2 = body2;
            joint.Anchor = anchor;
            joint.BiasFactor = 0.26f;
            joint.Softness = 0.5f;

            // Joints recycled through Destroy may still carry IsDisposed, so the flag is cleared
            // before reuse.
            if (joint.IsDisposed)
                joint.IsDisposed = false;

            joints.Add(joint);

            sceneManager.PhysicsSimulator.Add(joint);

            return joint;
        }

        /// <summary>
        /// Converts the probe point into each geometry's local frame and asks for the intersecting
        /// feature. A non-zero feature position is rotated by the body's rotation and offset by its
        /// position to give a world anchor. The last geometry with a feature wins, and Vector2.Zero
        /// comes back when none has one. The local connectedPos hides the field of the same name,
        /// so the field is untouched.
        /// </summary>
        private Vector2 CalculateLastAnchorPosition(Body collidedBody, ref Vector2 positionVector)
        {
            Vector2 relativePositionVector;
            Vector2 connectedPos = Vector2.Zero;

            Feature feature;

            foreach (Geom geometry in collidedBody.Geometries)
            {
                geometry.TransformToLocalCoordinates(ref positionVector, out relativePositionVector);
                geometry.Intersect(ref relativePositionVector, out feature);

                if (feature.Position != Vector2.Zero)
                {
                    // We have a feature
                    connectedPos = collidedBody.Position +
                        Vector2.Transform(feature.Position,
                                          Matrix.CreateRotationZ(collidedBody.Rotation));
                }
            }

            return connectedPos;
        }

        /// <summary>
        /// Probes outward until a geometry stops it, until it passes the scene's right or bottom
        /// edge by 50 pixels, or until it reaches MAX_TOTAL_LENGTH, dropping pooled balls on the
        /// way. It then either releases the balls as a miss, or joins head, balls and hit body with
        /// joints and sets the state to Created.
        /// </summary>
        public void Create()
        {
            SceneObject collidedSceneObject;
            BirdTailBall ball;
            Geom collidedGeom = null;
            RevoluteJoint lastJoint;
            Vector2 positionVector;
            Vector2 startPositionVector;
            Vector2 anchorVector;
            Vector2 currentVector;
            Vector2 direction;
            float traveledDistance;
            int posCounter;
            float chainAngle;

            // Finding bird's facing Direction
            chainAngle = birdHead.Rotation + MathHelper.ToRadians(90);
            // The head's rotation plus 90 degrees gives the facing direction, matching the
            // 90-degree sprite offset used in Draw.
            direction = new Vector2((float)Math.Cos(chainAngle), (float)Math.Sin(chainAngle));
            direction.Normalize();
            collidedSceneObject = null;

            // This is used to store the colliding geometry returned by the CollisionSystem class
            collidedGeom = null;

            // Position vector
            positionVector = new Vector2(birdHead.Position.X + direction.X * FIRST_BALL_DISTANCE, birdHead.Position.Y + direction.Y * FIRST_BALL_DISTANCE);
            // Distance is measured from the head centre, so the probe begins FIRST_BALL_DISTANCE
            // along.
            startPositionVector = birdHead.Position;

            traveledDistance = 0;
            posCounter = 0;

            // Moving the chain until a collision occurs
            while ((positionVector.X < sceneManager.PhysicsSimulator.SceneWidth + 50) &&
                   (positionVector.Y < sceneManager.PhysicsSimulator.SceneHeight + 50) &&
                   (traveledDistance < MAX_TOTAL_LENGTH))
            {
                // collidedGeom is overwritten on each step, so after the loop it holds only the
                // result for the last probed point.
                collidedGeom = sceneManager.PhysicsSimulator.Collide(ref positionVector);

                // Geometries with collision disabled are passed through like empty space.
                if (collidedGeom != null && collidedGeom.CollisionEnabled)
                {
                    collidedSceneObject = sceneManager.GetBodyOwner(collidedGeom.Body);

                    if (collidedSceneObject is ColorDispenser)
                    {
                        // The chain goes on through the dispenser's top
                        if (collidedGeom != ((ColorDispenser)collidedSceneObject).Top.Body.Geometries[0])
                        {
                            // Bird cannot grab dispensers
                            break;
                        }
                    }
                    else if (!(collidedSceneObject is BirdTail))
                    {
                        // The chain goes on through a tail and stops at anything else
                        break;
                    }
                }

                // posCounter is compared as a float against 10, so balls fall at steps 0, 10, 20
                // and so on.
                if ((posCounter % POINT_DISTANCE) == 0)
                {
                    // Attaching a ball to the chain every 'n' frames
                    ball = ballCache.Dequeue();
                    ball.Attach(ref positionVector);
                    balls.Add(ball);
                }

                // Moving to next pixel
                positionVector.X += direction.X * 1f;
                positionVector.Y += direction.Y * 1f;

                // This is the straight-line distance from the head; with a unit direction it
                // equals 49 plus the steps taken.
                Vector2.Distance(ref positionVector, ref startPositionVector, out traveledDistance);
                posCounter++;
            }

            connectedPos = new Vector2(positionVector.X + direction.X * 1f, positionVector.Y + direction.Y * 1f);
            anchorVector = Vector2.Zero;

            // A miss is an empty last step, a body with no owner, another tail, or an owner whose
            // Attachable is false. Reaching the length limit over empty space is therefore a miss
            // too.
            if (collidedGeom == null || collidedSceneObject == null || collidedSceneObject is BirdTail ||
                !collidedSceneObject.Attachable)
            {
                // Chain could not find any suitable position to attach to...          
                missedGrabs++;

                // Dettaching the balls
                if (balls.Count > 0)
                {
                    // Direction from the bird head to the end of the chain
                    currentVector = balls[balls.Count - 1].Position - birdHead.Position;
                    chainAngle = (float)Math.Atan2(currentVector.Y, currentVector.X) + MathHelper.ToRadians(90f);

                    foreach (BirdTailBall currentBall in balls)
                    {
                        currentBall.Detach();
                        ballCache.Enqueue(currentBall);
                        // Dettached balls keep the chain's direction
                        currentBall.Rotation = chainAngle;
                    }

                    this.balls.Clear();
                }

                // A stone that stopped the probe is told the exact contact point and the head
                // position, even though nothing is attached.
                if (collidedSceneObject is Stone)
                {
                    // Get the exact position where we touched the object
                    anchorVector = CalculateLastAnchorPosition(collidedGeom.Body, ref positionVector);

                    // Call OnBennuTouch
                    ((Stone)collidedSceneObject).OnBennuTouch(anchorVector, birdHead.Position);
                }

                return;
            }

            // We have found a place to attach the chain « yay »
            connectedBody = collidedGeom.Body;
            // The hit body is kept so that Update can watch for it leaving the simulator.
            connectedSceneObject = sceneManager.GetBodyOwner(connectedBody);

            if (anchorVector == Vector2.Zero)
            {
                // Get the exact position where we touched the object
                anchorVector = CalculateLastAnchorPosition(connectedBody, ref positionVector);
            }

            // With less than two balls the head is joined to the body directly or through one ball
            if (balls.Count < 2)         
            {
                // Finding new bird's facing Direction
                currentVector = birdHead.Position - anchorVector;
                // Unit vector from the anchor toward the head; a single ball, if there is one, is
                // placed half a pixel off the anchor along it.
                currentVector.Normalize();

                // Attaching the ends between the bird's head and the first / last segment of the chain
                // We substract 0.5 of the currentVector to avoid inconsistencies
                if (balls.Count > 0)
                {
                    balls[0].Position = anchorVector + currentVector * 0.5f;

                    // Each joint anchor is the midpoint of the two points it links. For example, a
                    // head at (0, 0) and a ball at (0, 40) give an anchor at (0, 20).
                    InitializeJoint(birdHead.Body, balls[0].Body, (birdHead.Position + balls[0].Position) / 2f);
                    InitializeJoint(balls[0].Body, connectedBody, (balls[0].Position + anchorVector) / 2f);
                }
                else
                {
                    InitializeJoint(birdHead.Body, connectedBody, (birdHead.Position + anchorVector) / 2f);
                }
            }
            else
            {
                // We connect the bird's head with the first ball
                InitializeJoint(birdHead.Body, balls[0].Body, (birdHead.Position + balls[0].Position) / 2f);

                // Connecting the balls to each other
                for (int i = 0; i < balls.Count - 1; i++)
                {
                    // Only links between balls get a Breakpoint; the head link and the end link
                    // have none.
                    lastJoint = InitializeJoint(balls[i].Body, balls[i + 1].Body, (balls[i].Position + balls[i + 1].Position) / 2f);
                    lastJoint.Breakpoint = MAX_POINT_DISTANCE;
                }

                // We connect the last ball with the connected body's anchor
                InitializeJoint(balls[balls.Count - 1].Body, connectedBody, (balls[balls.Count - 1].Position + anchorVector) / 2f);
            }

            // Created is set last, and both RopeShouldBeDestroyed and Destroy act only in this
            // state.
            sceneManager.SoundManagerComponent.PlayFX("RopeAttach");
            state = State.Created;
        }

        /// <summary>
        /// Returns every attached ball and joint to its pool, removes the joints from the
        /// simulator, and clears connectedBody.
        /// </summary>
        public void Destroy()
        {
            // First checks if chain is already destroyed
            // This avoids infinite recursion
            if (state == State.Destroyed)
            {
                // Repeated calls, including those raised through a joint's OnDispose hook, do
                // nothing once the chain is down.
                return;
            }

            // Dettaching the balls
            for (int i = 0; i < balls.Count; i++)
            {
                balls[i].Detach();
                ballCache.Enqueue(balls[i]);
            }

            this.balls.Clear();

            // Destroying the revolute joint
            foreach (RevoluteJoint joint in joints)
            {
                sceneManager.PhysicsSimulator.Remove(joint);
                // The joint goes back to the pool for InitializeJoint to reuse, which clears any
                // IsDisposed flag it carries.
                jointCache.Enqueue(joint);
            }

            joints.Clear();

            // Dissociating the chain from the bird
            connectedBody = null;
            state = State.Destroyed;
        }

        /// <summary>
        /// Sums the gaps between consecutive balls, which telescopes to last ball minus first ball.
        /// It scales that to length DIRECTION_FORCE_APPLIED and turns it 85 degrees, negative for
        /// clockwise. For example, balls at (0, 0), (10, 0) and (30, 0) sum to (30, 0), with
        /// magnitude 30, which scales to (230, 0) before rotating by ±85°.
        /// </summary>
        public Vector2 CalculateForceDirectionVector(bool clockwise)
        {
            Vector2 forceDirectionAccumulator = Vector2.Zero;
            float forceDirectionMagnitude;

            for (int i = 0; i < balls.Count - 1; i++)
            {
                forceDirectionAccumulator.X += (balls[i + 1].Position.X - balls[i].Position.X);
                forceDirectionAccumulator.Y += (balls[i + 1].Position.Y - balls[i].Position.Y);
            }

            forceDirectionMagnitude = forceDirectionAccumulator.Length();

            // The segments could form a straight line...
            if (forceDirectionMagnitude == 0)
            {
                // A zero sum comes from fewer than two balls or from first and last balls that
                // coincide. The fallback uses head to first ball, or head to connected body when
                // there are no balls, which needs connectedBody set.
                if (balls.Count > 0)
                {
                    // Takes the distance from the head to the first point
                    Vector2 posVector = balls[0].Position - birdHead.Position;
                    forceDirectionAccumulator = posVector;
                    forceDirectionMagnitude = posVector.Length();                    
                }
                else
                {
                    forceDirectionAccumulator = connectedBody.Position - birdHead.Position;
                    forceDirectionMagnitude = (connectedBody.Position - birdHead.Position).Length();
                }
            }

            // We calculate the ratio between the forceDirectionMagnitude and DIRECTION_FORCE_APPLIEd
            forceDirectionAccumulator.X *= DIRECTION_FORCE_APPLIED / forceDirectionMagnitude;
            forceDirectionAccumulator.Y *= DIRECTION_FORCE_APPLIED / forceDirectionMagnitude;


            float angleRotation;

            if (clockwise)
            {
                angleRotation = -MathHelper.ToRadians(85f);
            }
            else
            {
                angleRotation = MathHelper.ToRadians(85f);                
            }

            // Finally, we perform a 85 degree transformation
            return Vector2.Transform(forceDirectionAccumulator, Matrix.CreateRotationZ(angleRotation));
        }

        /// <summary>
        /// Pushes the balls from the head outward with a force that shrinks along the chain: the
        /// input is scaled by 0.3, then by 0.4 per ball. For example, a length-230 input gives 69
        /// on the first ball, 27.6 on the second and 11.04 on the third. The caller's vector is a
        /// struct copy and stays unchanged.
        /// </summary>
        public void ApplyDirectionalForce(Vector2 directionVector)
        {
            // We scale the forces
            directionVector.X *= 0.3f;
            directionVector.Y *= 0.3f;

            foreach (BirdTailBall ball in balls)
            {
                ball.Body.ApplyForce(directionVector);

                // Propagate the forces from the head of the bird to the tail
                directionVector.X *= 0.4f;
                directionVector.Y *= 0.4f;
            }
        }
        #endregion

        #region Collision related methods
        /// <summary>
        /// Returns this for any ball body, attached or pooled, and null otherwise.
        /// </summary>
        public override SceneObject ContainsBody(Body body)
        {
            foreach (BirdTailBall tailBall in balls)
            {
                if (tailBall.Body == body)
                {
                    return this;
                }
            }

            foreach (BirdTailBall tailBall in ballCache)
            {
                if (tailBall.Body == body)
                {
                    return this;
                }
            }

            return null;
        }
        #endregion

        #region Update and draw routines
        /// <summary>
        /// Only the connected-body check runs here; the other route to Destroy is a joint's
        /// OnDispose.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (connectedBody != null && RopeShouldBeDestroyed())
            {
                // This encapsulates the connected scene object destruction behaviour
                Destroy();
            }
        }
        #endregion

        /// <summary>
        /// Disposes every ball, attached or pooled, and drops the pools. Afterwards balls and
        /// ballCache are null, so the tail cannot be used again.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            this.jointCache.Clear();
            this.joints.Clear();

            foreach (BirdTailBall ball in ballCache)
            {
                ball.Dispose();
            }

            ballCache = null;

            foreach (BirdTailBall ball in balls)
            {
                ball.Dispose();
            }

            balls = null;
        }
    }
}
