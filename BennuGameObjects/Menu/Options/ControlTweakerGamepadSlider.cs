/*
 * A menu slider captioned "360 Pad" that also shows whether the first current player's gamepad is
 * connected, and maps menu navigation onto slider actions. Draw lets ControlTweakerSlider draw
 * first, then adds the status text only on the slider's own screen layer. GetIdForDirection and
 * GetIdOwner serve the DirectionGuiSceneObject interface.
 */
using FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.Data;
using BennuGameObjects.Menu;

namespace BennuGameObjects.Menu.Options
{
    public class ControlTweakerGamepadSlider : ControlTweakerSlider, DirectionGuiSceneObject
    {
        public ControlTweakerGamepadSlider(SceneManager newSceneManager, Vector2 newPosition, SliderState newSliderState) : base(newSceneManager, newPosition, "360 Pad", new Vector2(138f, -8f), newSliderState)
        {
        }

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            Color textColor;
            string textString;

            base.Draw(spriteBatch, currentScreenLayer, gameTime);

            // The status text belongs only to this object's layer; base.Draw has already handled
            // its own layer check.
            if (screenLayer != currentScreenLayer)
            {
                return;
            }
            // Only GameData.CurrentPlayers[0] is checked, so at least one current player must
            // exist and the status reflects that player's gamepad index.
            if (sceneManager.GamepadInputComponent.IsConnected(GameData.CurrentPlayers[0].GamepadData.PlayerIndex))
            {
                textString = "Connected";
                textColor = Color.ForestGreen;
            }
            else
            {
                textString = "Disconnected";
                textColor = Color.Red;
            }
            // The text sits half the slider texture's width to the left and textOffset.Y down from
            // the selection body. Unless isFixed, it is shifted by ScreenOffset so it moves with
            // the scene. Its sort depth is 0.01 above the slider's.
            spriteBatch.DrawString(GameData.Fonts["Canaith"], textString, selectionBody.Position - new Vector2(sliderTexture.Width / 2, -textOffset.Y) - (isFixed ? Vector2.Zero : sceneManager.ScreenOffset), textColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, sortDepth + 0.01f);
            
        }

        #region DirectionGuiSceneObject Members

        /// <summary>
        /// Down maps to SlideRight and Up to SlideLeft. Any other direction returns -1.
        /// </summary>
        public int GetIdForDirection(FarseerXNAGame.Scene.Direction direction)
        {
            switch (direction)
            {
                case Direction.Down:
                    return (int)SliderDirectionObject.SlideRight;
                case Direction.Up:
                    return (int)SliderDirectionObject.SlideLeft;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Only the Select id resolves to this slider. Every other id, including the slide ids from
        /// GetIdForDirection, returns null.
        /// </summary>
        public SceneObject GetIdOwner(int id)
        {
            if (id == (int)SliderDirectionObject.Select)
            {
                return this;
            }
            return null;
        }

        #endregion
    }
}
