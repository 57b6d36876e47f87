using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace FarseerGames.FarseerXNAGame
{
    /// <summary>
    /// Objects and helpers shared by the whole game.
    /// </summary>
    public static class Globals
    {
        public static ContentManager ContentManager { get; set; }

        public static PerfLog PerfLog = new PerfLog();

        public static WaitPopupManager WaitPopupManager = new WaitPopupManager();

        /// <summary>
        /// Text drawn over the main menu while debugging, or null.
        /// </summary>
        public static string DebugString;

        public static readonly CultureInfo InvariantCultureInfo = CultureInfo.InvariantCulture;

        public static readonly Vector2 ScreenCenter = new Vector2(400, 300);

        /// <summary>
        /// Snaps a position to whole pixels.
        /// </summary>
        public static Vector2 ToIntVector(this Vector2 vector)
        {
            // Math.Round sends halves to the even number: 2.5 gives 2, 3.5 gives 4.
            return new Vector2((float)Math.Round(vector.X), (float)Math.Round(vector.Y));
        }

        /// <summary>
        /// Reads a vector written as "X, Y".
        /// </summary>
        public static Vector2 ToVector2(this string text)
        {
            return SceneManagerFactory.ToVector2(text);
        }

        /// <summary>
        /// Reads a colour written by ToString(Color): "R, G, B" or "R, G, B, A".
        /// </summary>
        public static Color ToColor(string text)
        {
            return SceneManagerFactory.ToColor(text);
        }

        public static string ToString(Color color)
        {
            // Alpha is always written, so opaque red gives "255, 0, 0, 255".
            return color.R + ", " + color.G + ", " + color.B + ", " + color.A;
        }

        public static GameColor ToGameColor(string text)
        {
            // Case-sensitive; an unknown name throws ArgumentException, and a number string is
            // accepted too.
            return (GameColor)Enum.Parse(typeof(GameColor), text.Trim());
        }

        /// <summary>
        /// The next colour in the editor's cycle of colours a dispenser or mushroom can have.
        /// </summary>
        public static GameColor RotateColor(GameColor gameColor)
        {
            // Cycles Red to White; DarkGray, Blank1 and None lie after White and all go to Red.
            return gameColor >= GameColor.White ? GameColor.Red : gameColor + 1;
        }

        public static Color TranslateGameColor(GameColor gameColor)
        {
            switch (gameColor)
            {
                case GameColor.Red: return Color.Red;
                case GameColor.Blue: return Color.Blue;
                case GameColor.Yellow: return Color.Yellow;
                case GameColor.Green: return Color.Green;
                case GameColor.Orange: return Color.Orange;
                case GameColor.Purple: return Color.Purple;
                case GameColor.DarkGray: return Color.DarkGray;
                // Half-transparent white.
                case GameColor.Blank1: return new Color((byte)255, (byte)255, (byte)255, (byte)128);
                // White and None both end here.
                default: return Color.White;
            }
        }
    }
}
