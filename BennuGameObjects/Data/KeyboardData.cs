/*
 * Holds one player's four keyboard bindings (left, right, chain, roll) and converts them to and
 * from XML attributes named Left, Right, Chain and Roll. FromXmlNode builds a new instance from
 * those attributes on a node. SetXMLNode writes the current keys onto a node as enum names, which
 * FromXmlNode can parse back into the same bindings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace BennuGameObjects.Data
{
    public class KeyboardData
    {
        public enum PlayerKeys { Left, Right, Chain, Roll };

        public Keys LeftKey;
        public Keys RightKey;
        public Keys ChainKey;
        public Keys RollKey;

        public KeyboardData(Keys LeftKey, Keys RightKey, Keys ChainKey, Keys RollKey)
        {
            this.LeftKey = LeftKey;
            this.RightKey = RightKey;
            this.ChainKey = ChainKey;
            this.RollKey = RollKey;
        }
        /// <summary>
        /// Returns null as soon as any of the four attributes is missing, so a partial binding
        /// never yields an object. A present attribute whose value is not a Keys name makes
        /// Enum.Parse throw instead. Matching ignores case, so a value of "space" gives Keys.Space.
        /// </summary>
        public static KeyboardData FromXmlNode(XmlNode node)
        {
            KeyboardData returnData;
            Keys newLeftKey, newRightKey, newChainKey, newRollKey;

            XmlAttribute attribute = node.Attributes["Left"];
            if (attribute == null) { return null; }
            newLeftKey = (Keys)Enum.Parse(typeof(Keys), attribute.Value, true);

            attribute = node.Attributes["Right"];
            if (attribute == null) { return null; }
            newRightKey = (Keys)Enum.Parse(typeof(Keys), attribute.Value, true);

            attribute = node.Attributes["Chain"];
            if (attribute == null) { return null; }
            newChainKey = (Keys)Enum.Parse(typeof(Keys), attribute.Value, true);

            attribute = node.Attributes["Roll"];
            if (attribute == null) { return null; }
            newRollKey = (Keys)Enum.Parse(typeof(Keys), attribute.Value, true);

            returnData = new KeyboardData(newLeftKey, newRightKey, newChainKey, newRollKey);
            return returnData;
        }

        /// <summary>
        /// The document is used only to create the attributes, so it should be the one that owns
        /// xmlNode. Attributes are appended to whatever the node already has.
        /// </summary>
        public void SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            XmlAttribute attribute = document.CreateAttribute("Left");
            // Convert.ToString gives the enum member's name, for example Keys.Left becomes "Left",
            // the form FromXmlNode parses.
            attribute.Value = Convert.ToString(LeftKey);
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("Right");
            attribute.Value = Convert.ToString(RightKey);
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("Chain");
            attribute.Value = Convert.ToString(ChainKey);
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("Roll");
            attribute.Value = Convert.ToString(RollKey);
            xmlNode.Attributes.Append(attribute);
        }
    }
}
