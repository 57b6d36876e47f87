// Stand-in for Farseer Physics: the simulator that steps bodies, finds contacts and solves them with joints.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;

namespace FarseerGames.FarseerPhysics
{
    public class PhysicsSimulator
    {
        #region Constants
        // Each update is cut into sub-steps no longer than this: a frame of the game's 60 a second is one step,
        // as the depths the game reads in its contacts (a bird crushed under the frog) are measured on...
        private const float MaxSubStepTime = 1 / 60f;
        // ...and short enough that no body moves further than this many pixels in one.
        private const float MaxSubStepTravel = 16;
        private const int MaxSubSteps = 16;
        // Slower approaches do not bounce, so that resting bodies stay at rest.
        private const float RestitutionThreshold = 30;
        // Resting bodies are left this deep in each other at least, so that their contacts persist.
        private const float MinRestingDepth = 0.5f;
        #endregion

        #region Fields
        private Vector2 gravity;
        private int sceneWidth;
        private int sceneHeight;
        private List<Body> bodyList = new List<Body>();
        private List<Geom> geomList = new List<Geom>();
        private List<Joint> jointList = new List<Joint>();
        private List<Controller> controllerList = new List<Controller>();
        private List<ContactConstraint> constraints = new List<ContactConstraint>();
        // Whether each touching pair answered its collision callbacks with a response, this update.
        private Dictionary<(Geom, Geom), bool> responses = new Dictionary<(Geom, Geom), bool>();
        // The last step's impulse (normal, friction) of each contact, to start the next step from.
        private Dictionary<(Geom, Geom, int), Vector2> lastImpulses = new Dictionary<(Geom, Geom, int), Vector2>();
        private float lastDt;
        #endregion

        public PhysicsSimulator(Vector2 gravity, int sceneWidth, int sceneHeight)
        {
            this.gravity = gravity;
            this.sceneWidth = sceneWidth;
            this.sceneHeight = sceneHeight;
            AllowedPenetration = 0.1f;
            BiasFactor = 0.4f;
            Iterations = 10;
        }

        #region Properties
        /// <summary>Penetration in pixels that is left alone (never less than half a pixel, so that resting contacts persist).</summary>
        public float AllowedPenetration { get; set; }
        /// <summary>The share of a penetration that is pushed out in one step.</summary>
        public float BiasFactor { get; set; }
        public int Iterations { get; set; }

        public Vector2 Gravity
        {
            get { return gravity; }
        }

        public int SceneWidth
        {
            get { return sceneWidth; }
        }

        public int SceneHeight
        {
            get { return sceneHeight; }
        }

        public List<Body> BodyList
        {
            get { return bodyList; }
        }
        #endregion

        #region Adding and removing
        /// <summary>Adds the body with its geometries; adding it again does nothing.</summary>
        public void Add(Body body)
        {
            if (body.simulator == this)
                return;
            body.simulator = this;
            bodyList.Add(body);
            foreach (Geom geom in body.Geometries)
                Add(geom);
        }

        internal void Add(Geom geom)
        {
            if (geom.simulator == this)
                return;
            geom.simulator = this;
            geomList.Add(geom);
        }

        /// <summary>Adds the joint and fixes its anchor on both bodies where they are now.</summary>
        public void Add(Joint joint)
        {
            if (!jointList.Contains(joint))
                jointList.Add(joint);
            joint.Initialize();
        }

        public void Add(Controller controller)
        {
            if (!controllerList.Contains(controller))
                controllerList.Add(controller);
        }

        public void Remove(Body body)
        {
            if (body == null || body.simulator != this)
                return;
            body.simulator = null;
            bodyList.Remove(body);
            foreach (Geom geom in body.Geometries)
            {
                geom.simulator = null;
                geomList.Remove(geom);
            }
        }

        public void Remove(Joint joint)
        {
            jointList.Remove(joint);
        }

        public void Remove(Controller controller)
        {
            controllerList.Remove(controller);
        }
        #endregion

        #region Queries
        /// <summary>The first geometry containing the point, whether or not its collisions are enabled.</summary>
        public Geom Collide(ref Vector2 point)
        {
            foreach (Geom geom in geomList)
            {
                if (geom.ContainsWorldPoint(point))
                    return geom;
            }
            return null;
        }
        #endregion

