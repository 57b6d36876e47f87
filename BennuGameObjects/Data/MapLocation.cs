/*
 * Holds one selectable place on the map: its screen position, where its name is drawn and in what
 * color, the rectangle that accepts selection, an optional bird part, two level counts and a list
 * of high scores. FromXmlNode builds an instance from an element's attributes and child nodes, and
 * SetXMLNode writes the same attribute names back onto a given element, with colour, vectors and
 * rectangle as comma-separated numbers. LevelCount does not return a stored value directly but
 * picks the single-player or co-op count from the shared GameData.GameplayMode on every read, so
 * the same instance can report different counts as the mode changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame;

namespace BennuGameObjects.Data
{
    public class MapLocation
    {
        /// <summary>
        /// Holds the list reference handed to the constructor; only SetXMLNode reads it, writing
        /// one HighScore element per entry.
        /// </summary>
        private List<HighScore> highScores;

        private Rectangle selectionRectangle;
        private Color fontColor;

        private Vector2 position;
        private Vector2 namePosition;

        /// <summary>
        /// Both counts are always kept; LevelCount exposes just one of them at a time.
        /// </summary>
        private int levelCount;
        private int coOpLevelCount;

        private string name;
        private string birdPart;

        public Rectangle SelectionRectangle
        {
            get { return selectionRectangle; }
        }

        public Color FontColor
        {
            get { return fontColor; }
        }

        public Vector2 Position
        {
            get { return position; }
        }

        public Vector2 NamePosition
        {
            get { return namePosition; }
        }

        /// <summary>
        /// The only settable property; a new value is what SetXMLNode later writes as the Name
        /// attribute.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Null when the source element had no BirdPart attribute, in which case SetXMLNode writes
        /// none either.
        /// </summary>
        public string BirdPart
        {
            get { return birdPart; }
        }

        public int LevelCount
        {
            get 
            { 
                // Checked on each read, e.g. with levelCount 5 and coOpLevelCount 3 this returns 3
                // while the mode is CoOp and 5 in any other mode.
                if (GameData.GameplayMode == GameplayMode.CoOp)
                {
                    return coOpLevelCount; 
                }

                return levelCount; 
            }
        }

        /// <summary>
        /// Stores every argument as given with no checks; the high score list is not copied, so
        /// later changes the caller makes to that list are seen here.
        /// </summary>
        public MapLocation(string newName, string newBirdPart, Vector2 newPosition, Vector2 newNamePosition, Rectangle newSelectionRectangle, Color newFontColor, int newLevelCount, int newCoOpLevelCount, List<HighScore> newHighScores)
        {
            name = newName;
            birdPart = newBirdPart;
            position = newPosition;
            namePosition = newNamePosition;
            selectionRectangle = newSelectionRectangle;
            fontColor = newFontColor;
            levelCount = newLevelCount;
            coOpLevelCount = newCoOpLevelCount;
            highScores = newHighScores;
        }

        /// <summary>
        /// Reads attributes in a fixed order and returns null as soon as a required one is absent:
        /// Name, FontColor, Pos, NamePos, SelectionRect, LevelCount and CoOpLevelCount are
        /// required, only BirdPart is optional. An attribute that is present but badly formed is
        /// not turned into null, e.g. Convert.ToInt32 throws on it.
        /// </summary>
        public static MapLocation FromXmlNode(XmlNode node)
        {
            MapLocation newMapLocation;
            List<HighScore> newHighScores;
            Rectangle newSelectionRectangle;
            Color newFontColor;
            
            Vector2 newPosition;
            Vector2 newNamePosition;

            String newName;
            String newBirdPart;

            int newLevelCount;
            int newCoOpLevelCount;

            // This one variable is reused for every attribute lookup that follows.
            XmlAttribute nameAttribute = node.Attributes["Name"];

            if (nameAttribute == null)
            {
                return null;
            }

            newName = nameAttribute.Value;

            nameAttribute = node.Attributes["BirdPart"];

            // A missing BirdPart is allowed and just leaves the field null.
            if (nameAttribute != null)
            {
                newBirdPart = nameAttribute.Value;
            }
            else
            {
                newBirdPart = null;
            }
            
            nameAttribute = node.Attributes["FontColor"];

            if (nameAttribute == null)
            {
                return null;
            }

            newFontColor = SceneManagerFactory.ToColor(nameAttribute.Value);

            nameAttribute = node.Attributes["Pos"];

            if (nameAttribute == null)
            {
                return null;
            }

            newPosition = SceneManagerFactory.ToVector2(nameAttribute.Value);

            nameAttribute = node.Attributes["NamePos"];

            if (nameAttribute == null)
            {
                return null;
            }

            newNamePosition = SceneManagerFactory.ToVector2(nameAttribute.Value);

            nameAttribute = node.Attributes["SelectionRect"];

            if (nameAttribute == null)
            {
                return null;
            }

            newSelectionRectangle = SceneManagerFactory.ToRectangle(nameAttribute.Value);

            nameAttribute = node.Attributes["LevelCount"];
            
            if (nameAttribute == null)
            {
                return null;
            }

            // Convert.ToInt32 throws on text such as "ten" or "3000000000", so those inputs raise
            // an exception rather than returning null.
            newLevelCount = Convert.ToInt32(nameAttribute.Value);

            nameAttribute = node.Attributes["CoOpLevelCount"];
            
            if (nameAttribute == null)
            {
                return null;
            }

            newCoOpLevelCount = Convert.ToInt32(nameAttribute.Value);

            newHighScores = new List<HighScore>();

            // Each child node is handed to HighScore.FromXmlNode without checking its name, and
            // the results keep document order.
            foreach (XmlNode subNode in node.ChildNodes)
            {
                newHighScores.Add(HighScore.FromXmlNode(subNode));
            }

            newMapLocation = new MapLocation(newName, newBirdPart, newPosition, newNamePosition, newSelectionRectangle, newFontColor, newLevelCount, newCoOpLevelCount, newHighScores);
            return newMapLocation;
        }

        /// <summary>
        /// Appends attributes and child elements to xmlNode; the attributes are created by
        /// document, so xmlNode must belong to that same document for the appends to work.
        /// </summary>
        public void SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            XmlNode newXmlNode;
            XmlAttribute newXmlAttribute;

            newXmlAttribute = document.CreateAttribute("Name");
            newXmlAttribute.Value = name;
            xmlNode.Attributes.Append(newXmlAttribute);

            if (birdPart != null)
            {
                newXmlAttribute = document.CreateAttribute("BirdPart");
                newXmlAttribute.Value = birdPart;
                xmlNode.Attributes.Append(newXmlAttribute);
            }

            newXmlAttribute = document.CreateAttribute("FontColor");
            // Only R, G and B are written, e.g. "32, 8, 8", so alpha is not saved.
            newXmlAttribute.Value = fontColor.R + ", " + fontColor.G + ", " + fontColor.B;
            xmlNode.Attributes.Append(newXmlAttribute);

            newXmlAttribute = document.CreateAttribute("Pos");
            // Vectors become "X, Y", e.g. (120, 45) gives "120, 45"; float-to-text conversion here
            // follows the current culture.
            newXmlAttribute.Value = position.X + ", " + position.Y;
            xmlNode.Attributes.Append(newXmlAttribute);

            newXmlAttribute = document.CreateAttribute("NamePos");
            newXmlAttribute.Value = namePosition.X + ", " + namePosition.Y;
            xmlNode.Attributes.Append(newXmlAttribute);

            newXmlAttribute = document.CreateAttribute("SelectionRect");
            // Order is X, Y, Width, Height, e.g. "10, 20, 64, 32".
            newXmlAttribute.Value = selectionRectangle.X + ", " + selectionRectangle.Y + ", " + selectionRectangle.Width + ", " + selectionRectangle.Height;
            xmlNode.Attributes.Append(newXmlAttribute);

            newXmlAttribute = document.CreateAttribute("LevelCount");
            // Both raw counts are written whatever the current gameplay mode, unlike what the
            // LevelCount property returns.
            newXmlAttribute.Value = "" + levelCount;
            xmlNode.Attributes.Append(newXmlAttribute);

            newXmlAttribute = document.CreateAttribute("CoOpLevelCount");
            newXmlAttribute.Value = "" + coOpLevelCount;
            xmlNode.Attributes.Append(newXmlAttribute);

            // Each high score gets its own HighScore element with no namespace, added after any
            // children xmlNode already has.
            foreach (HighScore highScore in highScores)
            {
                newXmlNode = document.CreateNode(XmlNodeType.Element, "HighScore", "");

                highScore.SetXMLNode(document, newXmlNode);

                xmlNode.AppendChild(newXmlNode);
            }
        }
    }
}
