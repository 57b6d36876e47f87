// Stand-in for Farseer Physics: makes bodies with the mass and moment of inertia of their shape.
using System;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    public class BodyFactory
    {
        private static BodyFactory instance = new BodyFactory();

        private BodyFactory()
        {
        }

        public static BodyFactory Instance
        {
            get { return instance; }
        }

        public static float MOIForRectangle(float width, float height, float mass)
        {
            return mass * (width * width + height * height) / 12;
        }

        public Body CreateBody(float mass, float momentOfInertia)
        {
            return new Body(mass, momentOfInertia);
        }

        public Body CreateRectangleBody(float width, float height, float mass)
        {
            return new Body(mass, MOIForRectangle(width, height, mass));
        }

        public Body CreateRectangleBody(PhysicsSimulator physicsSimulator, float width, float height, float mass)
        {
            Body body = CreateRectangleBody(width, height, mass);
            physicsSimulator.Add(body);
            return body;
        }

        public Body CreateCircleBody(float radius, float mass)
        {
            return new Body(mass, mass * radius * radius / 2);
        }

        public Body CreateCircleBody(PhysicsSimulator physicsSimulator, float radius, float mass)
        {
            Body body = CreateCircleBody(radius, mass);
            physicsSimulator.Add(body);
            return body;
        }

        /// <summary>A body whose moment of inertia is that of the filled polygon around the body's centre.</summary>
        public Body CreatePolygonBody(Vector2[] vertices, float mass)
        {
            float area = 0, moment = 0;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector2 a = vertices[i], b = vertices[(i + 1) % vertices.Length];
                float cross = a.X * b.Y - a.Y * b.X;
                area += cross;
                moment += cross * (Vector2.Dot(a, a) + Vector2.Dot(a, b) + Vector2.Dot(b, b));
            }
            float momentOfInertia = area == 0 ? mass : mass * moment / (6 * area);
            return new Body(mass, Math.Abs(momentOfInertia));
        }
    }
}