        #region Stepping
        public void Update(float dt)
        {
            if (dt <= 0)
                return;
            responses.Clear();
            jointList.RemoveAll(joint => joint.IsDisposed);

            // Enough sub-steps that a fast body cannot pass through a thin one or sink deep into it.
            float fastest = 0;
            foreach (Body body in bodyList)
            {
                if (!body.IsStatic && body.Enabled)
                    fastest = Math.Max(fastest, (body.LinearVelocity + (body.force * body.InverseMass + gravity) * dt).Length());
            }
            // This stub cuts one update into 1 to 16 equal sub-steps (for example, dt = 1/30 with
            // slow bodies gives two steps of 1/60), unlike Farseer, whose Update advances the
            // whole dt as a single step.
            int steps = (int)Math.Ceiling(Math.Max(dt / MaxSubStepTime, fastest * dt / MaxSubStepTravel));
            steps = Math.Min(Math.Max(steps, 1), MaxSubSteps);

            for (int i = 0; i < steps; i++)
                Step(dt / steps);

            foreach (Body body in bodyList)
                body.ClearForces();
        }

        private void Step(float dt)
        {
            foreach (Controller controller in controllerList.ToArray())
                controller.Update(dt);
            Body[] bodies = bodyList.ToArray();
            foreach (Body body in bodies)
                body.IntegrateVelocity(gravity, dt);

            FindContacts(dt);

            Joint[] joints = jointList.ToArray();
            foreach (Joint joint in joints)
                joint.PreStep(dt);
            for (int i = 0; i < Iterations; i++)
            {
                foreach (ContactConstraint constraint in constraints)
                    constraint.Solve(BiasFactor / dt, Math.Max(AllowedPenetration, MinRestingDepth));
                foreach (Joint joint in joints)
                    joint.Solve();
            }

            lastImpulses.Clear();
            foreach (ContactConstraint constraint in constraints)
                lastImpulses[constraint.Key] = constraint.Impulse;
            lastDt = dt;

            foreach (Body body in bodies)
                body.IntegratePosition(dt);

            // A broken joint may take others out of the simulator as it is disposed.
            foreach (Joint joint in joints)
            {
                if (jointList.Contains(joint))
                    joint.CheckBreak();
            }
        }

        private void FindContacts(float dt)
        {
            constraints.Clear();
            // Sweep along x: only geometries whose extents overlap there are tested further.
            Geom[] geoms = geomList.ToArray();
            Array.Sort(geoms, (a, b) => a.min.X.CompareTo(b.min.X));
            for (int i = 0; i < geoms.Length; i++)
            {
                for (int j = i + 1; j < geoms.Length && geoms[j].min.X <= geoms[i].max.X; j++)
                {
                    Geom geom1 = geoms[i], geom2 = geoms[j];
                    if (geom1.id > geom2.id)
                    {
                        geom1 = geoms[j];
                        geom2 = geoms[i];
                    }
                    if (!CanCollide(geom1, geom2) || !geom1.BoundsOverlap(geom2))
                        continue;

                    ContactList contacts = new ContactList();
                    geom1.FindContacts(geom2, false, contacts);
                    geom2.FindContacts(geom1, true, contacts);
                    if (contacts.Count == 0 || !Respond(geom1, geom2, contacts))
                        continue;

                    // A callback may have taken either geometry out of the simulator.
                    if (geom1.CollisionResponseEnabled && geom2.CollisionResponseEnabled &&
                        geom1.simulator == this && geom2.simulator == this)
                    {
                        foreach (Contact contact in contacts)
                        {
                            Vector2 impulse;
                            if (lastImpulses.TryGetValue((geom1, geom2, contact.Id), out impulse))
                                impulse *= dt / lastDt;
                            constraints.Add(new ContactConstraint(geom1, geom2, contact, impulse));
                        }
                    }
                }
            }
        }

        private bool CanCollide(Geom geom1, Geom geom2)
        {
            Body body1 = geom1.Body, body2 = geom2.Body;
            return geom1.simulator == this && geom2.simulator == this && body1 != body2 &&
                geom1.CollisionEnabled && geom2.CollisionEnabled && body1.Enabled && body2.Enabled &&
                !(body1.IsStatic && body2.IsStatic) &&
                (geom1.CollisionGroup == 0 || geom1.CollisionGroup != geom2.CollisionGroup) &&
                ((geom1.CollisionCategories & geom2.CollidesWith) != CollisionCategories.None ||
                 (geom2.CollisionCategories & geom1.CollidesWith) != CollisionCategories.None);
        }

