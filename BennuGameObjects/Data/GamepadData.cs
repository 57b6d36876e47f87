/*
 * Holds the input state kept for one gamepad player: the player index, the current and previous
 * pressed button, the times of the last press and the last selection, and the previous thumbstick
 * readings. The constructor sets both timestamps to the current time and calls ResetData, which
 * puts the angle fields at extreme values. FromXmlNode and SetXMLNode round-trip only the
 * PlayerIndex attribute. Button, time and thumbstick state are never written to or read from XML.
 */
#region Using Statements
using System;
using System.Linq;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
#endregion

namespace BennuGameObjects.Data
{
    public class GamepadData
    {
        #region Fields

        private PlayerIndex playerIndex;
        private Buttons? pressedGamepadButton;
        private Buttons? previousPressedGamepadButton;
        private DateTime lastPressTime;
        private DateTime lastSelectionTime;

        #endregion

        #region Properties

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
            set { playerIndex = value; }
        }

        public Buttons? PressedGamepadButton
        {
            get { return pressedGamepadButton; }
            set { pressedGamepadButton = value; }
        }

        public Buttons? PreviousPressedGamepadButton
        {
            get { return previousPressedGamepadButton; }
            set { previousPressedGamepadButton = value; }
        }

        public DateTime LastPressTime
        {
            get { return lastPressTime; }
            set { lastPressTime = value; }
        }

        public DateTime LastSelectionTime
        {
            get { return lastSelectionTime; }
            set { lastSelectionTime = value; }
        }

        public float PreviousTsX
        {
            get;
            set;
        }

        public float PreviousTsY
        {
            get;
            set;
        }

        public float PreviousThumbAngle
        {
            get;
            set;
        }

        public float PreviousAngleDiff
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public GamepadData(PlayerIndex newPlayerIndex)
        {
            playerIndex = newPlayerIndex;
            lastPressTime = DateTime.Now;
            lastSelectionTime = DateTime.Now;

            ResetData();
        }

        #endregion

        public void ResetData()
        {
            // The angle difference starts at the largest float and the angle at the smallest, so
            // the first real reading always differs from them. Calling ResetData again returns
            // both fields to these values.
            PreviousAngleDiff = Single.MaxValue;
            PreviousThumbAngle = Single.MinValue;
        }

        public static GamepadData FromXmlNode(XmlNode node)
        {
            XmlAttribute playerIndexAttribute = node.Attributes["PlayerIndex"];

            // A node without a PlayerIndex attribute yields null rather than an object, so callers
            // must check the result.
            if (playerIndexAttribute == null)
                return null;

            // The parse ignores case, so "one" and "One" give the same value. A string that names
            // no PlayerIndex member makes Enum.Parse throw.
            PlayerIndex playerIndex = (PlayerIndex)Enum.Parse(typeof(PlayerIndex), playerIndexAttribute.Value, true);
            GamepadData gamepadData = new GamepadData(playerIndex);

            return gamepadData;
        }

        public void SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            XmlAttribute playerIndexAttribute = document.CreateAttribute("PlayerIndex");
            // Converting the enum gives its member name, for example "One", which is the form
            // FromXmlNode parses back.
            playerIndexAttribute.Value = Convert.ToString(playerIndex);
            xmlNode.Attributes.Append(playerIndexAttribute);
        }
    }
}
