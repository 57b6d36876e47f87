/*
 * Draws a Frame that holds one or more lines of text, stacked vertically in a named font, and
 * reads and writes its settings as XML attributes. Both constructors call Initialize for the same
 * defaults. Update copies the frame transparency into the text alpha so the text fades with the
 * frame. Draw skips hidden or waiting frames and draws the base frame before the text. FromXmlNode
 * reads the same attribute names that SetXMLNode writes, and each line in the TextLines attribute
 * is separated by ';'.
 */
#region Using Statements
using System;
using System.Linq;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
#endregion

namespace BennuGameObjects.GUI
{
    /// <summary>
    /// This class displays a frame (which may be capable of being dragged) with
    /// some text that can be different on each line
    /// </summary>
    public class TextFrame : Frame
    {
        //Text lines
        protected string[] textLines;

        /// <summary>
        /// Passed to DrawString as the glyph scale; it does not change line spacing, which comes
        /// from fontSpacingY.
        /// </summary>
        protected float fontScale;
        /// <summary>
        /// Font scale
        /// </summary>
        public float FontScale
        {
            get { return fontScale; }
            set { fontScale = value; }
        }

        /// <summary>
        /// Vertical step in pixels between lines: line i is drawn i times this value below the
        /// first line.
        /// </summary>
        protected float fontSpacingY;
        /// <summary>
        /// Vertical spacing between text lines
        /// </summary>
        public float FontSpacingY
        {
            get { return fontSpacingY; }
            set { fontSpacingY = value; }
        }

        /// <summary>
        /// Update overwrites the alpha on every tick, so only the RGB set here lasts.
        /// </summary>
        protected Color textColor;
        /// <summary>
        /// Color of the text
        /// </summary>
        public Color TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        /// <summary>
        /// Key into GameData.Fonts; Draw indexes that collection with it on every frame.
        /// </summary>
        protected string fontName;
        /// <summary>
        /// Name of the font
        /// </summary>
        public string FontName
        {
            get { return fontName; }
            set { fontName = value; }
        }

        /// <summary>
        /// Text lines
        /// </summary>
        public string[] TextLines
        {
            get { return textLines; }
            set { textLines = value; }
        }

        /// <summary>
        /// Common initialization
        /// </summary>
        /// <param name="newTextLines">Text lines</param>
        private void Initialize(string[] newTextLines)
        {
            // The array reference is stored as given, so later changes to the caller's array show
            // up in the drawn text.
            textLines = newTextLines;

            fontScale = 1;
            fontSpacingY = 23;
            // Starts as fully transparent white; Update then drives the alpha from the frame
            // transparency.
            textColor = new Color(255, 255, 255, 0);
            fontName = "Canaith";
            // Fixed frames are drawn in screen coordinates; subclasses such as ScoreTextFrame
            // clear this so they scroll with the world.
            isFixed = true;
        }

        /// <summary>
        /// Constructor that doesn't support dragging of the frame
        /// </summary>
        /// <param name="newSceneManager"></param>
        /// <param name="newPosition"></param>
        /// <param name="newTextLines"></param>
        /// <param name="newWaitingTime"></param>
        /// <param name="newDisplayTime"></param>
        public TextFrame(SceneManager newSceneManager, Vector2 newPosition, string[] newTextLines, float newWaitingTime, float newDisplayTime)
            : base(newSceneManager, newPosition, newWaitingTime, newDisplayTime)
        {
            Initialize(newTextLines);
        }

        /// <summary>
        /// Constructor that supports dragging of the frame
        /// </summary>
        /// <param name="newSceneManager"></param>
        /// <param name="newPosition"></param>
        /// <param name="newSizeX"></param>
        /// <param name="newSizeY"></param>
        /// <param name="newTextLines"></param>
        /// <param name="newWaitingTime"></param>
        /// <param name="newDisplayTime"></param>
        public TextFrame(SceneManager newSceneManager, Vector2 newPosition, int newSizeX, int newSizeY, 
            string[] newTextLines, float newWaitingTime, float newDisplayTime)
            : base(newSceneManager, newPosition, newSizeX, newSizeY, newWaitingTime, newDisplayTime)
        {
            Initialize(newTextLines);
        }

        /// <summary>
        /// Draw the object
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="currentScreenLayer"></param>
        /// <param name="gameTime"></param>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Nothing is drawn on other layers or while the frame is Hidden or Waiting, so no text
            // shows during the waiting time.
            if (screenLayer != currentScreenLayer || currentState == Frame.CurrentState.Hidden || currentState == Frame.CurrentState.Waiting) return;

            base.Draw(spriteBatch, currentScreenLayer, gameTime);