        /// <summary>
        /// Runs both geometries' Collision callbacks once per update while they touch;
        /// a false answer cancels the response for the whole update.
        /// </summary>
        private bool Respond(Geom geom1, Geom geom2, ContactList contacts)
        {
            bool respond;
            if (responses.TryGetValue((geom1, geom2), out respond))
                return respond;
            respond = true;
            if (geom1.Collision != null)
                respond = geom1.Collision(geom1, geom2, contacts);
            if (respond && geom2.Collision != null)
                respond = geom2.Collision(geom2, geom1, contacts);
            responses[(geom1, geom2)] = respond;
            return respond;
        }
        #endregion

        /// <summary>
        /// One contact solved with impulses: the normal impulse stops the approach (with restitution),
        /// friction acts along the surface, and a separate push moves penetrating bodies apart.
        /// </summary>
        private class ContactConstraint
        {
            public readonly (Geom, Geom, int) Key;
            private Body body1, body2;
            private Vector2 r1, r2, normal, tangent;
            private float depth, friction, targetVelocity, massNormal, massTangent;
            private float normalImpulse, tangentImpulse, pushImpulse;

            public ContactConstraint(Geom geom1, Geom geom2, Contact contact, Vector2 startImpulse)
            {
                Key = (geom1, geom2, contact.Id);
                body1 = geom1.Body;
                body2 = geom2.Body;
                normal = contact.Normal;
                tangent = new Vector2(-normal.Y, normal.X);
                depth = -contact.Separation;
                r1 = contact.Position - body1.Position;
                r2 = contact.Position - body2.Position;
                friction = (float)Math.Sqrt(geom1.FrictionCoefficient * geom2.FrictionCoefficient);
                massNormal = EffectiveMass(normal);
                massTangent = EffectiveMass(tangent);

                float approach = Vector2.Dot(body2.GetVelocityAt(r2) - body1.GetVelocityAt(r1), normal);
                float restitution = (geom1.RestitutionCoefficient + geom2.RestitutionCoefficient) / 2;
                targetVelocity = approach < -RestitutionThreshold ? -restitution * approach : 0;

                normalImpulse = startImpulse.X;
                tangentImpulse = MathHelper.Clamp(startImpulse.Y, -friction * normalImpulse, friction * normalImpulse);
                Apply(normalImpulse * normal + tangentImpulse * tangent);
            }

            public Vector2 Impulse
            {
                get { return new Vector2(normalImpulse, tangentImpulse); }
            }

            private float EffectiveMass(Vector2 direction)
            {
                float cross1 = VertexHelper.Cross(r1, direction), cross2 = VertexHelper.Cross(r2, direction);
                float inverse = body1.InverseMass + body2.InverseMass +
                    body1.InverseMomentOfInertia * cross1 * cross1 + body2.InverseMomentOfInertia * cross2 * cross2;
                return inverse == 0 ? 0 : 1 / inverse;
            }

            public void Solve(float pushRate, float allowedPenetration)
            {
                Vector2 velocity = body2.GetVelocityAt(r2) - body1.GetVelocityAt(r1);
                float total = Math.Max(normalImpulse + massNormal * (targetVelocity - Vector2.Dot(velocity, normal)), 0);
                Apply((total - normalImpulse) * normal);
                normalImpulse = total;

                velocity = body2.GetVelocityAt(r2) - body1.GetVelocityAt(r1);
                float limit = friction * normalImpulse;
                total = MathHelper.Clamp(tangentImpulse - massTangent * Vector2.Dot(velocity, tangent), -limit, limit);
                Apply((total - tangentImpulse) * tangent);
                tangentImpulse = total;

                Vector2 pushVelocity = body2.GetBiasVelocityAt(r2) - body1.GetBiasVelocityAt(r1);
                float wanted = pushRate * Math.Max(depth - allowedPenetration, 0);
                total = Math.Max(pushImpulse + massNormal * (wanted - Vector2.Dot(pushVelocity, normal)), 0);
                body1.ApplyBiasImpulse(-(total - pushImpulse) * normal, r1);
                body2.ApplyBiasImpulse((total - pushImpulse) * normal, r2);
                pushImpulse = total;
            }

            private void Apply(Vector2 impulse)
            {
                body1.ApplyImpulse(-impulse, r1);
                body2.ApplyImpulse(impulse, r2);
            }
        }
    }
}
