/*
 * Base for puppet-theatre scene objects, holding position, origin, rotation, a display flag and a
 * list of puppet modifiers. Update applies each modifier to the object in list order. A static
 * helper reads Pos, Origin and Rotation from XML, and Puppet.FromXmlNode uses it. SetXMLNode
 * appends Origin and Rotation after the base class's attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BennuGameObjects.PuppetTheatre.Modifiers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;

namespace BennuGameObjects.PuppetTheatre
{
    public abstract class PuppetSceneObject : SceneObject
    {
        /// <summary>
        /// PuppetModifiers hands out this list itself, so changes made through it change what
        /// Update applies.
        /// </summary>
        protected List<PuppetModifier> puppetModifiers;

        protected Vector2 position;
        protected Vector2 origin;
        protected float rotation;
        /// <summary>
        /// Starts true; Puppet.Draw draws nothing while it is false.
        /// </summary>
        protected bool display;

        public override Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        public Vector2 Origin
        {
            get
            {
                return origin;
            }
            set
            {
                origin = value;
            }
        }

        public override float Rotation
        {
            get
            {
                return rotation;
            }
            set
            {
                rotation = value;
            }
        }

        public bool Display
        {
            get
            {
                return display;
            }
            set
            {
                display = value;
            }
        }

        public List<PuppetModifier> PuppetModifiers
        {
            get
            {
                return puppetModifiers;
            }
        }

        /// <summary>
        /// Passes null texture infos to the full constructor.
        /// </summary>
        public PuppetSceneObject(SceneManager newSceneManager, Vector2 newPosition) : this(newSceneManager, newPosition, null)
        {
        }

        public PuppetSceneObject(SceneManager newSceneManager, Vector2 newPosition, string[][] newTextureInfos) : base(newSceneManager, newTextureInfos)
        {
            puppetModifiers = new List<PuppetModifier>();

            position = newPosition;
            display = true;
        }

        public override void Update(GameTime gameTime)
        {
            // Each modifier receives this object, in list order.
            foreach (PuppetModifier p in puppetModifiers)
            {
                p.Update(this, gameTime);
            }
        }

        /// <summary>
        /// Reads Pos, Origin and Rotation in that order and stops at the first one missing, leaving
        /// it and the later ones at zero. Example: a node with Pos and Rotation but no Origin
        /// yields origin (0, 0) and rotation 0.
        /// </summary>
        public static void GetGenericPuppetPropertiesFromXmlNode(SceneManager sceneManager, XmlNode node, out Vector2 position, out Vector2 origin, out float rotation)
        {
            position = origin = Vector2.Zero;
            rotation = 0.0f;

            XmlAttribute posAttr = node.Attributes["Pos"];
            if (posAttr == null) return;
            position = posAttr.Value.ToVector2();

            XmlAttribute originAttr = node.Attributes["Origin"];
            if (originAttr == null) return;
            origin = originAttr.Value.ToVector2();

            XmlAttribute rotationAttr = node.Attributes["Rotation"];
            if (rotationAttr == null) return;
            // Parsed with the invariant culture so the same text reads the same under any system
            // locale.
            rotation = Convert.ToSingle(rotationAttr.Value, Globals.InvariantCultureInfo);
        }

        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            if (base.SetXMLNode(document, xmlNode) == false) return false;

            XmlAttribute attribute;
            attribute = document.CreateAttribute("Origin");
            // Origin is written as X and Y in invariant culture joined by ", ", and Rotation
            // likewise in invariant culture, matching the invariant parsing used when Rotation is
            // read.
            attribute.Value = origin.X.ToString(Globals.InvariantCultureInfo) + ", " + origin.Y.ToString(Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("Rotation");
            attribute.Value = rotation.ToString(Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);

            return true;
        }
    }
}
