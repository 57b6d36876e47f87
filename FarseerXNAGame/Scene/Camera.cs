using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// The path the view travels through at the start of a level: the screen offsets it passes.
    /// </summary>
    public class Camera
    {
        private Vector2[] points;

        public Camera(Vector2[] newPoints)
        {
            // The array is kept, not copied, so changes the caller makes show through Points.
            points = newPoints;
        }

        public Vector2[] Points
        {
            get { return points; }
        }
    }
}
