// Stand-in for Farseer Physics: a rigid body that integrates force, torque, gravity and drag.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    public class Body
    {
        #region Fields
        private Vector2 position;
        private float rotation;
        private float totalRotation;
        private float mass;
        private float momentOfInertia;
        private List<Geom> geometries = new List<Geom>();

        internal Vector2 force;
        internal float torque;
        // Pseudo velocities that push penetrating bodies apart without adding energy.
        private Vector2 biasVelocity;
        private float biasAngularVelocity;
        internal PhysicsSimulator simulator;
        #endregion

        public Body(float mass, float momentOfInertia)
        {
            this.mass = mass;
            this.momentOfInertia = momentOfInertia;
            Scale = 1;
            Enabled = true;
            IsRemovable = true;
            LinearDragCoefficient = 0.001f;
            RotationalDragCoefficient = 0.001f;
        }

        #region Properties
        public Vector2 Position
        {
            get { return position; }
            set { position = value; UpdateGeometries(); }
        }

        /// <summary>The angle, kept in (0, 2pi].</summary>
        public float Rotation
        {
            get { return rotation; }
            set { totalRotation += value - rotation; rotation = Wrap(value); UpdateGeometries(); }
        }

        /// <summary>The angle counted without wrapping.</summary>
        public float TotalRotation
        {
            get { return totalRotation; }
        }

        public Vector2 LinearVelocity { get; set; }
        public float AngularVelocity { get; set; }

        public float MomentOfInertia
        {
            get { return momentOfInertia; }
            set { momentOfInertia = value; }
        }

        public float LinearDragCoefficient { get; set; }
        public float RotationalDragCoefficient { get; set; }
        public bool IsStatic { get; set; }
        public bool IgnoreGravity { get; set; }
        public bool Enabled { get; set; }
        public bool IsRemovable { get; set; }
        public float Scale { get; set; }

        public List<Geom> Geometries
        {
            get { return geometries; }
        }

        internal float InverseMass
        {
            get { return IsStatic || mass <= 0 ? 0 : 1 / mass; }
        }

        internal float InverseMomentOfInertia
        {
            get { return IsStatic || momentOfInertia <= 0 ? 0 : 1 / momentOfInertia; }
        }
        #endregion

        #region Public methods
        public void ApplyForce(Vector2 amount)
        {
            force += amount;
        }

        public void ApplyTorque(float amount)
        {
            torque += amount;
        }

        public void ResetDynamics()
        {
            LinearVelocity = Vector2.Zero;
            AngularVelocity = 0;
            force = Vector2.Zero;
            torque = 0;
            biasVelocity = Vector2.Zero;
            biasAngularVelocity = 0;
        }

        public Vector2 GetLocalPosition(Vector2 worldPosition)
        {
            return Vector2.Transform(worldPosition - position, Matrix.CreateRotationZ(-rotation));
        }
        #endregion

        #region Simulation
        /// <summary>Velocity of the body's material at a point given relative to its centre.</summary>
        internal Vector2 GetVelocityAt(Vector2 r)
        {
            return LinearVelocity + new Vector2(-AngularVelocity * r.Y, AngularVelocity * r.X);
        }

        internal Vector2 GetBiasVelocityAt(Vector2 r)
        {
            return biasVelocity + new Vector2(-biasAngularVelocity * r.Y, biasAngularVelocity * r.X);
        }

        internal void ApplyImpulse(Vector2 impulse, Vector2 r)
        {
            LinearVelocity += impulse * InverseMass;
            AngularVelocity += InverseMomentOfInertia * (r.X * impulse.Y - r.Y * impulse.X);
        }

        internal void ApplyBiasImpulse(Vector2 impulse, Vector2 r)
        {
            biasVelocity += impulse * InverseMass;
            biasAngularVelocity += InverseMomentOfInertia * (r.X * impulse.Y - r.Y * impulse.X);
        }

        /// <summary>Adds force, gravity and drag to the velocities; the drag is implicit so that any coefficient stays stable.</summary>
        internal void IntegrateVelocity(Vector2 gravity, float dt)
        {
            if (IsStatic || !Enabled)
                return;

            Vector2 acceleration = force * InverseMass;
            if (!IgnoreGravity)
                acceleration += gravity;
            // Drag here is implicit. With dt 0.1, coefficient 1, mass 1 and no acceleration, a
            // velocity of 10 becomes 10 / 1.1 ≈ 9.09, and it never flips sign however large the
            // coefficient. Farseer instead adds drag as a force against the velocity before
            // integrating.
            LinearVelocity = (LinearVelocity + acceleration * dt) / (1 + dt * LinearDragCoefficient * InverseMass);
            AngularVelocity = (AngularVelocity + torque * InverseMomentOfInertia * dt) /
                (1 + dt * RotationalDragCoefficient * InverseMomentOfInertia);
        }

        internal void IntegratePosition(float dt)
        {
            if (IsStatic || !Enabled)
                return;

            position += (LinearVelocity + biasVelocity) * dt;
            float change = (AngularVelocity + biasAngularVelocity) * dt;
            totalRotation += change;
            rotation = Wrap(rotation + change);
            biasVelocity = Vector2.Zero;
            biasAngularVelocity = 0;
            UpdateGeometries();
        }

        internal void ClearForces()
        {
            force = Vector2.Zero;
            torque = 0;
        }

        private static float Wrap(float angle)
        {
            if (angle > MathHelper.TwoPi || angle <= 0)
            {
                angle %= MathHelper.TwoPi;
                if (angle <= 0)
                    angle += MathHelper.TwoPi;
            }
            return angle;
        }

        private void UpdateGeometries()
        {
            for (int i = 0; i < geometries.Count; i++)
                geometries[i].UpdateWorldVertices();
        }
        #endregion
    }
}
