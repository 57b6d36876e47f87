// Stand-in for Farseer Physics: controllers that push bodies every step, such as a spring to a fixed point.
using System;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    public abstract class Controller
    {
        internal abstract void Update(float dt);
    }

    /// <summary>A damped spring between a point on a body and a point in the world.</summary>
    public class FixedLinearSpring : Controller
    {
        private Body body;
        private Vector2 bodyAttachPoint;
        private float dampingConstant;

        public FixedLinearSpring(Body body, Vector2 bodyAttachPoint, Vector2 worldAttachPoint, float springConstant, float dampingConstant)
        {
            this.body = body;
            this.bodyAttachPoint = bodyAttachPoint;
            this.dampingConstant = dampingConstant;
            WorldAttachPoint = worldAttachPoint;
            SpringConstant = springConstant;
            // Rest length starts at 0 in this stub, so the spring pulls the attach point right
            // onto the world point, unlike Farseer, which sets it to the starting distance between
            // the two points.
            RestLength = 0;
        }

        public Vector2 WorldAttachPoint { get; set; }
        public float RestLength { get; set; }
        public float SpringConstant { get; set; }

        internal override void Update(float dt)
        {
            if (body.IsStatic || !body.Enabled)
                return;
            Vector2 r = Vector2.Transform(bodyAttachPoint, Matrix.CreateRotationZ(body.Rotation));
            Vector2 difference = WorldAttachPoint - (body.Position + r);
            float length = difference.Length();
            if (length == 0)
                return;
            Vector2 direction = difference / length;
            float closingSpeed = Vector2.Dot(body.GetVelocityAt(r), direction);
            Vector2 force = (SpringConstant * (length - RestLength) - dampingConstant * closingSpeed) * direction;
            body.ApplyImpulse(force * dt, r);
        }
    }

    public class ControllerFactory
    {
        private static ControllerFactory instance = new ControllerFactory();

        private ControllerFactory()
        {
        }

        public static ControllerFactory Instance
        {
            get { return instance; }
        }

        public FixedLinearSpring CreateFixedLinearSpring(PhysicsSimulator physicsSimulator, Body body, Vector2 bodyAttachPoint,
            Vector2 worldAttachPoint, float springConstant, float dampingConstant)
        {
            FixedLinearSpring spring = new FixedLinearSpring(body, bodyAttachPoint, worldAttachPoint, springConstant, dampingConstant);
            physicsSimulator.Add(spring);
            return spring;
        }
    }
}
