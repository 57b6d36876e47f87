using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerXNAGame.Utilities
{
    /// <summary>
    /// Builds physics outlines from Adobe Illustrator files.
    /// </summary>
    public static class FarseerGeometryFactory
    {
        /// <summary>
        /// Reads the first path of an Illustrator file, centred on the middle of its bounds,
        /// or on its centroid when centerOnCentroid is set.
        /// </summary>
        public static Vector2[] LoadVerticesFromIllustratorFile(string path, bool centerOnCentroid)
        {
            Vector2 min, max;
            Vector2[] vertices = ReadPath(path, out min, out max);
            // This moves the middle of the bounds to the origin. Bounds (0,-100)..(50,0) shift
            // every point by (-25, 50).
            return Translate(vertices, -(min + max) / 2f, centerOnCentroid);
        }

        /// <summary>
        /// Reads the first path of an Illustrator file, taking its bounds as a texture with the
        /// given origin (in pixels from the top left), or centred on its centroid when centerOnCentroid is set.
        /// </summary>
        public static Vector2[] LoadVerticesFromIllustratorFile(string path, Vector2 center, bool centerOnCentroid)
        {
            Vector2 min, max;
            Vector2[] vertices = ReadPath(path, out min, out max);
            // The point at min + center lands on the origin.
            return Translate(vertices, -(min + center), centerOnCentroid);
        }

        // Reads the points of the first path (x y m, then x y l/L and the end points of the
        // curves c/C, v/V, y/Y), with Illustrator's upward y turned downward.
        private static Vector2[] ReadPath(string path, out Vector2 min, out Vector2 max)
        {
            List<Vector2> vertices = new List<Vector2>();
            // Backslashes are turned into forward slashes before the file is opened.
            foreach (string line in File.ReadAllLines(path.Replace('\\', '/')))
            {
                // A null separator splits on any whitespace. Empty entries are dropped.
                string[] tokens = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                int numbers;
                // The operator is the last token. A blank line gives "" and is skipped by default.
                switch (tokens.Length > 0 ? tokens[tokens.Length - 1] : "")
                {
                    case "m": case "l": case "L": numbers = 2; break;
                    case "v": case "V": case "y": case "Y": numbers = 4; break;
                    case "c": case "C": numbers = 6; break;
                    default: continue;
                }
                float x, y;
                // A line must hold exactly the operand count plus the operator, or it is skipped.
                // Only the last two numbers, the end point, are kept, so curve control points are
                // dropped.
                if (tokens.Length != numbers + 1 ||
                    !float.TryParse(tokens[numbers - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
                    !float.TryParse(tokens[numbers - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    continue;
                // A second moveto ends the read, so only the first path is taken.
                if (tokens[numbers] == "m" && vertices.Count > 0)
                    break;
                vertices.Add(new Vector2(x, -y));
            }
            // A closing point equal to the first is removed, so the outline lists no vertex twice.
            if (vertices.Count > 1 && vertices[vertices.Count - 1] == vertices[0])
                vertices.RemoveAt(vertices.Count - 1);

            // A file with no usable points throws here.
            min = max = vertices[0];
            foreach (Vector2 vertex in vertices)
            {
                min = Vector2.Min(min, vertex);
                max = Vector2.Max(max, vertex);
            }
            return vertices.ToArray();
        }

        private static Vector2[] Translate(Vector2[] vertices, Vector2 translation, bool centerOnCentroid)
        {
            // The centroid, when asked for, replaces the translation passed in.
            if (centerOnCentroid)
                translation = -GetCentroid(vertices);
            // The array is shifted in place and returned.
            for (int i = 0; i < vertices.Length; i++)
                vertices[i] += translation;
            return vertices;
        }

        private static Vector2 GetCentroid(Vector2[] vertices)
        {
            // This is the shoelace sum, where doubleArea is twice the signed area. The square
            // (0,0),(2,0),(2,2),(0,2) gives doubleArea 8, sum (24,24), centroid (1,1). The winding
            // sign cancels out. A zero-area outline divides by zero.
            float doubleArea = 0f;
            Vector2 sum = Vector2.Zero;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector2 a = vertices[i];
                Vector2 b = vertices[(i + 1) % vertices.Length];
                float cross = a.X * b.Y - b.X * a.Y;
                doubleArea += cross;
                sum += (a + b) * cross;
            }
            return sum / (3f * doubleArea);
        }
    }
}
