using System;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Xunit;

namespace Bennu.Tests
{
    public class PhysicsTests
    {
        private static PhysicsSimulator NewSimulator()
        {
            var simulator = new PhysicsSimulator(new Vector2(0, 500), 800, 1200);
            simulator.AllowedPenetration = 0.0001f;
            simulator.BiasFactor = .7f;
            simulator.Iterations = 10;
            return simulator;
        }

        private static Body AddBox(PhysicsSimulator simulator, float width, float height, Vector2 position, bool isStatic)
        {
            Body body = BodyFactory.Instance.CreateRectangleBody(simulator, width, height, 1);
            GeomFactory.Instance.CreateRectangleGeom(body, width, height);
            body.Position = position;
            body.IsStatic = isStatic;
            return body;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AFallingBoxRestsOnTheGroundUnlessItsCallbackCancelsTheCollision(bool respond)
        {
            PhysicsSimulator simulator = NewSimulator();
            Body ground = AddBox(simulator, 400, 40, new Vector2(400, 500), true);
            Body box = AddBox(simulator, 20, 20, new Vector2(400, 300), false);
            int calls = 0;
            box.Geometries[0].Collision += (geometry1, geometry2, contacts) =>
            {
                Assert.Same(ground, geometry2.Body);
                Assert.NotEmpty(contacts);
                calls++;
                return respond;
            };

            for (int frame = 0; frame < 180; frame++)
                simulator.Update(1 / 60f);

            if (respond)
            {
                Assert.InRange(box.Position.Y, 468, 471);
                Assert.InRange(box.LinearVelocity.Length(), 0, 5);
                Assert.InRange(calls, 128, 133); // the fall takes 49 updates, every one after it calls back
            }
            else
            {
                Assert.True(box.Position.Y > 1000);
                Assert.InRange(calls, 1, 10);
            }
        }

        [Fact]
        public void AFastBodyNeitherPassesThroughAThinOneNorSinksDeepIntoIt()
        {
            PhysicsSimulator simulator = NewSimulator();
            AddBox(simulator, 400, 10, new Vector2(400, 500), true);
            Body bird = AddBox(simulator, 30, 30, new Vector2(400, 400), false);
            bird.LinearVelocity = new Vector2(0, 2000);
            float deepest = 0;
            bird.Geometries[0].Collision += (geometry1, geometry2, contacts) =>
            {
                foreach (Contact contact in contacts)
                    deepest = Math.Min(deepest, contact.Separation);
                return true;
            };

            for (int frame = 0; frame < 60; frame++)
                simulator.Update(1 / 60f);

            Assert.True(bird.Position.Y < 500);
            Assert.InRange(deepest, -13, -0.01f);
        }

        [Fact]
        public void ARevoluteJointHoldsTwoBodiesUntilPulledPastItsBreakpoint()
        {
            PhysicsSimulator simulator = NewSimulator();
            Body hook = AddBox(simulator, 10, 10, new Vector2(400, 100), true);
            Body weight = AddBox(simulator, 10, 10, new Vector2(450, 100), false);
            RevoluteJoint joint = new RevoluteJoint();
            joint.Body1 = hook;
            joint.Body2 = weight;
            joint.Anchor = hook.Position;
            joint.Softness = 1;
            joint.Breakpoint = 20;
            int disposals = 0;
            joint.OnDispose += () => disposals++;
            simulator.Add(joint);

            // It swings down on its rope
            for (int frame = 0; frame < 120; frame++)
                simulator.Update(1 / 60f);
            Assert.InRange(Vector2.Distance(hook.Position, weight.Position), 48, 53);
            Assert.Equal(0, disposals);

            // A strong pull breaks it, and then the weight falls free
            for (int frame = 0; frame < 120; frame++)
            {
                weight.ApplyForce(new Vector2(0, 50000));
                simulator.Update(1 / 60f);
            }
            Assert.Equal(1, disposals);
            Assert.True(joint.IsDisposed);
            Assert.True(weight.Position.Y > 300);
        }

        [Fact]
        public void PointQueriesFindAGeometryAndTheNearestPointOfItsOutline()
        {
            PhysicsSimulator simulator = NewSimulator();
            Body box = AddBox(simulator, 40, 20, new Vector2(400, 100), true);
            box.Rotation = MathHelper.PiOver2;
            box.Geometries[0].CollisionEnabled = false;

            Vector2 outside = new Vector2(415, 100), inside = new Vector2(403, 92), local;
            Assert.Null(simulator.Collide(ref outside));
            Geom geom = simulator.Collide(ref inside);
            Assert.Same(box, geom.Body);

            Feature feature;
            geom.TransformToLocalCoordinates(ref inside, out local);
            Assert.True(geom.Intersect(ref local, out feature));
            Vector2 surface = box.Position + Vector2.Transform(feature.Position, Matrix.CreateRotationZ(box.Rotation));
            Assert.Equal(410, surface.X, 3);
            Assert.Equal(92, surface.Y, 3);
        }

        [Fact]
        public void RotationWrapsIntoOneTurnWhileTotalRotationCountsOn()
        {
            PhysicsSimulator simulator = NewSimulator();
            Body wheel = AddBox(simulator, 10, 10, new Vector2(400, 100), false);
            wheel.IgnoreGravity = true;
            wheel.RotationalDragCoefficient = 0;
            wheel.AngularVelocity = MathHelper.TwoPi;

            for (int frame = 0; frame < 75; frame++)
                simulator.Update(1 / 60f);

            Assert.Equal(2.5f * MathHelper.Pi, wheel.TotalRotation, 2);
            Assert.Equal(MathHelper.PiOver2, wheel.Rotation, 2);
            Assert.Equal(new Vector2(400, 100), wheel.Position);

            wheel.Rotation = 0;
            Assert.Equal(MathHelper.TwoPi, wheel.Rotation);
            wheel.Rotation -= 0.5f;
            Assert.Equal(MathHelper.TwoPi - 0.5f, wheel.Rotation, 4);
        }
    }
}
