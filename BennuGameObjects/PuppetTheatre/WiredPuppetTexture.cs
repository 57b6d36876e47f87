/*
 * Puppet texture that also draws a rope hanging from above the screen down to an attach point on
 * the texture. The rope texture and colour are set at construction. Each Draw first draws the
 * texture, and then, if the pass is the wire's layer, draws a strip of the rope texture. The strip
 * is 2 pixels wide and as long as the distance from the attach point to a point above the screen,
 * rotated to lie along that line.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.PuppetTheatre
{
    public class WiredPuppetTexture : PuppetTexture
    {
        private Texture2D wireTexture;

        // Filled on Constructor
        private ScreenLayer wireScreenLayer;
        private Color wireColor;
        private Vector2 wireOffset;
        private Vector2 wireTextureOrigin;
        private float wireTopOffsetX;

        // Filled with properties
        private float wireSortDepth;
        public ScreenLayer WireScreenLayer
        {
            get { return wireScreenLayer; }
            set { wireScreenLayer = value; }
        }
        public float WireSortDepth
        {
            get { return wireSortDepth; }
            set { wireSortDepth = value; }
        }


        public WiredPuppetTexture(SceneManager newSceneManager, PuppetSegment newContainerSegment, Vector2 newPosition, Vector2 newOrigin, string newTexturePath, Vector2 newWireOffset, float newWireTopOffsetX) :
            base(newSceneManager, newContainerSegment, newPosition, newOrigin, newTexturePath)
        {
            // Each instance asks the shared ContentManager for the rope asset; XNA's
            // ContentManager returns the cached asset on repeated loads of the same name.
            wireTexture = Globals.ContentManager.Load<Texture2D>(@"Content\Textures\MainMenu\Rope");
            wireTextureOrigin = new Vector2(wireTexture.Width / 2f, wireTexture.Height / 2f);
            // Alpha 90 of 255 makes the rope partly see-through.
            wireColor = new Color(255, 255, 255, 90);
            wireOffset = newWireOffset;
            wireTopOffsetX = newWireTopOffsetX;
            // Defaults to the texture's own layer; WireScreenLayer can move the rope to another
            // pass.
            wireScreenLayer = screenLayer;
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            base.Draw(spriteBatch, currentScreenLayer, gameTime);
            if (currentScreenLayer == wireScreenLayer)
            {
                Vector2 finalPosition = GetAbsolutePositionFor(position + wireOffset);
                // The top point is at Y = -10, above the screen's top edge, shifted sideways by
                // wireTopOffsetX so the rope can slant.
                Vector2 topPosition = new Vector2(finalPosition.X + wireTopOffsetX, -10);
                Vector2 direction = finalPosition - topPosition;

                // The Y term works out to finalPosition.Y minus the screen offset when not fixed:
                // attach (100,200) with offset Y 50 draws from (100,150). Since direction points
                // down, the angle is about 90° and adding 90° turns the strip about 180°, so it
                // extends upward toward the top point, with a height equal to the truncated line
                // length.
                spriteBatch.Draw(
                    wireTexture, // Texture
                    new Vector2(finalPosition.X, finalPosition.Y - topPosition.Y - 10 - (isFixed ? 0 : sceneManager.ScreenOffset.Y)),
                    new Rectangle(0, 0, 2, (Int32)direction.Length()), // Source rectangle
                    wireColor, // Color
                    (float)Math.Atan2(direction.Y, direction.X) + MathHelper.ToRadians(90), // Rotation
                    Vector2.Zero, // Origin
                    1f, // Scale
                    SpriteEffects.None, // SpriteEffects
                    wireSortDepth // LayerDepth
                    );
            }
        }
    }
}
