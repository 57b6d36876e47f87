using System;
using System.Xml;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame.Scene;

namespace FarseerGames.FarseerXNAGame
{
    /// <summary>
    /// Base of the level loaders: reads and writes the attributes of a scene (its physics and
    /// its screen offset) and the value formats used in scene files.
    /// </summary>
    public class SceneManagerFactory
    {
        /// <summary>
        /// Creates the physics simulator of a scene (Gravity, SceneWidth, SceneHeight) and reads
        /// its starting ScreenOffset. Missing attributes keep the game's usual values.
        /// </summary>
        protected void LoadSceneAttributes(XmlAttributeCollection attributes, ref PhysicsSimulator physicsSimulator, ref Vector2 screenOffset)
        {
            // Each missing attribute gets a default: gravity (0, 500), a scene of 800 by 1200.
            Vector2 gravity = attributes["Gravity"] != null ? ToVector2(attributes["Gravity"].Value) : new Vector2(0, 500);
            int sceneWidth = attributes["SceneWidth"] != null ? Convert.ToInt32(attributes["SceneWidth"].Value) : 800;
            int sceneHeight = attributes["SceneHeight"] != null ? Convert.ToInt32(attributes["SceneHeight"].Value) : 1200;

            // These solver settings are set after creation. SaveSceneAttributes does not write
            // them, so every load sets them to the same values.
            physicsSimulator = new PhysicsSimulator(gravity, sceneWidth, sceneHeight);
            physicsSimulator.AllowedPenetration = 0.0001f;
            physicsSimulator.BiasFactor = .7f;
            physicsSimulator.Iterations = 10;

            // Without a ScreenOffset attribute, the caller's value is left as it was.
            if (attributes["ScreenOffset"] != null)
            {
                screenOffset = ToVector2(attributes["ScreenOffset"].Value);
            }
        }

        protected void SaveSceneAttributes(XmlDocument document, XmlNode xmlNode, SceneManager sceneManager)
        {
            AppendAttribute(document, xmlNode, "Gravity", ToString(sceneManager.PhysicsSimulator.Gravity));
            AppendAttribute(document, xmlNode, "SceneWidth", sceneManager.PhysicsSimulator.SceneWidth.ToString());
            AppendAttribute(document, xmlNode, "SceneHeight", sceneManager.PhysicsSimulator.SceneHeight.ToString());
            AppendAttribute(document, xmlNode, "ScreenOffset", ToString(sceneManager.ScreenOffset));
        }

        private static void AppendAttribute(XmlDocument document, XmlNode xmlNode, string name, string value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value;
            xmlNode.Attributes.Append(attribute);
        }

        private static float[] ToFloats(string text)
        {
            // Values are split on commas and trimmed, so "1.5, -2" gives {1.5, -2}. The invariant
            // culture keeps the comma from acting as a decimal separator. An empty or malformed
            // part throws FormatException.
            string[] parts = text.Split(',');
            float[] values = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                values[i] = Convert.ToSingle(parts[i].Trim(), Globals.InvariantCultureInfo);
            }
            return values;
        }

        internal static string ToString(Vector2 vector)
        {
            // (1.5, -2) is written as "1.5, -2", which ToVector2 reads back.
            return vector.X.ToString(Globals.InvariantCultureInfo) + ", " + vector.Y.ToString(Globals.InvariantCultureInfo);
        }

        /// <summary>
        /// Reads "X, Y".
        /// </summary>
        public static Vector2 ToVector2(string text)
        {
            float[] values = ToFloats(text);
            // Fewer than two values throws IndexOutOfRangeException. Extra values are ignored.
            return new Vector2(values[0], values[1]);
        }

        /// <summary>
        /// Reads "R, G, B" or "R, G, B, A".
        /// </summary>
        public static Color ToColor(string text)
        {
            float[] values = ToFloats(text);
            // Components are truncated to int, so "255, 128.9, 0" gives (255, 128, 0). Alpha is
            // 255 when left out.
            return new Color((int)values[0], (int)values[1], (int)values[2], values.Length > 3 ? (int)values[3] : 255);
        }

        /// <summary>
        /// Reads "X, Y, Width, Height".
        /// </summary>
        public static Rectangle ToRectangle(string text)
        {
            float[] values = ToFloats(text);
            // Casting truncates toward zero, so -1.5 becomes -1. Fewer than four values throws.
            return new Rectangle((int)values[0], (int)values[1], (int)values[2], (int)values[3]);
        }
    }
}
