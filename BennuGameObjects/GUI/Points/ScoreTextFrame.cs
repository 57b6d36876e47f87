/*
 * Builds a floating score label for one player: a single-line TextFrame that follows the world as
 * the view scrolls and is drawn in the overlay pass. Its initial and final colours are drawn at
 * random from a five-colour palette and always differ. The text starts in the initial colour, and
 * the final colour is stored and exposed through FinalColor. The label is shifted left and up from
 * the given point by an amount that depends on the text length and font scale.
 */
#region Using Statements
using System;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BennuGameObjects.Data;
using BennuGameObjects.GUI;
using ProjectGlobals;
#endregion

namespace BennuGameObjects.GUI.Points
{
    /// <summary>
    /// This class is displayed when an object is disabled
    /// </summary>
    public class ScoreTextFrame : TextFrame
    {
        GamePlayer ownerPlayer;
        /// <summary>
        /// Player that made the points
        /// </summary>
        public GamePlayer OwnerPlayer
        {
            get { return ownerPlayer; }
        }

        /// <summary>
        /// Shared palette for both random colour picks; the picks are indices 0 to 4 into this
        /// array.
        /// </summary>
        private static Color[] textColors = { Color.Red, Color.Green, Color.Yellow, Color.Orange, Color.Purple };

        Color initialColor;
        /// <summary>
        /// Initial color of the text
        /// </summary>
        public Color InitialColor
        {
            get { return initialColor; }
            set { initialColor = value; }
        }

        Color finalColor;
        /// <summary>
        /// Final color to change the text
        /// </summary>
        public Color FinalColor
        {
            get { return finalColor; }
            set { finalColor = value; }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newSceneManager"></param>
        /// <param name="newOwnerPlayer"></param>
        /// <param name="newPosition"></param>
        /// <param name="newScoreDescription"></param>
        /// <param name="newDisplayTime"></param>
        public ScoreTextFrame(SceneManager newSceneManager, GamePlayer newOwnerPlayer, Vector2 newPosition,
            string newScoreDescription, int newDisplayTime)
            : base(newSceneManager, newPosition, new string[] { newScoreDescription }, 0f, newDisplayTime)
        {
            // Clearing isFixed just below makes TextFrame.Draw subtract the scene's screen offset,
            // so the label stays at its world position while the view scrolls.
            ownerPlayer = newOwnerPlayer;

            //Common initialization
            isFixed = false;

            // Random.Next(n) returns 0 to n-1, so both picks are valid indices.
            int initialColorIndex = GlobalSettings.Instance.Random.Next(textColors.Length);
            int finalColorIndex = GlobalSettings.Instance.Random.Next(textColors.Length);
            // When both picks match, the final index moves one step forward and wraps from 4 to 0,
            // so the two colours always differ; for example, both picks 4 give Purple then Red.
            if (initialColorIndex == finalColorIndex)
            {
                if (finalColorIndex == textColors.Length - 1) finalColorIndex = 0;
                else finalColorIndex++;
            }
            initialColor = textColors[initialColorIndex];
            finalColor = textColors[finalColorIndex];
            // Only the RGB part of this colour lasts, because TextFrame.Update replaces its alpha
            // with the frame transparency on every tick.
            textColor = initialColor;

            // Moves the label about 5.1 pixels left per character and 12 times the font scale up;
            // "+100" at scale 1 moves 20.4 left and 12 up.
            position -= new Vector2(textLines[0].Length * 5.1f, 12 * fontScale);
            // TextFrame.Draw returns early unless the current layer matches, so this label appears
            // only in the overlay pass.
            screenLayer = ScreenLayer.Overlay; sortDepth = 0f;
        }
    }
}
