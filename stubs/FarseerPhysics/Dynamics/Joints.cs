// Stand-in for Farseer Physics: revolute and angle limit joints, solved with impulses.
using System;
using Microsoft.Xna.Framework;
using ProjectGlobals;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    public abstract class Joint
    {
        private bool isDisposed;

        public event NoArgsEvent OnDispose;

        /// <summary>Setting it back to false lets a pooled joint be used again.</summary>
        public bool IsDisposed
        {
            get { return isDisposed; }
            set { isDisposed = value; }
        }

        public void Dispose()
        {
            if (isDisposed)
                return;
            isDisposed = true;
            if (OnDispose != null)
                OnDispose();
        }

        internal bool IsActive(Body body1, Body body2)
        {
            return !isDisposed && body1 != null && body2 != null && body1.Enabled && body2.Enabled;
        }

        internal abstract void Initialize();
        internal abstract void PreStep(float dt);
        internal abstract void Solve();

        /// <summary>Called after the step; a joint pulled apart too far breaks.</summary>
        internal virtual void CheckBreak()
        {
        }
    }

    /// <summary>Pins two bodies together at an anchor point, around which they may turn.</summary>
    public class RevoluteJoint : Joint
    {
        // Softness is measured at this step length, so that sub-steps do not stiffen a soft joint.
        private const float SoftnessStep = 1 / 60f;

        private Vector2 localAnchor1, localAnchor2;
        private Vector2 r1, r2, bias, accumulatedImpulse;
        private Matrix effectiveMass;
        private float error, softness, lastDt;

        public RevoluteJoint()
        {
            BiasFactor = 0.2f;
            Breakpoint = float.MaxValue;
        }

        public RevoluteJoint(Body body1, Body body2, Vector2 anchor)
            : this()
        {
            Body1 = body1;
            Body2 = body2;
            Anchor = anchor;
            Initialize();
        }

        public Body Body1 { get; set; }
        public Body Body2 { get; set; }
        /// <summary>The pin in world coordinates, taken in when the joint is added to the simulator.</summary>
        public Vector2 Anchor { get; set; }
        public float BiasFactor { get; set; }
        /// <summary>Lets the pin stretch: the larger, the softer.</summary>
        public float Softness { get; set; }
        /// <summary>The distance between the two pin ends at which the joint breaks.</summary>
        public float Breakpoint { get; set; }

        internal override void Initialize()
        {
            if (Body1 == null || Body2 == null)
                return;
            localAnchor1 = Body1.GetLocalPosition(Anchor);
            localAnchor2 = Body2.GetLocalPosition(Anchor);
            accumulatedImpulse = Vector2.Zero;
            lastDt = 0;
        }

        internal override void PreStep(float dt)
        {
            if (!IsActive(Body1, Body2))
                return;
            r1 = Vector2.Transform(localAnchor1, Matrix.CreateRotationZ(Body1.Rotation));
            r2 = Vector2.Transform(localAnchor2, Matrix.CreateRotationZ(Body2.Rotation));

            float im1 = Body1.InverseMass, im2 = Body2.InverseMass;
            float ii1 = Body1.InverseMomentOfInertia, ii2 = Body2.InverseMomentOfInertia;
            softness = Softness * (SoftnessStep / dt) * (SoftnessStep / dt);
            float k11 = im1 + im2 + ii1 * r1.Y * r1.Y + ii2 * r2.Y * r2.Y + softness;
            float k12 = -ii1 * r1.X * r1.Y - ii2 * r2.X * r2.Y;
            float k22 = im1 + im2 + ii1 * r1.X * r1.X + ii2 * r2.X * r2.X + softness;
            float det = k11 * k22 - k12 * k12;
            det = det == 0 ? 0 : 1 / det;
            effectiveMass = Matrix.Identity;
            effectiveMass.M11 = det * k22;
            effectiveMass.M12 = effectiveMass.M21 = -det * k12;
            effectiveMass.M22 = det * k11;

            Vector2 difference = Body2.Position + r2 - Body1.Position - r1;
            error = difference.Length();
            bias = -BiasFactor / dt * difference;

            // Start from the last step's impulse, so that a chain holds its load without sagging.
            if (lastDt > 0)
                accumulatedImpulse *= dt / lastDt;
            lastDt = dt;
            Body1.ApplyImpulse(-accumulatedImpulse, r1);
            Body2.ApplyImpulse(accumulatedImpulse, r2);
        }

        internal override void Solve()
        {
            if (!IsActive(Body1, Body2))
                return;
            Vector2 velocity = Body2.GetVelocityAt(r2) - Body1.GetVelocityAt(r1);
            Vector2 impulse = Vector2.Transform(bias - velocity - softness * accumulatedImpulse, effectiveMass);
            Body1.ApplyImpulse(-impulse, r1);
            Body2.ApplyImpulse(impulse, r2);
            accumulatedImpulse += impulse;
        }

        internal override void CheckBreak()
        {
            if (!IsDisposed && error > Breakpoint)
                Dispose();
        }
    }

    /// <summary>Keeps the angle of body2 relative to body1 between two limits (radians).</summary>
    public class AngleLimitJoint : Joint
    {
        private const float LimitBiasFactor = 0.2f;

        private Body body1, body2;
        private float effectiveMass, bias, accumulatedImpulse;
        // 1 below the lower limit, -1 above the upper one, 2 when the limits are one angle, 0 within.
        private int side;

        public AngleLimitJoint(Body body1, Body body2, float lowerLimit, float upperLimit)
        {
            this.body1 = body1;
            this.body2 = body2;
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
        }

        public float LowerLimit { get; set; }
        public float UpperLimit { get; set; }

        internal override void Initialize()
        {
        }

        internal override void PreStep(float dt)
        {
            side = 0;
            if (!IsActive(body1, body2))
                return;
            float angle = body2.TotalRotation - body1.TotalRotation;
            float inverse = body1.InverseMomentOfInertia + body2.InverseMomentOfInertia;
            if (inverse == 0)
                return;
            if (LowerLimit >= UpperLimit)
                side = 2;
            else if (angle <= LowerLimit)
                side = 1;
            else if (angle >= UpperLimit)
                side = -1;
            effectiveMass = 1 / inverse;
            bias = -LimitBiasFactor / dt * (angle - (side < 0 ? UpperLimit : LowerLimit));
            accumulatedImpulse = 0;
        }

        internal override void Solve()
        {
            if (side == 0 || !IsActive(body1, body2))
                return;
            float impulse = effectiveMass * (bias - (body2.AngularVelocity - body1.AngularVelocity));
            // Push back towards the range only, unless the range is a single angle.
            float total = accumulatedImpulse + impulse;
            if (side == 1)
                total = Math.Max(total, 0);
            else if (side == -1)
                total = Math.Min(total, 0);
            impulse = total - accumulatedImpulse;
            accumulatedImpulse = total;
            body1.AngularVelocity -= impulse * body1.InverseMomentOfInertia;
            body2.AngularVelocity += impulse * body2.InverseMomentOfInertia;
        }
    }
}
