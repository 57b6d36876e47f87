/*
 * Groups a puppet's textures into one segment that is updated, drawn, disposed and serialised as a
 * unit. The segment's rotation adds to the container puppet's rotation to give
 * AbsoluteOrientation. FromXmlNode and SetXMLNode mirror each other: the segment's own attributes
 * come first, then one "PuppetTexture" child element per texture in list order.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.PuppetTheatre
{
    public class PuppetSegment : PuppetSceneObject
    {
        public List<PuppetTexture> PuppetTextures
        {
            get { return puppetTextures; }
        }

        public Puppet ContainerPuppet
        {
            get { return containerPuppet; }
            set { containerPuppet = value; }
        }

        /// <summary>
        /// Requires ContainerPuppet to be set. FromXmlNode leaves it null for the caller to assign.
        /// </summary>
        public float AbsoluteOrientation
        {
            get { return rotation + containerPuppet.Rotation; }
        }

        public PuppetSegment(SceneManager newSceneManager,Puppet newContainerPuppet, Vector2 newPosition, Vector2 newOrigin)
            : base(newSceneManager, newPosition)
        {
            this.containerPuppet = newContainerPuppet;
            this.origin = newOrigin;

            this.puppetTextures = new List<PuppetTexture>();
        }

        /// <summary>
        /// When display is off, nothing is drawn. Otherwise textures draw in list order, each with
        /// its own sort depth.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            if (!display)
                return;

            foreach (PuppetTexture puppetTexture in this.puppetTextures)
            {
                puppetTexture.Draw(spriteBatch, currentScreenLayer, gameTime);
            }         
        }

        /// <summary>
        /// Degrees are converted to radians and added to the current rotation, so calls accumulate.
        /// For example, Rotate(90) adds about 1.5708.
        /// </summary>
        public override void Rotate(float angleDegrees)
        {
            this.rotation += MathHelper.ToRadians(angleDegrees);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            foreach (PuppetTexture puppetTexture in this.puppetTextures)
            {
                puppetTexture.Update(gameTime);
            }         
        }

        /// <summary>
        /// Disposes every texture and then drops the list and the container link. After this,
        /// Update, Draw and SetXMLNode can no longer be used.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            foreach (PuppetTexture puppetTexture in this.puppetTextures)
            {
                puppetTexture.Dispose();
            }

            this.puppetTextures = null;
            this.containerPuppet = null;
        }

        /// <summary>
        /// Builds a segment without a container puppet, then loads its generic attributes and
        /// rotation from the node. Each element child becomes a texture linked back to this
        /// segment.
        /// </summary>
        public static PuppetSegment FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            Vector2 positionOrigin;
            Vector2 rotationOrigin;
            float rotation;

            GetGenericPuppetPropertiesFromXmlNode(sceneManager, node, out positionOrigin, out rotationOrigin, out rotation);

            PuppetSegment puppetSegment = new PuppetSegment(sceneManager, null, positionOrigin, rotationOrigin);
            puppetSegment.SetGenericAttributesFromXmlNode(node);
            puppetSegment.rotation = rotation;

            foreach (XmlNode puppetTextureNode in node.ChildNodes)
            {
                // Skips whitespace, comment and other non-element nodes among the children.
                if (puppetTextureNode.NodeType != XmlNodeType.Element) continue;
                PuppetTexture puppetTexture = PuppetTexture.FromXmlNode(sceneManager, puppetTextureNode);
                // Children that PuppetTexture.FromXmlNode cannot turn into a texture are left out.
                if (puppetTexture == null) continue;
                puppetTexture.ContainerSegment = puppetSegment;
                puppetSegment.puppetTextures.Add(puppetTexture);
            }

            return puppetSegment;
        }

        /// <summary>
        /// If the base class rejects the node, returns false before writing any texture children.
        /// Otherwise it appends one element per texture, in the order that FromXmlNode reads them
        /// back.
        /// </summary>
        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            if (!base.SetXMLNode(document, xmlNode))
                return false;

            XmlNode puppetTextureNode;

            foreach (PuppetTexture puppetTexture in this.puppetTextures)
            {
                puppetTextureNode = document.CreateNode(XmlNodeType.Element, "PuppetTexture", "");
                puppetTexture.SetXMLNode(document, puppetTextureNode);
                xmlNode.AppendChild(puppetTextureNode);
            }

            return true;
        }

        private Puppet containerPuppet;
        private List<PuppetTexture> puppetTextures;

    }
}
