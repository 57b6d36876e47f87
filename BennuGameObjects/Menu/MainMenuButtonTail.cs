/*
 * Builds and draws a rope that hangs a menu button head from whatever collidable geometry lies
 * straight above it. Create walks upward from the head in fixed steps, placing a small circle body
 * at each free point, then pins the top to a static hook body where the walk hit something and
 * links head, rope bodies and hook with a chain of revolute joints. Draw renders one stretched
 * rope sprite per joint still present, Destroy and DestroyRandomJoint break the chain, and the
 * force helpers push the rope bodies. The index layout of the joints list built by Create is what
 * Draw and DestroyRandomJoint rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BennuGameObjects.Menu;
using FarseerGames.FarseerPhysics.Collisions;
using ProjectGlobals;

namespace BennuGameObjects.Menu
{
    public class MainMenuButtonTail : SceneObject
    {
        /// <summary>
        /// Spacing between rope points when Create lays them out, and the rest length Draw scales
        /// the rope texture against.
        /// </summary>
        private const float POINT_DISTANCE = 20f;
        /// <summary>
        /// Length that CalculateForceDirectionVector scales its result to.
        /// </summary>
        private const float DIRECTION_FORCE_APPLIED = 550f;

        /// <summary>
        /// Rope bodies in order from the one nearest the head upward.
        /// </summary>
        private List<Body> bodies;
        /// <summary>
        /// Null until Create links the rope; after that it holds bodies.Count + 1 joints: index 0
        /// joins the head to bodies[0], index i + 1 joins bodies[i] to bodies[i + 1], and the last
        /// joins the top body to hookBody.
        /// </summary>
        private List<RevoluteJoint> joints;
        private MainMenuButtonHead buttonHead;
        /// <summary>
        /// Static anchor placed where the upward walk in Create hit another object's geometry.
        /// </summary>
        private Body hookBody;
        private Body lowerHookBody;
        private Vector2 textureOrigin;
        private Vector2 previousConnectedPosition;
        private Rectangle sourceRectangle;
        /// <summary>
        /// True only between a Create that linked the rope and the next Destroy.
        /// </summary>
        private bool hasPoints;

        /// <summary>
        /// Reads and writes go straight to the button head; setting it does not move the rope
        /// bodies.
        /// </summary>
        public override Vector2 Position
        {
            get { return buttonHead.Position; }
            set { buttonHead.Position = value; }
        }
        public bool HasPoints
        {
            get { return hasPoints; }
        }
        public List<Body> Bodies
        {
            get { return bodies; }
            set { bodies = value; }
        }
        public List<RevoluteJoint> Joints
        {
            get { return joints; }
            set { joints = value; }
        }

        public MainMenuButtonTail(SceneManager newSceneManager, MainMenuButtonHead newButtonHead)
            : base(newSceneManager)
        {
            buttonHead = newButtonHead;
            textureOrigin = new Vector2(sceneManager.TextureCache["MainMenuButtonRope"].Width / 2f, sceneManager.TextureCache["MainMenuButtonRope"].Height / 2f);
            // Height starts at zero and is rewritten for each segment in Draw; width stays the
            // full texture width.
            sourceRectangle = new Rectangle(0, 0, sceneManager.TextureCache["MainMenuButtonRope"].Width, 0);
            bodies = new List<Body>();
            joints = null;
            hookBody = null;
            hasPoints = false;
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            if (currentScreenLayer != ScreenLayer.Front)
                return;

            // Joints is null before Create and after Destroy, so nothing is drawn then; a null
            // entry is a joint broken by DestroyRandomJoint, and its segment is skipped.
            if (joints != null)
            {
                Vector2 vecToNext;
                float height;

                if(joints[0] != null)
                {
                    vecToNext = buttonHead.Body.Position - bodies[0].Position;
                    // The head link spans the head radius plus one spacing, so at exactly that
                    // distance the texture is drawn 2.8 times its height; e.g. radius 30 and
                    // distance 50 give 2.8 * 50 / 50 = 2.8.
                    height = 2.8f * vecToNext.Length() / (buttonHead.Radius + POINT_DISTANCE);
                    sourceRectangle.Height = (int)(sceneManager.TextureCache["MainMenuButtonRope"].Height * height);
                    vecToNext.Normalize();
                    // Each sprite is centred between the two bodies in screen space and turned by
                    // the segment angle plus 90 degrees, so the texture's vertical axis runs along
                    // the rope.
                    spriteBatch.Draw(sceneManager.TextureCache["MainMenuButtonRope"], (buttonHead.Body.Position + bodies[0].Position) / 2f - sceneManager.ScreenOffset,
                        sourceRectangle, Color.White, (float)Math.Atan2(vecToNext.Y, vecToNext.X) + MathHelper.ToRadians(90), textureOrigin, 1f, SpriteEffects.None, 0.8f);
                }
                for (int i = 0; i < bodies.Count - 1; i++)
                {
                    if (joints[i + 1] != null)
                    {
                        vecToNext = bodies[i].Position - bodies[i + 1].Position;
                        // At the rest spacing of 20 this gives 20 / 20 + 0.15 = 1.15 texture
                        // heights.
                        height = vecToNext.Length() / POINT_DISTANCE + 0.15f;
                        sourceRectangle.Height = (int)(sceneManager.TextureCache["MainMenuButtonRope"].Height * height);
                        spriteBatch.Draw(sceneManager.TextureCache["MainMenuButtonRope"], (bodies[i].Position + bodies[i + 1].Position) / 2f - sceneManager.ScreenOffset,
                            sourceRectangle, Color.White, (float)Math.Atan2(vecToNext.Y, vecToNext.X) + MathHelper.ToRadians(90), textureOrigin, 1f, SpriteEffects.None, 0.9f);
                    }
                }
                if (joints[joints.Count - 1] != null)
                {
                    vecToNext = bodies[bodies.Count - 1].Position - hookBody.Position;
                    // The top segment uses plain length over spacing, with no padding.
                    height = vecToNext.Length() / POINT_DISTANCE;
                    sourceRectangle.Height = (int)(sceneManager.TextureCache["MainMenuButtonRope"].Height * height);
                    spriteBatch.Draw(sceneManager.TextureCache["MainMenuButtonRope"], (bodies[bodies.Count - 1].Position + hookBody.Position) / 2f - sceneManager.ScreenOffset,
                        sourceRectangle, Color.White, (float)Math.Atan2(vecToNext.Y, vecToNext.X) + MathHelper.ToRadians(90), textureOrigin, 1f, SpriteEffects.None, 0);
                }
            }
        }

        /* + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + +
         * +++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++ +
         * + + + + + + + + + + + + + + + + + + + INITIALISATION + + + + + + + + + +
         * +++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++ +
         * + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + + +
         */
        Body CreateRopeBody(Vector2 position)
        {
            // Circle of radius 1.4 and mass 0.07; the moment of inertia is then set to 2.
            Body ropeBody = BodyFactory.Instance.CreateCircleBody(1.4f, 0.07f);
            ropeBody.Position = position;
            ropeBody.MomentOfInertia = 2f;
            Geom newRopeGeom = GeomFactory.Instance.CreateCircleGeom(sceneManager.PhysicsSimulator, ropeBody, 1.4f, 32);
            sceneManager.PhysicsSimulator.Add(ropeBody);

            return ropeBody;
        }
        RevoluteJoint InitializeJoint(Body body1, Body body2, Vector2 anchor)
        {
            // Every joint gets bias 0.13 and softness 0.8 and is appended to joints, so joints
            // must already be a list, and call order fixes each joint's index.
            RevoluteJoint newJoint = new RevoluteJoint(body1, body2, anchor);
            newJoint.BiasFactor = 0.13f;
            newJoint.Softness = 0.8f;
            joints.Add(newJoint);
            sceneManager.PhysicsSimulator.Add(newJoint);
            return newJoint;
        }
        public void Create()
        {
            // Tearing down the old joints and taking every old body out of the simulator lets
            // Create be called again to rebuild the rope from the head's current position.
            Destroy(false);
            while (bodies.Count > 0)
            {
                sceneManager.PhysicsSimulator.Remove(bodies[0]);
                bodies.RemoveAt(0);
            }

            Body tempBody;
            Geom collisionGeom = null;
            Feature feature;
            Vector2 upVector = new Vector2(0, -1);
            Vector2 collisionPoint;
            Vector2 localCoordinatePoint;

            // Walks straight up from just above the head in steps of POINT_DISTANCE until Y drops
            // below 0 or a collidable geometry is hit; e.g. a head at y 400 with radius 30 probes
            // y 350, 330, 310 and so on. Rope bodies of any tail, this one included, and geometry
            // with collision disabled don't stop the walk.
            for (collisionPoint = buttonHead.Body.Position + upVector * (buttonHead.Radius + POINT_DISTANCE);
                collisionPoint.Y >= 0;
                collisionPoint += upVector * POINT_DISTANCE)
            {
                collisionGeom = sceneManager.PhysicsSimulator.Collide(ref collisionPoint);
                if (collisionGeom != null && collisionGeom.CollisionEnabled
                    && !(sceneManager.GetBodyOwner(collisionGeom.Body) is MainMenuButtonTail))
                    break;

                tempBody = CreateRopeBody(collisionPoint);
                bodies.Add(tempBody);
            }

            // Gives up, leaving joints null and hasPoints false, when the last probe found no
            // geometry, when no rope point was placed, or when it found only a rope body.
            if (collisionGeom == null || bodies.Count == 0 || sceneManager.GetBodyOwner(collisionGeom.Body) is MainMenuButtonTail)
                return;

            Body connectedBody = collisionGeom.Body;
            previousConnectedPosition = connectedBody.Position;
            SceneObject connectedSceneObject = sceneManager.GetBodyOwner(connectedBody);

            // The hook is static, so the rope's top end stays fixed.
            hookBody = BodyFactory.Instance.CreateRectangleBody(sceneManager.PhysicsSimulator, 0.1f, 0.1f, 0.1f);
            hookBody.IsStatic = true;
            // Each geometry of the hit body is tested at the probe point; a nonzero feature
            // position, rotated by the body's rotation and added to its position, gives the hook's
            // world point, and the last such geometry wins.
            foreach (Geom connectedGeom in connectedBody.Geometries)
            {
                connectedGeom.TransformToLocalCoordinates(ref collisionPoint, out localCoordinatePoint);
                connectedGeom.Intersect(ref localCoordinatePoint, out feature);
                if (feature.Position != Vector2.Zero)
                    hookBody.Position = connectedBody.Position + Vector2.Transform(feature.Position, Matrix.CreateRotationZ(connectedBody.Rotation));
            }

            // This order gives the layout Draw relies on: head link first, then each rope pair,
            // then the hook link, each anchored midway between the bodies it joins.
            joints = new List<RevoluteJoint>();

            InitializeJoint(buttonHead.Body, bodies[0], (buttonHead.Body.Position + bodies[0].Position) / 2);

            for (int i = 0; i < bodies.Count - 1; i++)
            {
                InitializeJoint(bodies[i], bodies[i + 1], (bodies[i].Position + bodies[i + 1].Position) / 2);
            }

            InitializeJoint(bodies[bodies.Count - 1], hookBody, (bodies[bodies.Count - 1].Position + hookBody.Position) / 2);

            hasPoints = true;
        }
        public void Destroy(bool applyForce)
        {
            // Restore linear drag coefficient and apply a force to bodies if we can.
            if (bodies != null)
            {
                // The bodies stay in the list and in the simulator; only the next Create removes
                // them. With applyForce, each body is pushed by twice its current velocity vector.
                for (int i = 0; i < bodies.Count; i++)
                {
                    bodies[i].LinearDragCoefficient = 0.00001f;
                    if (applyForce)
                        bodies[i].ApplyForce(bodies[i].LinearVelocity * 2f);
                }
            }
            // Get rid of joints.
            if (joints != null)
            {
                foreach (Joint currentJoint in joints)
                {
                    if (currentJoint != null)
                        currentJoint.Dispose();
                }
                // With joints null, Draw stops drawing and later DestroyRandomJoint calls do
                // nothing.
                joints = null;
            }

            hasPoints = false;
        }
        public void DestroyRandomJoint()
        {
            if (joints != null)
            {
                // If any joint is already null or disposed the method returns at once, so at most
                // one joint of a rope is broken this way.
                foreach (Joint checkedJoint in joints)
                {
                    if (checkedJoint == null || checkedJoint.IsDisposed)
                        return;
                }

                // Generate random index.
                int randomIndex = GlobalSettings.Instance.Random.Next(joints.Count - 1);
                // The slot is set to null rather than removed, so the other joints keep the
                // indices Draw expects.
                RevoluteJoint disposedJoint = joints[randomIndex];
                // Reset value.
                joints[randomIndex] = null;
                // Destroy joint.
                disposedJoint.Dispose();
            }
        }

        public Vector2 CalculateForceDirectionVector(bool clockwise)
        {
            // The sum telescopes: head to bodies[0] plus each step upward equals the vector from
            // the head to the top rope body; at least one rope body must exist.
            Vector2 forceVector = bodies[0].Position - buttonHead.Body.Position;
            for(int i = 0; i < bodies.Count - 1; i++)
            {
                forceVector += bodies[i + 1].Position - bodies[i].Position;
            }

            float forceVectorLength = forceVector.Length();
            // Scaled to length 550 and then turned 90 degrees one way or the other; e.g. a head at
            // (0,100) and a top body at (0,0) give (0,-550), which a -90 degree turn makes
            // (-550,0).
            forceVector *= DIRECTION_FORCE_APPLIED / forceVectorLength;

            float rotation;
            if (clockwise)
                rotation = -90;
            else
                rotation = 90;

            return Vector2.Transform(forceVector, Matrix.CreateRotationZ(MathHelper.ToRadians(rotation)));
        }
        public void ApplyDirectionalForce(Vector2 directionVector)
        {
            // The nearest body gets 82 percent and each later one 85 percent of the one before, so
            // the push fades up the rope; a force of 550 gives about 451, 383 and 326.
            directionVector *= 0.82f;
            for (int i = 0; i < bodies.Count; i++)
            {
                bodies[i].ApplyForce(directionVector);
                directionVector *= 0.85f;
            }
        }

        /// <summary>
        /// Only rope bodies match; the head and the hook return null.
        /// </summary>
        public override SceneObject ContainsBody(Body body)
        {
            foreach (Body containedBody in bodies)
            {
                if (containedBody == body)
                    return this;
            }

            return null;
        }

        /// <summary>
        /// Pins the head to a static point at y 1600 with the joint anchor at y 1550; the joint is
        /// appended to joints, so a Create that linked the rope must come first.
        /// </summary>
        public void AttachToBottom()
        {
            Body attachmentBody = BodyFactory.Instance.CreateRectangleBody(0.1f, 0.1f, 0.1f);
            attachmentBody.Position = new Vector2(buttonHead.Body.Position.X, 1600);
            attachmentBody.IsStatic = true;
            Geom attachmentGeom = GeomFactory.Instance.CreateRectangleGeom(attachmentBody, 0.1f, 0.1f);
            attachmentGeom.CollisionEnabled = false;
            RevoluteJoint attachmentJoint = new RevoluteJoint(buttonHead.Body, attachmentBody, new Vector2(buttonHead.Body.Position.X, 1550));
            joints.Add(attachmentJoint);
            sceneManager.PhysicsSimulator.Add(attachmentJoint);
        }
        public void DetachFromBottom()
        {
            // Remove extra hook.
            if(lowerHookBody != null)
            {
                sceneManager.PhysicsSimulator.Remove(lowerHookBody);
                lowerHookBody = null;
            }
            // This expects the bottom joint to still be the last entry, as AttachToBottom leaves
            // it; the disposed joint stays in the list.
            RevoluteJoint attachmentJoint = joints[joints.Count - 1];
            attachmentJoint.Dispose();
        }

        /// <summary>
        /// The same force goes to every rope body, unlike the tapered push of
        /// ApplyDirectionalForce.
        /// </summary>
        public void ApplyForce(Vector2 direction)
        {
            foreach(Body body in bodies)
            {
                body.ApplyForce(direction);
            }
        }
        public void SetSoftness(float softness)
        {
            // Every entry in the list changes, the hook link and any bottom joint included; joints
            // must be non-null.
            foreach(RevoluteJoint joint in joints)
            {
                joint.Softness = softness;
            }
        }
    }
}
