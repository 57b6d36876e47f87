/*
 * Draws one cached texture as a scene object without a body. The constructor loads the texture
 * into the scene manager's TextureCache once per path and puts the origin at its centre. Update
 * advances an alpha fade and a scroll offset. Draw places the texture using the position, the
 * screen offset and that scroll offset, and repeats it across the scene width when FitLevel is
 * set. SetXMLNode and GetDrawingSceneObjectAttributes write and read the texture, fit, tint and
 * scroll attributes of a level file.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// A picture without a body: backgrounds, images and GUI art. It can fade in and out, scroll,
    /// and fit the level (repeat across the level's width as it scrolls).
    /// </summary>
    public class DrawingSceneObject : SceneObject
    {
        #region Fields

        /// <summary>The top left corner.</summary>
        protected Vector2 position;
        /// <summary>
        /// Half the texture size, used as the centre for rotation and scaling when drawing.
        /// </summary>
        protected Vector2 textureOrigin;
        /// <summary>
        /// Accumulated scroll in pixels, grown by ScrollSpeed on every update regardless of elapsed
        /// time; wrapped in X when the picture fits the level.
        /// </summary>
        protected Vector2 offset;
        protected float orientation;
        protected float scale = 1;
        protected Color tintColor = Color.White;

        private string texturePath;
        private bool fitLevel;
        private Vector2 scrollSpeed;
        /// <summary>
        /// Fade alpha is kept as a float so that small per-millisecond steps add up before the byte
        /// tint alpha is set.
        /// </summary>
        private float alpha;
        /// <summary>
        /// Alpha change per millisecond of game time; zero means no fade is running.
        /// </summary>
        private float fadeSpeed;

        #endregion

        /// <param name="newTexturePath">The texture under Content\Textures, also its key in the TextureCache.</param>
        public DrawingSceneObject(SceneManager newSceneManager, string newTexturePath, Vector2 newPosition, bool newFitLevel, Vector2 newScrollSpeed)
            : base(newSceneManager)
        {
            texturePath = newTexturePath;
            // Objects that share a path in one scene manager also share one loaded texture.
            if (!sceneManager.TextureCache.ContainsKey(texturePath))
            {
                sceneManager.TextureCache[texturePath] = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\" + texturePath);
            }
            Texture2D texture = sceneManager.TextureCache[texturePath];
            textureOrigin = new Vector2(texture.Width, texture.Height) / 2;
            position = newPosition;
            fitLevel = newFitLevel;
            scrollSpeed = newScrollSpeed;
        }

        #region Properties

        public override Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public override float Rotation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        public Color TintColor
        {
            get { return tintColor; }
            set { tintColor = value; }
        }

        public bool FitLevel
        {
            get { return fitLevel; }
            set { fitLevel = value; }
        }

        /// <summary>Pixels per update.</summary>
        public Vector2 ScrollSpeed
        {
            get { return scrollSpeed; }
            set { scrollSpeed = value; }
        }

        #endregion

        #region Fades

        /// <summary>
        /// Fades the picture in to full opacity over the given seconds.
        /// </summary>
        public void FadeIn(float seconds)
        {
            alpha = tintColor.A;
            // The fade starts from the current tint alpha. For 2 seconds the speed is 255 / 2000 =
            // 0.1275 per millisecond, so a fade from 0 reaches 255 after 2000 ms.
            fadeSpeed = 255 / (seconds * 1000);
        }

        public void FadeOut(float seconds)
        {
            alpha = tintColor.A;
            fadeSpeed = -255 / (seconds * 1000);
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            if (fadeSpeed != 0)
            {
                alpha = MathHelper.Clamp(alpha + fadeSpeed * (float)gameTime.ElapsedGameTime.TotalMilliseconds, 0, 255);
                tintColor.A = (byte)alpha;
                // The clamp makes both ends exact, so the fade stops itself when it reaches either
                // one.
                if (alpha == 0 || alpha == 255)
                    fadeSpeed = 0;
            }

            offset += scrollSpeed;
            if (fitLevel)
            {
                float width = sceneManager.TextureCache[texturePath].Width * scale;
                // C# keeps the sign of the dividend, so X stays within one width either side of
                // zero: a width of 512 and an offset of 520 give 8. Y is not wrapped.
                offset.X %= width;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            if (currentScreenLayer != screenLayer)
                return;

            Texture2D texture = sceneManager.TextureCache[texturePath];
            // Position is the top left corner, so adding the scaled origin cancels the drawing
            // around the centre: a 200 by 100 texture at scale 2 adds (200, 100). Only the
            // position part is rounded to whole pixels; the scroll offset is not.
            Vector2 drawPosition = (position + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)).ToIntVector() + offset + textureOrigin * scale;
            if (!fitLevel)
            {
                spriteBatch.Draw(texture, drawPosition, null, tintColor, orientation, textureOrigin, scale, SpriteEffects.None, sortDepth);
                return;
            }

            // Repeat the picture across the level, one more on each side for the scrolling
            float width = texture.Width * scale;
            // Tiles start one width left of zero and run one width past the scene width, so a
            // wrapped offset in either direction still leaves no gap.
            for (float x = -width; x < sceneManager.PhysicsSimulator.SceneWidth + width; x += width)
            {
                spriteBatch.Draw(texture, drawPosition + new Vector2(x, 0), null, tintColor, orientation, textureOrigin, scale, SpriteEffects.None, sortDepth);
            }
        }

        #endregion

        #region Load and Save

        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            base.SetXMLNode(document, xmlNode);
            AppendAttribute(document, xmlNode, "TexturePath", texturePath);
            AppendAttribute(document, xmlNode, "FitLevel", fitLevel.ToString());
            AppendAttribute(document, xmlNode, "TintColor", Globals.ToString(tintColor));
            AppendAttribute(document, xmlNode, "ScrollSpeed", SceneManagerFactory.ToString(scrollSpeed));
            return true;
        }

        /// <summary>
        /// Reads the attributes written by SetXMLNode; false if the node names no texture.
        /// </summary>
        public static bool GetDrawingSceneObjectAttributes(XmlNode node, ref string absoluteTexturePath, ref Vector2 position, ref float rotation,
            ref bool fitLevel, ref Color tintColor, ref Vector2 scrollSpeed)
        {
            XmlAttribute attribute;
            // Without a texture path the node is rejected and the ref values stay as the caller
            // gave them.
            if ((attribute = node.Attributes["TexturePath"]) == null)
                return false;
            absoluteTexturePath = attribute.Value;
            // Missing attributes leave the caller's values unchanged, so callers pass in their
            // defaults.
            if ((attribute = node.Attributes["Pos"]) != null)
                position = SceneManagerFactory.ToVector2(attribute.Value);
            if ((attribute = node.Attributes["Rotation"]) != null)
                rotation = Convert.ToSingle(attribute.Value, Globals.InvariantCultureInfo);
            if ((attribute = node.Attributes["FitLevel"]) != null)
                fitLevel = Convert.ToBoolean(attribute.Value);
            if ((attribute = node.Attributes["TintColor"]) != null)
                tintColor = Globals.ToColor(attribute.Value);
            if ((attribute = node.Attributes["ScrollSpeed"]) != null)
                scrollSpeed = SceneManagerFactory.ToVector2(attribute.Value);
            return true;
        }

        #endregion
    }
}
