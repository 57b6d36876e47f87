using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// A scene object with a physics body, which the level editor can move, rotate and resize.
    /// </summary>
    public abstract class EditableSceneObject : SceneObject
    {
        protected Body body;

        protected EditableSceneObject(SceneManager newSceneManager)
            : base(newSceneManager)
        {
        }

        public Body Body
        {
            get { return body; }
        }

        public override Vector2 Position
        {
            // Position and Rotation go through the body, so FinalizeBody must have run first.
            get { return body.Position; }
            set { body.Position = value; }
        }

        public override float Rotation
        {
            get { return body.Rotation; }
            set { body.Rotation = value; }
        }

        /// <summary>
        /// The steps in which the editor moves the object.
        /// </summary>
        public virtual float GridSizeX
        {
            get { return 1; }
        }

        public virtual float GridSizeY
        {
            get { return 1; }
        }

        protected abstract Body CreateBody();

        /// <summary>
        /// Creates the body and adds it to the physics simulator.
        /// </summary>
        protected void FinalizeBody()
        {
            // The body is in the simulator afterwards; AddToScene is for putting it back after
            // RemoveFromScene.
            body = CreateBody();
            sceneManager.PhysicsSimulator.Add(body);
        }

        protected void FinalizeBody(Vector2 position)
        {
            body = CreateBody();
            // Placed before it joins the simulator.
            body.Position = position;
            sceneManager.PhysicsSimulator.Add(body);
        }

        public virtual void AddToScene()
        {
            sceneManager.PhysicsSimulator.Add(body);
        }

        public virtual void RemoveFromScene()
        {
            sceneManager.PhysicsSimulator.Remove(body);
        }

        public override SceneObject ContainsBody(Body otherBody)
        {
            return otherBody == body ? this : null;
        }

        public virtual void Translate(Vector2 translation)
        {
            // Goes through the virtual Position, so overrides of it apply.
            Position += translation;
        }

        /// <summary>
        /// Gives the object the next colour (editor).
        /// </summary>
        public virtual void RotateColor()
        {
        }

        public override void Rotate(float angleDegrees)
        {
            // Degrees to radians: 90 adds about 1.571.
            body.Rotation += MathHelper.ToRadians(angleDegrees);
        }

        public override void Resize(float percentage)
        {
            // Added, not multiplied: 0.1 twice adds 0.2.
            body.Scale += percentage;
        }

        public override void Dispose()
        {
            // Leaves the simulator before the base disposes.
            sceneManager.PhysicsSimulator.Remove(body);
            base.Dispose();
        }
    }
}
