// Stand-in for Farseer Physics: a polygon that follows its body and collides with other polygons.
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;

namespace FarseerGames.FarseerPhysics.Collisions
{
    public class Geom
    {
        /// <summary>Called every step while two geometries touch; returning false cancels the response.</summary>
        public delegate bool CollisionEventHandler(Geom geometry1, Geom geometry2, ContactList contactList);

        #region Fields
        public CollisionEventHandler Collision;

        /// <summary>The vertices in world coordinates, in the order they were given.</summary>
        public Vector2[] worldVertices;

        private Body body;
        private Vector2[] localVertices;
        // +1 when the vertices run clockwise on screen (y down), -1 otherwise.
        private float winding;

        private static int lastId;

        // Orders the geometries of a pair the same way every step.
        internal readonly int id = Interlocked.Increment(ref lastId);
        internal Vector2 min, max;
        internal PhysicsSimulator simulator;
        #endregion

        public Geom(Body body, Vector2[] vertices, float collisionGridCellSize)
        {
            this.body = body;
            localVertices = (Vector2[])vertices.Clone();
            worldVertices = new Vector2[vertices.Length];
            winding = VertexHelper.GetSignedArea(localVertices) < 0 ? -1 : 1;
            CollisionEnabled = true;
            CollisionResponseEnabled = true;
            CollisionCategories = CollisionCategories.All;
            CollidesWith = CollisionCategories.All;
            RestitutionCoefficient = 0;
            FrictionCoefficient = 0.2f;

            body.Geometries.Add(this);
            UpdateWorldVertices();
            if (body.simulator != null)
                body.simulator.Add(this);
        }

        #region Properties
        public Body Body
        {
            get { return body; }
        }

        public bool CollisionEnabled { get; set; }
        /// <summary>When false the geometry is a sensor: callbacks run, nothing bounces off it.</summary>
        public bool CollisionResponseEnabled { get; set; }
        public CollisionCategories CollisionCategories { get; set; }
        public CollisionCategories CollidesWith { get; set; }
        /// <summary>Geometries of the same non-zero group never collide.</summary>
        public int CollisionGroup { get; set; }
        public float RestitutionCoefficient { get; set; }
        public float FrictionCoefficient { get; set; }
        #endregion

        #region Public methods
        public void TransformToLocalCoordinates(ref Vector2 worldVertex, out Vector2 localVertex)
        {
            localVertex = body.GetLocalPosition(worldVertex);
        }

        /// <summary>
        /// Whether a local point lies inside; the feature is then the nearest point of the outline,
        /// its outward normal and the (negative) distance to it.
        /// </summary>
        public bool Intersect(ref Vector2 localVertex, out Feature feature)
        {
            feature = new Feature();
            if (!Contains(localVertices, localVertex))
                return false;
            int edge;
            feature.Distance = -NearestEdge(localVertices, localVertex, out edge, out feature.Position);
            feature.Normal = VertexHelper.GetEdgeNormal(localVertices, edge, winding);
            return true;
        }
        #endregion

        #region Collision
        internal void UpdateWorldVertices()
        {
            Matrix rotation = Matrix.CreateRotationZ(body.Rotation);
            min = new Vector2(float.MaxValue);
            max = new Vector2(float.MinValue);
            for (int i = 0; i < localVertices.Length; i++)
            {
                worldVertices[i] = body.Position + Vector2.Transform(localVertices[i], rotation);
                min = Vector2.Min(min, worldVertices[i]);
                max = Vector2.Max(max, worldVertices[i]);
            }
        }

        internal bool ContainsWorldPoint(Vector2 point)
        {
            return point.X >= min.X && point.X <= max.X && point.Y >= min.Y && point.Y <= max.Y &&
                Contains(worldVertices, point);
        }

        internal bool BoundsOverlap(Geom other)
        {
            return min.X <= other.max.X && other.min.X <= max.X && min.Y <= other.max.Y && other.min.Y <= max.Y;
        }

        /// <summary>
        /// Adds a contact for each vertex of this geometry that lies inside the other one. Its surface is
        /// the edge of the other through which the vertex came in, seen from this body's centre (so that a
        /// corner resting exactly on a corner is held up, and a thin body is not passed through),
        /// else the nearest edge.
        /// </summary>
        internal void FindContacts(Geom other, bool reversed, ContactList contacts)
        {
            Vector2[] surface = other.worldVertices;
            for (int i = 0; i < worldVertices.Length; i++)
            {
                Vector2 vertex = worldVertices[i];
                if (!other.ContainsWorldPoint(vertex))
                    continue;
                int edge = EntryEdge(surface, other.winding, body.Position, vertex);
                Vector2 outward;
                Contact contact = new Contact();
                if (edge >= 0)
                {
                    outward = VertexHelper.GetEdgeNormal(surface, edge, other.winding);
                    contact.Separation = Vector2.Dot(vertex - surface[edge], outward);
                }
                else
                {
                    contact.Separation = -NearestEdge(surface, vertex, out edge, out outward);
                    outward = VertexHelper.GetEdgeNormal(surface, edge, other.winding);
                }
                contact.Position = vertex;
                contact.Id = reversed ? -1 - i : i;
                // The normal points from geometry1 towards geometry2.
                contact.Normal = reversed ? outward : -outward;
                contacts.Add(contact);
            }
        }

        /// <summary>The last edge the line from start to end enters the polygon through, or -1.</summary>
        private static int EntryEdge(Vector2[] vertices, float winding, Vector2 start, Vector2 end)
        {
            Vector2 direction = end - start;
            float last = -1;
            int entry = -1;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector2 a = vertices[i], edge = vertices[(i + 1) % vertices.Length] - a;
                float denominator = VertexHelper.Cross(direction, edge);
                if (Vector2.Dot(direction, VertexHelper.GetEdgeNormal(vertices, i, winding)) >= 0 || denominator == 0)
                    continue;
                float t = VertexHelper.Cross(a - start, edge) / denominator, u = VertexHelper.Cross(a - start, direction) / denominator;
                if (t >= 0 && t <= 1 && u >= 0 && u <= 1 && t > last)
                {
                    last = t;
                    entry = i;
                }
            }
            return entry;
        }

        /// <summary>Even-odd test, so that concave outlines work too.</summary>
        private static bool Contains(Vector2[] vertices, Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = vertices.Length - 1; i < vertices.Length; j = i++)
            {
                Vector2 a = vertices[i], b = vertices[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < a.X + (point.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                    inside = !inside;
            }
            return inside;
        }

        private static float NearestEdge(Vector2[] vertices, Vector2 point, out int edge, out Vector2 nearest)
        {
            float best = float.MaxValue;
            edge = 0;
            nearest = point;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector2 a = vertices[i], segment = vertices[(i + 1) % vertices.Length] - a;
                float lengthSquared = segment.LengthSquared();
                float t = lengthSquared == 0 ? 0 : MathHelper.Clamp(Vector2.Dot(point - a, segment) / lengthSquared, 0, 1);
                Vector2 candidate = a + t * segment;
                float distance = Vector2.Distance(point, candidate);
                if (distance < best)
                {
                    best = distance;
                    edge = i;
                    nearest = candidate;
                }
            }
            return best;
        }
        #endregion
    }
}