            //Draw text
            for (int i = 0; i < textLines.Length; i++)
            {
                spriteBatch.DrawString(Data.GameData.Fonts[fontName], textLines[i], position + new Vector2(0,
                        i * fontSpacingY) +
                        new Vector2(22, 22) -
                        (isFixed ? Vector2.Zero : sceneManager.ScreenOffset),
                        textColor, 0,
                        new Vector2(0, 0), fontScale,
                        SpriteEffects.None, sortDepth - 0.01f);
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // base.Update runs first so that this reads the transparency it has just set.
            textColor.A = transparency;
        }

        /// <summary>
        /// A missing Pos returns null, but missing TextLines throws; every other attribute falls
        /// back to a default.
        /// </summary>
        public static TextFrame FromXmlNode(SceneManager sceneManager, XmlNode node)
        {
            XmlAttribute attrib = node.Attributes["Pos"];
            if (attrib == null) return null;
            Vector2 newPos = SceneManagerFactory.ToVector2(attrib.Value);

            attrib = node.Attributes["TextLines"];
            if (attrib == null) throw new Exception("Text lines are mandatory");
            // Splitting on ';' means a line cannot contain a semicolon; "a;b" gives two lines, and
            // an empty value gives one empty line.
            string[] newTextLines = attrib.Value.Split(';');

            float newWaitingTime;
            attrib = node.Attributes["WaitingTime"];
            if (attrib != null)
            {
                // Invariant culture makes "0.5" parse the same way under any system locale.
                newWaitingTime = Convert.ToSingle(attrib.Value, Globals.InvariantCultureInfo);
            }
            else newWaitingTime = 0;

            float newDisplayTime;
            // A missing DisplayTime passes -1 to the Frame constructor.
            attrib = node.Attributes["DisplayTime"];
            if (attrib != null)
            {
                newDisplayTime = Convert.ToSingle(attrib.Value, Globals.InvariantCultureInfo);
            }
            else newDisplayTime = -1;

            float newFontScale;
            attrib = node.Attributes["FontScale"];
            if (attrib != null)
            {
                newFontScale = Convert.ToSingle(attrib.Value, Globals.InvariantCultureInfo);
            }
            else newFontScale = 1;

            float newFontSpacingY;
            // The XML default is 25, which differs from the 23 that Initialize sets for frames
            // built in code.
            attrib = node.Attributes["FontSpacingY"];
            if (attrib != null)
            {
                newFontSpacingY = Convert.ToSingle(attrib.Value, Globals.InvariantCultureInfo);
            }
            else newFontSpacingY = 25;

            Color newTextColor;
            // A missing colour gives this brown rather than Initialize's white; its alpha is
            // replaced by Update anyway.
            attrib = node.Attributes["TextColor"];
            if (attrib != null)
            {
                newTextColor = Globals.ToColor(attrib.Value);
            }
            else newTextColor = new Color(132, 84, 38);

            TextFrame textFrame = new TextFrame(sceneManager, newPos, newTextLines, newWaitingTime, newDisplayTime);
            // Generic attributes are applied first, then the font settings, and Start is called
            // only after every property has been set.
            textFrame.SetGenericAttributesFromXmlNode(node);
            textFrame.FontScale = newFontScale;
            textFrame.FontSpacingY = newFontSpacingY;
            textFrame.TextColor = newTextColor;
            textFrame.Start();
            return textFrame;
        }

        /// <summary>
        /// Appends this frame's attributes after the base ones, using the names FromXmlNode reads.
        /// Lines {"a","b"} are written as "a;b". It always returns true.
        /// </summary>
        public override bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            base.SetXMLNode(document, xmlNode);
            XmlAttribute attribute;
            string textLinesString = "";
            for (int i = 0; i < textLines.Length; ++i)
            {
                textLinesString += (i > 0 ? ";" : "") + textLines[i];
            }
            attribute = document.CreateAttribute("TextLines");
            attribute.Value = textLinesString;
            xmlNode.Attributes.Append(attribute);
            attribute = document.CreateAttribute("WaitingTime");
            attribute.Value = Convert.ToString(waitingTime,Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);
            attribute = document.CreateAttribute("DisplayTime");
            attribute.Value = Convert.ToString(displayTime, Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);
            attribute = document.CreateAttribute("FontScale");
            attribute.Value = Convert.ToString(fontScale, Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);
            attribute = document.CreateAttribute("FontSpacingY");
            attribute.Value = Convert.ToString(fontSpacingY,Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);
            attribute = document.CreateAttribute("TextColor");
            // Uses Globals.ToString, the writing counterpart of the Globals.ToColor call in
            // FromXmlNode.
            attribute.Value = Globals.ToString(textColor);
            xmlNode.Attributes.Append(attribute);
            return true;
        }
    }
}
