/*
 * A text frame that also carries a set of drawable images and fades them together with its text.
 * Construction sets each image's tint alpha to zero, so the images start invisible. Each Update
 * runs the base update and then copies the base class's transparency value into every image's tint
 * alpha, so the images track the frame's transparency. Draw and the ScreenLayer setter pass the
 * same layer to every image, so the images are drawn in the same layer pass as the frame.
 */
using System;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BennuGameObjects.GUI
{
    public class ImageTextFrame : TextFrame
    {
        /// <summary>
        /// Holds the caller's array itself; a null array makes the loops in Initialize, Update,
        /// Draw and the ScreenLayer setter throw.
        /// </summary>
        private DrawingSceneObject[] images;

        public override ScreenLayer ScreenLayer
        {
            set
            {
                // Stored before the loop so the getter and every image report the same layer.
                screenLayer = value;
                foreach (DrawingSceneObject image in images)
                {
                    image.ScreenLayer = screenLayer;
                }
            }
            get
            {
                return screenLayer;
            }
        }

        public ImageTextFrame(SceneManager newSceneManager, Vector2 newPosition, String[] newTextLines, DrawingSceneObject[] newImages, float newWaitingTime, float newDisplayTime)
            : base(newSceneManager, newPosition, newTextLines, newWaitingTime, newDisplayTime)
        {
            Initialize(newImages);
        }

        public ImageTextFrame(SceneManager newSceneManager, Vector2 newPosition, Int32 newSizeX, Int32 newSizeY, String[] newTextLines, DrawingSceneObject[] newImages, float newWaitingTime, float newDisplayTime)
            : base(newSceneManager, newPosition, newSizeX, newSizeY, newTextLines, newWaitingTime, newDisplayTime)
        {
            Initialize(newImages);
        }

        private void Initialize(DrawingSceneObject[] newImages)
        {
            images = newImages;

            Color currentColor;
            foreach (DrawingSceneObject image in images)
            {
                // Color is a struct, so the tint must be read, changed and written back; only
                // alpha changes, and RGB is kept.
                currentColor = image.TintColor;
                currentColor.A = 0;
                image.TintColor = currentColor;
            }
        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, FarseerGames.FarseerXNAGame.Scene.ScreenLayer currentScreenLayer, Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Each image receives the same currentScreenLayer, so each image decides for itself
            // whether it belongs to this pass.
            base.Draw(spriteBatch, currentScreenLayer, gameTime);

            foreach (DrawingSceneObject image in images)
            {
                image.Draw(spriteBatch, currentScreenLayer, gameTime);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Runs first so that transparency holds this frame's value before it is copied into
            // the images.
            base.Update(gameTime);

            Color currentColor;
            foreach (DrawingSceneObject image in images)
            {
                currentColor = image.TintColor;
                currentColor.A = transparency;
                image.TintColor = currentColor;
            }
        }
    }
}
