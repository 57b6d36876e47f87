/*
 * Draws one texture of a puppet segment. It places the texture by composing its own offset and
 * rotation with the segment's and then the puppet's, mirroring for horizontal flips, and finally
 * applying the puppet's scale and position. A texture belongs to a segment, which belongs to a
 * puppet, and position, orientation and drawing all read through that chain, so ContainerSegment
 * must be set before use. FromXmlNode and SetXMLNode round-trip the texture path, sprite effects
 * and tint alongside the generic puppet attributes.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.PuppetTheatre
{
    public class PuppetTexture : PuppetSceneObject
    {
        /// <summary>
        /// Segment that this texture's placement is relative to; FromXmlNode leaves it null.
        /// </summary>
        protected PuppetSegment containerSegment;
        /// <summary>
        /// Key into the scene manager's texture cache, used by Draw.
        /// </summary>
        protected string texturePath;
        protected SpriteEffects spriteEffects;
        protected Color tintColor;

        public PuppetSegment ContainerSegment
        {
            get { return containerSegment; }
            set { containerSegment = value; }
        }

        public Vector2 AbsolutePosition
        {
            get { return GetAbsolutePositionFor(position); }
        }

        /// <summary>
        /// The texture's own rotation plus the segment's absolute orientation.
        /// </summary>
        public float AbsoluteOrientation
        {
            get { return rotation + containerSegment.AbsoluteOrientation; }
        }

        public SpriteEffects SpriteEffects
        {
            get { return spriteEffects; }
            set { spriteEffects = value; }
        }

        public Color TintColor
        {
            get { return tintColor; }
            set { tintColor = value; }
        }

        public PuppetTexture(SceneManager newSceneManager, 
                             PuppetSegment newContainerSegment, 
                             Vector2 newPosition, 
                             Vector2 newOrigin, 
                             string newTexturePath)
            : base(newSceneManager, newPosition, new string[][] { new string[] { newTexturePath, newTexturePath } })
        {
            containerSegment = newContainerSegment;
            origin = newOrigin;
            texturePath = newTexturePath;
            spriteEffects = SpriteEffects.None;
            tintColor = Color.White;
        }

        /// <summary>
        /// Maps a point in the texture's local frame to world space in stages, rotating in turn
        /// about the texture origin, the puppet origin and the segment origin; each rotation is
        /// negated under a horizontal flip. With all rotations zero the origins cancel: point (5,
        /// 0) on a segment at (10, 0) gives (15, 0), and then scale 2 and puppet position (100,
        /// 100) give (130, 100).
        /// </summary>
        protected Vector2 GetAbsolutePositionFor(Vector2 point)
        {
            Puppet puppet = containerSegment.ContainerPuppet;
            Matrix matrix;

            // Rotating point around the rotation axis
            Matrix.CreateRotationZ(spriteEffects == SpriteEffects.FlipHorizontally ? -rotation : rotation, out matrix);
            Vector2 absPosition;
            Vector2.Transform(ref origin, ref matrix, out absPosition);

            // Shifting by origin minus the rotated origin makes the texture turn about its origin
            // instead of its top-left corner.
            absPosition.X = point.X - absPosition.X + origin.X;
            absPosition.Y = point.Y - absPosition.Y + origin.Y;

            // Translating to be relative to the puppet segment position
            absPosition.X += containerSegment.Position.X - puppet.Origin.X;
            absPosition.Y += containerSegment.Position.Y - puppet.Origin.Y;

            // Rotating around the puppet position
            Matrix.CreateRotationZ(spriteEffects == SpriteEffects.FlipHorizontally ? -puppet.Rotation : puppet.Rotation, out matrix);
            Vector2.Transform(ref absPosition, ref matrix, out absPosition);

            // Translating back
            absPosition.X += puppet.Origin.X;
            absPosition.Y += puppet.Origin.Y;

            // Translating to be (0,0) relative again
            absPosition.X -= containerSegment.Origin.X;
            absPosition.Y -= containerSegment.Origin.Y;

            // Rotating
            Matrix.CreateRotationZ(spriteEffects == SpriteEffects.FlipHorizontally ? -containerSegment.Rotation : containerSegment.Rotation, out matrix);
            Vector2.Transform(ref absPosition, ref matrix, out absPosition);

            // Translating back
            absPosition.X += containerSegment.Origin.X;
            absPosition.Y += containerSegment.Origin.Y;

            // Mirrors X about the puppet origin; for example, with an origin X of 50, an X of 60
            // becomes 40.
            if (spriteEffects == SpriteEffects.FlipHorizontally)
            {
                absPosition.X = 2 * puppet.Origin.X - absPosition.X;
            }

            // Scale is applied after all the rotations, and then the puppet's world position is
            // added.
            absPosition = (absPosition * puppet.Scale) + puppet.Position;

            return absPosition;
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Hidden textures and textures on another layer are skipped.
            if (!display || screenLayer != currentScreenLayer) return;

            // Fixed textures ignore the screen offset, and a flipped texture uses (texture width,
            // 0) as its draw origin.
            spriteBatch.Draw(sceneManager.TextureCache[texturePath],
                             AbsolutePosition - (isFixed ? Vector2.Zero : sceneManager.ScreenOffset),
                             null,
                             tintColor,
                             AbsoluteOrientation,
                             spriteEffects == SpriteEffects.FlipHorizontally ?
                                 new Vector2(sceneManager.TextureCache[texturePath].Width, 0) : Vector2.Zero,
                             containerSegment.ContainerPuppet.Scale,
                             spriteEffects,
                             sortDepth);
        }

        /// <summary>
        /// Takes degrees and adds them to the radian rotation, so it accumulates rather than sets.
        /// </summary>
        public override void Rotate(float angleDegrees)
        {
            rotation += MathHelper.ToRadians(angleDegrees);
        }

        public override void Dispose()
        {
            base.Dispose();

            containerSegment = null;
        }

        /// <summary>
        /// Returns null when TexturePath or SpriteEffects is missing. TintColor is optional: it is
        /// read as four comma-separated bytes R, G, B, A with whitespace trimmed, and defaults to
        /// white. The texture is built with no container segment, so the caller must assign
        /// ContainerSegment.
        /// </summary>
        public static PuppetTexture FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            Vector2 newPosition;
            Vector2 newOrigin;
            float newRotation;
            PuppetSceneObject.GetGenericPuppetPropertiesFromXmlNode(sceneManager, 
                                                                    node, 
                                                                    out newPosition, 
                                                                    out newOrigin, 
                                                                    out newRotation);

            string texturePath;
            SpriteEffects spriteEffects;
            string[] ColorArray;
            Color tintColor;
            XmlAttribute xmlAttribute;

            if ((xmlAttribute = node.Attributes["TexturePath"]) == null) return null;
            texturePath = xmlAttribute.Value;

            if ((xmlAttribute = node.Attributes["SpriteEffects"]) == null) return null;
            // The parse ignores case, and an unknown name throws.
            spriteEffects = (SpriteEffects)Enum.Parse(typeof(SpriteEffects), xmlAttribute.Value, true);

            if ((xmlAttribute = node.Attributes["TintColor"]) != null)
            {
                ColorArray = xmlAttribute.Value.Split(new Char[] { ',' });
                tintColor = new Color(Convert.ToByte(ColorArray[0].Trim()),
                                      Convert.ToByte(ColorArray[1].Trim()),
                                      Convert.ToByte(ColorArray[2].Trim()),
                                      Convert.ToByte(ColorArray[3].Trim()));
            }
            else
            {
                tintColor = Color.White;
            }

            PuppetTexture puppetTexture =
                new PuppetTexture(sceneManager, null, newPosition, newOrigin, texturePath);
            puppetTexture.SetGenericAttributesFromXmlNode(node);

            puppetTexture.SpriteEffects = spriteEffects;
            puppetTexture.TintColor = tintColor;

            return puppetTexture;
        }

        /// <summary>
        /// Writes nothing and returns false if the base fails. The tint is written as "R, G, B, A",
        /// which FromXmlNode trims back into bytes.
        /// </summary>
        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            if (!base.SetXMLNode(document, xmlNode)) return false;

            XmlAttribute attribute;

            attribute = document.CreateAttribute("TexturePath");
            attribute.Value = texturePath;
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("SpriteEffects");
            attribute.Value = Convert.ToString(spriteEffects);
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("TintColor");
            attribute.Value = tintColor.R + ", " + tintColor.G + ", " + tintColor.B + ", " + tintColor.A;
            xmlNode.Attributes.Append(attribute);

            return true;
        }
    }
}
