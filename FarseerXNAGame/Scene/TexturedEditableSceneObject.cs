/*
 * Loads one texture through the scene's shared cache and draws it on the object's own layer with
 * the body's position, rotation and scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// An editable scene object drawn as one texture at its body, turned about the texture's centre.
    /// </summary>
    public abstract class TexturedEditableSceneObject : EditableSceneObject
    {
        protected Vector2 textureOrigin;
        protected Color tintColor = Color.White;
        protected SpriteEffects spriteEffects = SpriteEffects.None;
        private Texture2D texture;

        /// <param name="texturePath">The content path of the texture ("Content\\Textures\\...").</param>
        protected TexturedEditableSceneObject(SceneManager newSceneManager, string texturePath, ScreenLayer layer)
            : base(newSceneManager)
        {
            // The content path is the cache key, so objects with the same path share one loaded
            // texture.
            if (!sceneManager.TextureCache.TryGetValue(texturePath, out texture))
            {
                texture = Globals.ContentManager.Load<Texture2D>(texturePath);
                sceneManager.TextureCache[texturePath] = texture;
            }
            screenLayer = layer;
            // Half the texture size, e.g. 64 by 32 gives (32, 16); this pivot is placed at the
            // body's position.
            textureOrigin = new Vector2(texture.Width, texture.Height) / 2;
        }

        public Texture2D Texture
        {
            get { return texture; }
        }

        public Color TintColor
        {
            get { return tintColor; }
            set { tintColor = value; }
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // The manager calls Draw once per layer, so this draws only in its own layer's pass.
            if (currentScreenLayer != screenLayer)
                return;
            // Non-fixed objects subtract the screen offset: position (500, 0) with offset (300, 0)
            // draws at x 200.
            spriteBatch.Draw(texture, Globals.ToIntVector(body.Position + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)),
                null, tintColor, body.Rotation, textureOrigin, body.Scale, spriteEffects, sortDepth);
        }
    }
}
