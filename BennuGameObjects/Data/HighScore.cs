/*
 * Stores a player name and point total, and converts them to and from XML attributes. FromXmlNode
 * builds an instance from a node's PlayerName and Points attributes, and SetXMLNode writes the
 * same two attributes onto a node.
 */
using System;
using System.Linq;
using System.Xml;

namespace BennuGameObjects.Data
{
    public class HighScore
    {
        public static HighScore FromXmlNode(XmlNode node)
        {
            // Returns null instead of throwing when either attribute is missing. A Points value
            // that is not an integer still makes Convert.ToInt32 throw.
            XmlAttribute playerNameAttribute = node.Attributes["PlayerName"];
            if (playerNameAttribute == null)
            {
                return null;
            }
            string playerName = playerNameAttribute.Value;

            XmlAttribute pointsAttribute = node.Attributes["Points"];

            if (pointsAttribute == null)
            {
                return null;
            }
            int points = Convert.ToInt32(pointsAttribute.Value);

            HighScore highScore = new HighScore(playerName, points);

            return highScore;
        }

        private string playerName;

        public string PlayerName
        {
            get { return playerName; }
            set { playerName = value; }
        }
        private int points;

        public int Points
        {
            get { return points; }
            set { points = value; }
        }

        public HighScore(string newPlayerName, int newPoints)
        {
            playerName = newPlayerName;
            points = newPoints;
        }

		/// <summary>
		/// The document is used only to create the attributes, so xmlNode must belong to that same
		/// document for Append to accept them.
		/// </summary>
		public void SetXMLNode( XmlDocument document, XmlNode xmlNode )
		{
			XmlAttribute nameAttribute = document.CreateAttribute("PlayerName");
			nameAttribute.Value = this.playerName;
			xmlNode.Attributes.Append( nameAttribute );

			XmlAttribute pointAttribute = document.CreateAttribute("Points");
			// Written as decimal text so that FromXmlNode can read it back with Convert.ToInt32.
			pointAttribute.Value = "" + this.points;
			xmlNode.Attributes.Append( pointAttribute );
		}
    }
}
