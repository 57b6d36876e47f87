using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// An invisible scene object that makes something happen in the scene when its Update finds the moment.
    /// </summary>
    public abstract class EventSceneObject : SceneObject
    {
        /// <summary>
        /// There is no body; the position is only stored.
        /// </summary>
        private Vector2 position;

        protected EventSceneObject(SceneManager newSceneManager)
            : base(newSceneManager)
        {
        }

        public override Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Draws nothing on any layer, so the object stays invisible both in play and while
        /// editing.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
        }
    }
}
