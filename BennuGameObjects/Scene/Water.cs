/*
 * Renders a band of water or fog as stacked layers of a tiled wave texture that slowly sway left
 * and right. A fill rectangle hangs below the band. Setting Position builds every layer, the
 * physics body's place and the fill rectangle; Update then drifts the layers. Draw puts the first
 * two layers on the Middle screen layer and the rest, plus the fill, on the Front one. Image index
 * 3 selects a red fog variant with its own speed, tint, depth and black fill. Width, ImageIndex
 * and LayerCount round-trip through XML attributes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Xml;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerXNAGame.Utilities;

namespace BennuGameObjects.Scene
{
    /// <summary>
    /// Class that represents a water.
    /// </summary>
    public class Water : EditableSceneObject
    {
        /// <summary>
        /// Vertical distance between layers.
        /// </summary>
        public const int LAYER_VERTICAL_DISTANCE = 5;
        /// <summary>
        /// Horizontal offset for each layer.
        /// </summary>
        public const int LAYER_HORIZONTAL_OFFSET = 10;

        #region Private Attributes

        /// <summary>
        /// A strip is this texture tiled width times across, so many sizes derive from
        /// waveTexture.Width × width.
        /// </summary>
        private Texture2D waveTexture;
        private Texture2D foamTexture;
        /// <summary>
        /// Used in place of the foam as the fill when imageIndex is 3.
        /// </summary>
        private Texture2D blackTexture;

        /// <summary>
        /// The entries stay null until Position is set for the first time. Update and Draw read
        /// them, so Position must be assigned before either runs.
        /// </summary>
        private Water.LayerInfo[] layerInfos;
        private Vector2 position;
        /// <summary>
        /// Kept in world coordinates. Draw shifts it to the screen only for the call and then
        /// shifts it back.
        /// </summary>
        private Rectangle foamRectangle;

        private Color frontTintColor;
        private Color backTintColor;

        /// <summary>
        /// Pixels moved per Update call: 0.2 by default, 0.15 for image 3.
        /// </summary>
        private float layerSpeed;

        private int width;
        private int imageIndex;
        private int layerCount;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the position of the object.
        /// </summary>
        public override Vector2 Position
        {
            set
            {
                position = value;
                // Example: with 6 layers the body sits 180 − 6·5/4 = 172.5 units below the
                // position.
                body.Position = position + new Vector2(0, 180 - layerCount * LAYER_VERTICAL_DISTANCE / 4f);
                for (int i = 0; i < layerInfos.Length; i++)
                {
                    // Even layers start at X − 20 moving right, odd layers at X moving left, and
                    // each layer sits 5 units lower than the one before. For image 3 a further
                    // 1.5^i is added, so layer 4 is 20 + 5.0625 units down.
                    layerInfos[i] = new Water.LayerInfo(new Vector2(position.X - LAYER_HORIZONTAL_OFFSET + (i % 2 == 0 ? -LAYER_HORIZONTAL_OFFSET : LAYER_HORIZONTAL_OFFSET), position.Y + LAYER_VERTICAL_DISTANCE * i + (imageIndex == 3 ? (float)Math.Pow(1.5f, i) : 0)), i % 2 == 0);
                }
                // Left edge of the full strip, centered on position.X. For example, a 256-wide
                // texture with width 4 puts it 512 left of center.
                foamRectangle.X = (int)(position.X - waveTexture.Width * width / 2.0f);
                // Puts the fill's top at layerCount × 10 below the position, e.g. 60 for six
                // layers.
                foamRectangle.Y = (int)(position.Y + layerCount * LAYER_HORIZONTAL_OFFSET);
            }
            get { return position; }
        }

        #endregion

        #region Constructor/Initialization Method

        /// <summary>
        /// Creates a new instance of the class 'Water'.
        /// </summary>
        /// <param name="newSceneManager">The scene manager</param>
        /// <param name="newWidth">The width of the water segment</param>
        /// <param name="newImageIndex">The background image to use</param>
        /// <param name="newLayerCount">The number of background layers</param>
        public Water(SceneManager newSceneManager, int newWidth, int newImageIndex, int newLayerCount) : base(newSceneManager)
        {
            width = newWidth;
            imageIndex = newImageIndex;
            layerCount = newLayerCount;

            // Half-transparent white. The default variant reuses it for the back layers as well.
            frontTintColor = new Color(255, 255, 255, 128);

            switch (imageIndex)
            {
                // Image 3 uses the red fog, moves slower and gives its back layers a more opaque
                // tint. Every other index uses the default fog.
                case 3:
                    waveTexture = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\Backgrounds" + Path.DirectorySeparatorChar + "BottomFogRed");
                    layerSpeed = 0.15f;
                    backTintColor = new Color(255, 255, 255, 192);
                    break;
                default:
                    waveTexture = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\Backgrounds" + Path.DirectorySeparatorChar + "BottomFog");
                    layerSpeed = 0.2f;
                    backTintColor = frontTintColor;
                    break;
            }

            foamTexture = Globals.ContentManager.Load<Texture2D>("Content\\Textures" + Path.DirectorySeparatorChar + "WaterFoam");
            blackTexture = Globals.ContentManager.Load<Texture2D>("Content\\Textures" + Path.DirectorySeparatorChar + "BlackWater");

            foamRectangle = new Rectangle();
            // The fill spans the whole strip and extends 5000 units down, so it covers everything
            // below the water.
            foamRectangle.Width = waveTexture.Width * width;
            foamRectangle.Height = 5000;

            layerInfos = new Water.LayerInfo[layerCount];

            this.attachable = false;
            this.saveBeforeBirds = false;

            // Must come after the textures and counts are set, because CreateBody sizes the body
            // from waveTexture.Width, width and layerCount.
            FinalizeBody();
        }

        #endregion

        #region Protected Methods

        protected override Body CreateBody()
        {
            // The body is width × texture width wide and (layerCount − 1) × 5 tall. With one layer
            // its height is zero.
            Body newBody = BodyFactory.Instance.CreateRectangleBody(sceneManager.PhysicsSimulator, (float)(width * waveTexture.Width), (float)((layerCount - 1) * LAYER_VERTICAL_DISTANCE), 1);
            newBody.IsStatic = true;
            newBody.IsRemovable = false;

            // The geometry uses (layerCount − 1) × 20 as its height, which differs from the body's
            // height.
            Geom newGeom = GeomFactory.Instance.CreateRectangleGeom(sceneManager.PhysicsSimulator, newBody, (float)(width * waveTexture.Width), (float)((layerCount - 1) * 20), 20.0f);
            // Collisions are still detected, but objects are not pushed back by the water.
            newGeom.CollisionResponseEnabled = false;

            return newBody;
        }
        
        public override void Update(GameTime gameTime)
        {
            foreach (Water.LayerInfo layerInfo in layerInfos)
            {
                // The flag is read and written on the layer object itself, which a class allows
                // through the foreach variable.
                if (layerInfo.GoingRight)
                {
                    layerInfo.Position += new Vector2(layerSpeed, 0);
                }
                else
                {
                    layerInfo.Position -= new Vector2(layerSpeed, 0);
                }

                // A layer reverses once it is more than 10 from X − 10. This keeps it swaying
                // across roughly [X − 20, X]; at speed 0.2 a full sweep takes about 100 updates.
                if (Math.Abs(layerInfo.Position.X - (position.X - LAYER_HORIZONTAL_OFFSET)) > LAYER_HORIZONTAL_OFFSET)
                {
                    layerInfo.GoingRight = !layerInfo.GoingRight;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            switch (currentScreenLayer)
            {
                case ScreenLayer.Middle:
                    // Draws at most the first two layers behind the scene. A layerCount of 1 draws
                    // only one layer here.
                    for (int i = 0; i < 2 && i < layerCount; i++)
                    {
                        for (int j = 0; j < width; j++)
                        {
                            // The origin is half the strip width, which centers each strip on the
                            // layer's X. Each later layer gets a depth 1/1000 smaller; image 3
                            // starts at 0.99 instead of 0.01 and lifts these layers 50 units.
                            spriteBatch.Draw(waveTexture, new Vector2(layerInfos[i].Position.X + (waveTexture.Width * j), layerInfos[i].Position.Y - (imageIndex == 3 ? 50 : 0)) - sceneManager.ScreenOffset, null, backTintColor, 0, new Vector2((waveTexture.Width * width) / 2f, ((layerCount + 1) * LAYER_VERTICAL_DISTANCE)), 1, SpriteEffects.None, (imageIndex == 3 ? 0.99f : 0.01f) - (((float)i) / 1000));
                        }
                    }
                    break;
                case ScreenLayer.Front:
                    // Layers from index 2 onward are drawn in front at depth 1. Fewer than three
                    // layers means nothing is drawn in this loop.
                    for (int i = 2; i < layerCount; i++)
                    {
                        for (int j = 0; j < width; j++)
                        {
                            spriteBatch.Draw(waveTexture, new Vector2(layerInfos[i].Position.X + (waveTexture.Width * j), layerInfos[i].Position.Y) - sceneManager.ScreenOffset, null, frontTintColor, 0, new Vector2((waveTexture.Width * width) / 2f, ((layerCount + 1) * LAYER_VERTICAL_DISTANCE)), 1, SpriteEffects.None, 1f);
                        }
                    }

                    // Moves the stored world rectangle to screen space for this one draw call.
                    foamRectangle.X -= (int)sceneManager.ScreenOffset.X;
                    foamRectangle.Y -= (int)sceneManager.ScreenOffset.Y;

                    if (imageIndex != 3)
                        spriteBatch.Draw(foamTexture, foamRectangle, null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0);
                    else
                        spriteBatch.Draw(blackTexture, foamRectangle, null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0);

                    // Undoes the shift so the stored rectangle stays in world coordinates for the
                    // next frame.
                    foamRectangle.X += (int)sceneManager.ScreenOffset.X;
                    foamRectangle.Y += (int)sceneManager.ScreenOffset.Y;
                    break;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Duplicates this object. Creates a new instance with the same state.
        /// </summary>
        /// <returns>The duplicated object</returns>
        public override SceneObject Duplicate()
        {
            // Copies width, image index and layer count only. The copy gets no Position here, so
            // its layers do not exist until a caller sets one.
            Water water = new Water(sceneManager, width, imageIndex, layerCount);
            return water;
        }

        /// <summary>
        /// Reads the node from the XmlNode. Parses the xmlnode and creates the appropriate object. 
        /// </summary>
        public static Water FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            // Width is required: without it no object is created and null is returned.
            XmlAttribute xmlAttribute = node.Attributes["Width"];
            if (xmlAttribute == null)
            {
                return null;
            }
            // Convert.ToInt32 throws on a value that is not a valid integer instead of returning a
            // default.
            int newWidth = Convert.ToInt32(xmlAttribute.Value);

            xmlAttribute = node.Attributes["ImageIndex"];
            // ImageIndex defaults to 1, which selects the default fog.
            int newImageIndex = xmlAttribute == null ? 1 : Convert.ToInt32(xmlAttribute.Value);

            xmlAttribute = node.Attributes["LayerCount"];
            // LayerCount defaults to 6 when the attribute is absent.
            int newLayerCount = xmlAttribute == null ? 6 : Convert.ToInt32(xmlAttribute.Value);

            Water water = new Water(sceneManager, newWidth, newImageIndex, newLayerCount);
            water.SetGenericAttributesFromXmlNode(node);
            return water;
        }

        /// <summary>
        /// Sets the XmlNode.  Sets the xmlnode with the state of the current object.
        /// </summary>
        /// <returns>The created XmlNode</returns>
        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            // The three attributes are appended only if the base class wrote its part
            // successfully. Their names match the ones read in FromXmlNode.
            if (!base.SetXMLNode(document, xmlNode))
            {
                return false;
            }

            XmlAttribute xmlAttribute = document.CreateAttribute("Width");
            xmlAttribute.Value = string.Concat(width);
            xmlNode.Attributes.Append(xmlAttribute);

            xmlAttribute = document.CreateAttribute("ImageIndex");
            xmlAttribute.Value = string.Concat(imageIndex);
            xmlNode.Attributes.Append(xmlAttribute);

            xmlAttribute = document.CreateAttribute("LayerCount");
            xmlAttribute.Value = string.Concat(layerCount);
            xmlNode.Attributes.Append(xmlAttribute); 
            
            return true;
        }

        #endregion

        #region Private Class

        /// <summary>
        /// Class that represents a water layer.
        /// </summary>
        private class LayerInfo
        {
            /// <summary>
            /// One layer's current drawing anchor. It is changed in place by Update and rebuilt by
            /// the Position setter.
            /// </summary>
            private Vector2 position;
            /// <summary>
            /// Initially true for even indexes. It flips whenever the layer leaves its sway range.
            /// </summary>
            private bool goingRight;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="newPosition">The position</param>
            /// <param name="newGoingRight">If its going right</param>
            public LayerInfo(Vector2 newPosition, bool newGoingRight)
            {
                 position = newPosition;
                 goingRight = newGoingRight;
            }

            /// <summary>
            /// Gets or sets the position.
            /// </summary>
            public Vector2 Position
            {
                set { position = value; }
                get { return position; }
            }

            /// <summary>
            /// Gets or sets 'Going right'.
            /// </summary>
            public bool GoingRight
            {
                set { goingRight = value; }
                get { return goingRight; }
            }
        }

        #endregion
    }
}
