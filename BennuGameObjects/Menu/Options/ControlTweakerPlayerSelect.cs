/*
 * Base for a selectable gizmo in the control-tweaking menu. Each instance owns a gravity-free
 * circular physics body that holds its position. Subclasses drive the extend/retract animation
 * through CurrentState and r. AddToScene and RemoveFromScene put that body into the simulator and
 * take it out again.
 */
using System.Collections.Generic;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Graphics;
using BennuGameObjects;
using FarseerGames.FarseerXNAGame;

namespace BennuGameObjects.Menu.Options
{
    public abstract class ControlTweakerPlayerSelect : SceneObject
    {
        public ControlTweakerPlayerSelect(SceneManager sceneManager, Vector2 ownerPosition)
            : base(sceneManager)
        {
            this.ownerPosition = ownerPosition;

            // Radius-50 circle body. Its position is the object's Position, so moving the object
            // moves the body.
            SelectionBody = BodyFactory.Instance.CreateCircleBody(sceneManager.PhysicsSimulator, 50, 100);
            SelectionBody.IgnoreGravity = true;

            // Collision is disabled on the geometry, so the body never pushes other bodies or gets
            // pushed by them.
            Geom selectionGeom = GeomFactory.Instance.CreateCircleGeom(sceneManager.PhysicsSimulator, SelectionBody, 50, 32);
            selectionGeom.CollisionEnabled = false;
        }

        /// <summary>
        /// The animation cycle runs Retracted to Extending to Extended, and Retracting leads back
        /// to Retracted. Subclasses advance the transitional states.
        /// </summary>
        public enum State
        {
            Extended,
            Extending,
            Retracting,
            Retracted
        }

        public State CurrentState;

        public Body SelectionBody;
        protected Vector2 ownerPosition;
        protected Vector2 origin;
        /// <summary>
        /// Amount r changes per Update call while the gizmo is extending or retracting.
        /// </summary>
        protected float GIZMO_SPEED = 0.7F;
        /// <summary>
        /// Distance the gizmo currently sits out from its anchor; subclasses clamp it and move it.
        /// </summary>
        protected float r;

        public override Vector2 Position
        {
            get { return SelectionBody.Position; }
            set { SelectionBody.Position = value; }
        }

        public virtual void AddToScene()
        {
            sceneManager.PhysicsSimulator.Add(SelectionBody);
        }

        public virtual void RemoveFromScene()
        {
            sceneManager.PhysicsSimulator.Remove(SelectionBody);
        }

        /// <summary>
        /// Maps a physics body back to this object. It returns this only for its own selection body
        /// and null for any other body.
        /// </summary>
        public override SceneObject ContainsBody(Body body)
        {
            if (body == SelectionBody)
            {
                return this;
            }

            return null;
        }
    }
}
