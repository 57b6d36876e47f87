/*
 * Draws the single-player and co-op high-score tables and, when a score slot is selected, collects
 * the players' initials from the keyboard. Setting SelectedHighScore starts entry: it records
 * whether the current mode is co-op, clears the initials and switches to PlayerOne input. KeyDown
 * appends letters to the initials. In co-op it inserts a "+" after the first three letters and
 * moves to PlayerTwo. When the string is complete it is written into the matching GameData list
 * and input returns to None. While entry is active, Draw shows a prompt overlay. It always
 * highlights the selected row in the table that matches the recorded mode.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FarseerGames.FarseerXNAGame.Scene;

using BennuGameObjects.Data;
#endregion

namespace BennuGameObjects.Menu.Extras
{
    public class HighScoresSceneObject : DrawingSceneObject
    {
        #region Structs and Enumerations

        /// <summary>
        /// While the state is None, KeyDown ignores every key and Draw shows no prompt.
        /// </summary>
        private enum InputState
        {
            None,
            PlayerOne,
            PlayerTwo
        }

        #endregion

        #region Fields

        private Color nameTextColor;
        private Color pointsTextColor;
        private Color selectedTextColor;
        /// <summary>
        /// The constructor sets this to -1, and the row loops start at 0, so nothing is highlighted
        /// until a slot is assigned.
        /// </summary>
        private int selectedHighScore;
        private Boolean selectedIsCoop;
        private InputState inputState;

        private String initials;

        #endregion

        #region Properties

        public int SelectedHighScore
        {
            get { return selectedHighScore; }
            set
            {
                selectedHighScore = value;
                // The mode is read only at assignment, so later changes to GameplayMode do not
                // change which table is highlighted or how long the initials must be.
                selectedIsCoop = GameData.GameplayMode == GameplayMode.CoOp;
                inputState = InputState.PlayerOne;
                initials = "";
            }
        }

        #endregion

        #region Constructors

        public HighScoresSceneObject(SceneManager newSceneManager)
            : base(newSceneManager, "MainMenu\\Highscores", Vector2.Zero, false, Vector2.Zero)
        {
            isFixed = false;
            position = new Vector2(20, 738);
            nameTextColor = new Color(235, 146, 46);
            pointsTextColor = new Color(255, 176, 76);
            selectedTextColor = new Color(255, 226, 126);
            sortDepth = 0.5f;

            selectedHighScore = -1;

            inputState = InputState.None;
        }

        #endregion

        #region Methods

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            base.Draw(spriteBatch, currentScreenLayer, gameTime);

            if (inputState != InputState.None)
            {
                // Covers the screen with black at alpha 32 behind the prompt text.
                spriteBatch.Draw(sceneManager.TextureCache["Fade"], Vector2.Zero, null,
                    new Color(0, 0, 0, 32), 0,
                    Vector2.Zero, 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(GameData.Fonts["Canaith"], (inputState == InputState.PlayerOne ? "Player 1" : "Player 2") + ", please input your initials.", new Vector2(120, 30), new Color(255, 224, 208), 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                spriteBatch.DrawString(GameData.Fonts["Canaith"], initials + "_", new Vector2(120, 90), new Color(255, 224, 208), 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            string playerName;

            // Single-player rows start 50 pixels below position and are 30 pixels apart. Because
            // the object is not fixed, the scene manager's screen offset is subtracted from each
            // row.
            for (int i = 0; i < GameData.Highscores.Count; i++)
            {
                spriteBatch.DrawString(GameData.Fonts["Canaith"], GameData.Highscores[i].PlayerName, position + new Vector2(30, 50 + i * 30) - (isFixed ? Vector2.Zero : sceneManager.ScreenOffset), !selectedIsCoop && selectedHighScore == i ? selectedTextColor : nameTextColor, 0, Vector2.Zero, 1, SpriteEffects.None, sortDepth - 0.01f);
                spriteBatch.DrawString(GameData.Fonts["Canaith"], GameData.Highscores[i].Points + "", position + new Vector2(180, 50 + i * 30) - (isFixed ? Vector2.Zero : sceneManager.ScreenOffset), !selectedIsCoop && selectedHighScore == i ? selectedTextColor : pointsTextColor, 0, Vector2.Zero, 1, SpriteEffects.None, sortDepth - 0.01f);
            }

            for (int i = 0; i < GameData.CoopHighscores.Count; i++)
            {
                playerName = GameData.CoopHighscores[i].PlayerName;
                // Co-op names are stored as two sets of initials joined by "+", such as "ABC+DEF".
                // The part before the "+" is drawn on one line and the part after it 20 pixels
                // lower. Co-op rows are 61 pixels apart, and the points are drawn 10 pixels down
                // so they sit between the two name lines.
                spriteBatch.DrawString(GameData.Fonts["Canaith"], playerName.Substring(0, playerName.IndexOf("+")), position + new Vector2(425, 50 + i * 61) - (isFixed ? Vector2.Zero : sceneManager.ScreenOffset), selectedIsCoop && selectedHighScore == i ? selectedTextColor : nameTextColor, 0, Vector2.Zero, 1, SpriteEffects.None, sortDepth - 0.01f);
                spriteBatch.DrawString(GameData.Fonts["Canaith"], playerName.Substring(playerName.IndexOf("+") + 1), position + new Vector2(425, 50 + 20 + i * 61) - (isFixed ? Vector2.Zero : sceneManager.ScreenOffset), selectedIsCoop && selectedHighScore == i ? selectedTextColor : nameTextColor, 0, Vector2.Zero, 1, SpriteEffects.None, sortDepth - 0.01f);
                spriteBatch.DrawString(GameData.Fonts["Canaith"], GameData.CoopHighscores[i].Points + "", position + new Vector2(575, 50 + 10 + i * 61) - (isFixed ? Vector2.Zero : sceneManager.ScreenOffset), selectedIsCoop && selectedHighScore == i ? selectedTextColor : pointsTextColor, 0, Vector2.Zero, 1, SpriteEffects.None, sortDepth - 0.01f);
            }
        }

        public bool KeyDown(Keys key)
        {
            if (inputState == InputState.None)
                return false;

            // Only the letter keys are accepted. Each Keys member from A to Z turns into its
            // single letter through ToString.
            if (key >= Keys.A && key <= Keys.Z)
            {
                initials += key.ToString();
                // In co-op, the third letter ("ABC") adds the separator and gives "ABC+". Three
                // more letters bring the length to 7 and complete the entry.
                if (inputState == InputState.PlayerOne && selectedIsCoop && initials.Length == 3)
                {
                    initials += "+";
                    inputState = InputState.PlayerTwo;
                }

                // A single-player entry is complete at 3 characters. The finished string
                // overwrites the name of the selected entry in the list for the recorded mode.
                if ((!selectedIsCoop && initials.Length == 3) || (selectedIsCoop && initials.Length == 7))
                {
                    if (selectedIsCoop)
                        GameData.CoopHighscores[selectedHighScore].PlayerName = initials;
                    else
                        GameData.Highscores[selectedHighScore].PlayerName = initials;
                    inputState = InputState.None;
                }
            }
            else if (key == Keys.Back)
            {
                // Because && binds tighter than ||, this reads (PlayerOne and not empty) or longer
                // than 4. In PlayerTwo the shortest string that can be cut is "ABC+D", so the
                // separator and player one's letters cannot be deleted.
                if (inputState == InputState.PlayerOne && initials.Length > 0 || initials.Length > 4)
                    initials = initials.Substring(0, initials.Length - 1);
            }
            
            // Returns true for any key while entry is active, including keys that change nothing.
            return true;
        }

        #endregion
    }
}
