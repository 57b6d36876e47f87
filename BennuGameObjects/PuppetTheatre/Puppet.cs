/*
 * A puppet made of named segments, which are drawn, updated and disposed along with it; nothing is
 * drawn while Display is false. FromXmlNode builds a puppet from the Pos, Origin, Rotation and
 * Scale attributes plus one segment per child element, keyed by its Key attribute. SetXMLNode
 * writes Scale and those keyed segment children back out.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.PuppetTheatre
{
    public class Puppet : PuppetSceneObject
    {
        /// <summary>
        /// Segments keyed by the Key attribute they are loaded and saved under; keys must be
        /// unique.
        /// </summary>
        private Dictionary<String, PuppetSegment> puppetSegments;

        private float scale;

        public Dictionary<String, PuppetSegment> PuppetSegments
        {
            get
            {
                return puppetSegments;
            }
        }

        public float Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
            }
        }

        public Puppet(SceneManager newSceneManager, Vector2 newPosition, Vector2 newOrigin) : base(newSceneManager, newPosition)
        {
            origin = newOrigin;
            puppetSegments = new Dictionary<String, PuppetSegment>();
            scale = 1.0f;
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            if (!display) return;

            if (puppetSegments != null)
            {
                foreach (PuppetSegment segment in puppetSegments.Values)
                {
                    segment.Draw(spriteBatch, currentScreenLayer, gameTime);
                }
            }
        }

        /// <summary>
        /// Adds percentage to scale as a plain amount and ignores any change that would leave scale
        /// at zero or below. Example: 0.3 with -0.5 stays 0.3, while 0.3 with -0.2 becomes 0.1.
        /// </summary>
        public override void Resize(float percentage)
        {
            if (scale + percentage > 0)
            {
                scale += percentage;
            }
        }

        /// <summary>
        /// Rotation is kept in radians and wrapped by at most one full turn per call. Example: 350°
        /// plus 20° gives the radian value of 370°, which wraps to 10°.
        /// </summary>
        public override void Rotate(float angleDegrees)
        {
            rotation += MathHelper.ToRadians(angleDegrees);
            if (rotation > Math.PI * 2)
            {
                rotation -= MathHelper.TwoPi;
            }
            else if (rotation < 0)
            {
                rotation += MathHelper.TwoPi;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // base.Update runs the puppet modifiers before the segments update.
            base.Update(gameTime);

            if (puppetSegments != null)
            {
                foreach (PuppetSegment segment in puppetSegments.Values)
                {
                    segment.Update(gameTime);
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            // Base disposal runs first, then each segment.
            foreach (PuppetSegment segment in puppetSegments.Values)
            {
                segment.Dispose();
            }
        }

        public static SceneObject FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            Vector2 position, origin;
            float rotation;
            GetGenericPuppetPropertiesFromXmlNode(sceneManager, node, out position, out origin, out rotation);

            float scale;
            XmlAttribute scaleAttr = node.Attributes["Scale"];
            // Without a Scale attribute no puppet is built and null is returned.
            if (scaleAttr == null) return null;
            scale = Convert.ToSingle(scaleAttr.Value, Globals.InvariantCultureInfo);

            Puppet newPuppet = new Puppet(sceneManager, position, origin);
            newPuppet.SetGenericAttributesFromXmlNode(node);
            newPuppet.rotation = rotation;
            newPuppet.Scale = scale;

            // Every child element becomes a segment whatever its name, and text or comment nodes
            // are skipped. A missing Key attribute fails when reading Value, and a repeated key
            // makes Dictionary.Add throw.
            foreach (XmlNode segmentNode in node.ChildNodes)
            {
                if (segmentNode.NodeType != XmlNodeType.Element) continue;
                PuppetSegment newPuppetSegment = PuppetSegment.FromXmlNode(sceneManager, segmentNode);
                // Each segment is linked back to its puppet before it is stored.
                newPuppetSegment.ContainerPuppet = newPuppet;
                newPuppet.puppetSegments.Add(segmentNode.Attributes["Key"].Value, newPuppetSegment);
            }

            return newPuppet;
        }

        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            // If the base class declines to write the node, nothing more is added and false is
            // returned.
            if (base.SetXMLNode(document, xmlNode) == false) return false;
            
            XmlAttribute attribute;
            attribute = document.CreateAttribute("Scale");
            attribute.Value = scale.ToString(Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);

            // Writes one PuppetSegment element per key, with the key in its Key attribute so
            // FromXmlNode can rebuild the same dictionary.
            foreach (String key in puppetSegments.Keys)
            {
                PuppetSegment puppetSegment = puppetSegments[key];

                XmlNode childNode = document.CreateNode(XmlNodeType.Element, "PuppetSegment", "");
                attribute = document.CreateAttribute("Key");
                attribute.Value = key;
                childNode.Attributes.Append(attribute);

                puppetSegment.SetXMLNode(document, childNode);
                xmlNode.AppendChild(childNode);
            }

            return true;
        }
    }
}
