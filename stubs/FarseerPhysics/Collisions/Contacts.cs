// Stand-in for Farseer Physics: contacts, features and the helpers the game calls on them.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>A vertex of one geometry found inside another.</summary>
    public struct Contact
    {
        public Vector2 Position;
        /// <summary>Points from geometry1 towards geometry2.</summary>
        public Vector2 Normal;
        /// <summary>Negative: how deep the vertex lies inside.</summary>
        public float Separation;
        // Which vertex made it: i for geometry1's vertex i, -1 - i for geometry2's.
        internal int Id;
    }

    /// <summary>The nearest point of an outline, in the geometry's local coordinates.</summary>
    public struct Feature
    {
        public Vector2 Position;
        public Vector2 Normal;
        public float Distance;
    }

    public class ContactList : List<Contact>
    {
        /// <summary>The deepest contact, or null when there is none.</summary>
        public Contact? GetClosestContact()
        {
            Contact? closest = null;
            foreach (Contact contact in this)
            {
                if (closest == null || contact.Separation < closest.Value.Separation)
                    closest = contact;
            }
            return closest;
        }
    }

    public static class VertexHelper
    {
        /// <summary>The outward unit normal of the edge from vertex index to the next one.</summary>
        public static void GetEdgeNormal(Vector2[] vertices, int index, ref Vector2 edgeNormal)
        {
            edgeNormal = GetEdgeNormal(vertices, index, GetSignedArea(vertices) < 0 ? -1 : 1);
        }

        /// <summary>Winding is +1 for vertices running clockwise on screen (y down), -1 otherwise.</summary>
        internal static Vector2 GetEdgeNormal(Vector2[] vertices, int index, float winding)
        {
            Vector2 edge = vertices[(index + 1) % vertices.Length] - vertices[index];
            Vector2 normal = new Vector2(edge.Y, -edge.X) * winding;
            if (normal != Vector2.Zero)
                normal.Normalize();
            return normal;
        }

        internal static float GetSignedArea(Vector2[] vertices)
        {
            float area = 0;
            for (int i = 0; i < vertices.Length; i++)
                area += Cross(vertices[i], vertices[(i + 1) % vertices.Length]);
            return area / 2;
        }

        internal static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }
    }

    public static class CollisionHelper
    {
        /// <summary>How fast the two bodies move against each other at the contact.</summary>
        public static float CalcVelocityDifference(Geom geometry1, Geom geometry2, Contact contact)
        {
            Vector2 velocity1 = geometry1.Body.GetVelocityAt(contact.Position - geometry1.Body.Position);
            Vector2 velocity2 = geometry2.Body.GetVelocityAt(contact.Position - geometry2.Body.Position);
            return (velocity1 - velocity2).Length();
        }
    }
}
