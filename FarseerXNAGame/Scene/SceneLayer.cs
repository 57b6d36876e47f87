using Microsoft.Xna.Framework.Graphics;

namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// One drawing pass of a SceneManager: the layer it draws and how its sprites are sorted.
    /// </summary>
    public class SceneLayer
    {
        public ScreenLayer ScreenLayer;
        /// <summary>
        /// Deferred keeps call order, so sortDepth has no effect unless this changes.
        /// </summary>
        public SpriteSortMode SpriteSortMode = SpriteSortMode.Deferred;

        public SceneLayer(ScreenLayer screenLayer)
        {
            ScreenLayer = screenLayer;
        }
    }
}
