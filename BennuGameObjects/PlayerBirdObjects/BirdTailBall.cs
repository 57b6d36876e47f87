/*
 * Physics body for a ball on the bird's tail. A small rectangular body and geometry are created
 * disabled and parked far outside the scene, and they collide only with category 1. Attach turns
 * the body on at a given point with cleared dynamics and low drag. Detach raises drag and, in
 * co-op, switches off collision. Position and Rotation read through the body, and Draw renders
 * nothing.
 */
using System;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BennuGameObjects.PlayerBirdObjects
{
    public class BirdTailBall : SceneObject
    {
        Body body;
        public Body Body
        {
            get { return body; }
        }

        /// <summary>
        /// While attached, Rotation is the stored value alone; once detached, it is the body's
        /// rotation plus the stored value.
        /// </summary>
        float rotation;
        public override float Rotation
        {
            get
            {
                if(attached) return rotation;
                else return body.Rotation + rotation;
            }
            set
            {
                rotation = value;
            }
        }

        public override Vector2 Position
        {
            get { return body.Position; }
            set { body.Position = value; }
        }

        bool attached;

        public BirdTailBall(SceneManager newSceneManager)
            : base(newSceneManager)
        {
            body = BodyFactory.Instance.CreateRectangleBody(6, 10, 0.07f);
            body.MomentOfInertia = 1.6f;
            body.LinearDragCoefficient = 0.0012f;
            body.RotationalDragCoefficient = 0.002f;
            body.Enabled = false;
            body.IsRemovable = false;
            // Int32.MinValue coordinates keep the disabled body far from anything in the level.
            body.Position = new Vector2(Int32.MinValue, Int32.MinValue);

            // Farseer does not collide geometries that share a nonzero CollisionGroup, so tail
            // balls in group 3 ignore one another.
            Geom circleGeom = GeomFactory.Instance.CreateRectangleGeom(body, 6, 10);
            circleGeom.CollisionGroup = 3;
            circleGeom.CollisionCategories = CollisionCategories.Cat3;
            circleGeom.CollidesWith = CollisionCategories.Cat1;

            sceneManager.PhysicsSimulator.Add(body);
            attached = false;
        }

        /// <summary>
        /// Clears leftover velocity, restores the low drag that Detach raised and turns collision
        /// back on in case Detach switched it off.
        /// </summary>
        public void Attach(ref Vector2 position)
        {
            body.Enabled = true;
            body.Geometries[0].CollisionEnabled = true;
            body.ResetDynamics();
            body.LinearDragCoefficient = 0.0012f;
            body.RotationalDragCoefficient = 0.002f;
            body.Position = position;
            attached = true;
        }

        public void Detach()
        {
            body.LinearDragCoefficient = 0.1f;
            attached = false;
            // Keeps Rotation unchanged at the moment of detaching: stored 0.3 with a body at 1.0
            // becomes -0.7, and the getter gives 1.0 + -0.7 = 0.3.
            rotation -= body.Rotation;
            if (Data.GameData.GameplayMode == Data.GameplayMode.CoOp)
            {
                body.Geometries[0].CollisionEnabled = false;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, Microsoft.Xna.Framework.GameTime gameTime)
        {
        }
    }
}
