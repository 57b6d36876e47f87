// Stand-in for Farseer Physics: makes rectangle, circle and polygon geometries on a body.
using System;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// Each geometry joins its body's Geometries, and the body's simulator if it has one;
    /// the overloads taking a simulator also join that one.
    /// </summary>
    public class GeomFactory
    {
        private static GeomFactory instance = new GeomFactory();

        private GeomFactory()
        {
        }

        public static GeomFactory Instance
        {
            get { return instance; }
        }

        public Geom CreateRectangleGeom(Body body, float width, float height)
        {
            return CreateRectangleGeom(body, width, height, 0);
        }

        /// <summary>
        /// The cell size is passed to the stub Geom, which builds no collision grid from it, so
        /// every size (0 included) gives the same polygon. In Farseer, the narrow phase samples a
        /// grid of that cell size, and 0 lets the factory size the grid from the bounds.
        /// </summary>
        public Geom CreateRectangleGeom(Body body, float width, float height, float collisionGridCellSize)
        {
            float x = width / 2, y = height / 2;
            Vector2[] vertices = { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) };
            return new Geom(body, vertices, collisionGridCellSize);
        }

        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height)
        {
            return Join(physicsSimulator, CreateRectangleGeom(body, width, height));
        }

        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height, float collisionGridCellSize)
        {
            return Join(physicsSimulator, CreateRectangleGeom(body, width, height, collisionGridCellSize));
        }

        public Geom CreateCircleGeom(Body body, float radius, int numberOfEdges)
        {
            return CreateCircleGeom(body, radius, numberOfEdges, 0);
        }

        public Geom CreateCircleGeom(Body body, float radius, int numberOfEdges, float collisionGridCellSize)
        {
            Vector2[] vertices = new Vector2[numberOfEdges];
            for (int i = 0; i < numberOfEdges; i++)
            {
                float angle = MathHelper.TwoPi * i / numberOfEdges;
                vertices[i] = radius * new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            }
            return new Geom(body, vertices, collisionGridCellSize);
        }

        public Geom CreateCircleGeom(PhysicsSimulator physicsSimulator, Body body, float radius, int numberOfEdges)
        {
            return Join(physicsSimulator, CreateCircleGeom(body, radius, numberOfEdges));
        }

        public Geom CreateCircleGeom(PhysicsSimulator physicsSimulator, Body body, float radius, int numberOfEdges, float collisionGridCellSize)
        {
            return Join(physicsSimulator, CreateCircleGeom(body, radius, numberOfEdges, collisionGridCellSize));
        }

        public Geom CreatePolygonGeom(Body body, Vector2[] vertices, float collisionGridCellSize)
        {
            return new Geom(body, vertices, collisionGridCellSize);
        }

        public Geom CreatePolygonGeom(PhysicsSimulator physicsSimulator, Body body, Vector2[] vertices, float collisionGridCellSize)
        {
            return Join(physicsSimulator, CreatePolygonGeom(body, vertices, collisionGridCellSize));
        }

        private static Geom Join(PhysicsSimulator physicsSimulator, Geom geom)
        {
            physicsSimulator.Add(geom);
            return geom;
        }
    }
}
