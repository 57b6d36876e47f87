/*
 * Abstract base for menu sliders: it draws a slider texture with a caption and pairs it with a
 * physics body that acts as the selectable hit area. That body is a 110 by 65 rectangle shifted
 * right so its right edge lines up with the texture's right edge, and Position converts between
 * the texture center and the body center. Subclasses react to state changes through
 * OnSliderStateChange and to keys through KeyDown. AddToScene and RemoveFromScene put the body
 * into the physics simulator and take it out again.
 */
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BennuGameObjects.Data;

namespace BennuGameObjects.Menu.Options {
    public abstract class ControlTweakerSlider : SceneObject {
        #region SliderState enum
        public enum SliderState { Extended, Extending, Retracting, Retracted }
        #endregion

        protected Body selectionBody;
        protected Texture2D sliderTexture;
        protected Vector2 textOffset;
        protected Vector2 selectionDimensions;
        protected string text;
        protected Color textColor;
        /// <summary>
        /// Setting this through CurrentState runs OnSliderStateChange; the constructor assigns the
        /// field directly, so the hook does not run for the starting state.
        /// </summary>
        protected SliderState currentState;

        #region Properties
        public Texture2D Texture {
            get { return sliderTexture; }
        }

        public Body SelectionBody {
            get { return selectionBody; }
            set { selectionBody = value; }
        }

        /// <summary>
        /// Position is the texture center, and the body sits (Width / 2 - 55, 0) to its right. For
        /// example, a 300-wide texture gives an offset of 95, so setting Position to (100, 50) puts
        /// the body at (195, 50). Width / 2 is integer division.
        /// </summary>
        public override Vector2 Position {
            get { return selectionBody.Position - 
                                new Vector2(sliderTexture.Width / 2 - selectionDimensions.X / 2, 0); }
            set { selectionBody.Position = value + 
                                new Vector2(sliderTexture.Width / 2 - selectionDimensions.X / 2, 0); }
        }

        public SliderState CurrentState {
            get { return currentState; }
            set {
                currentState = value;
                OnSliderStateChange();
            }
        }
        #endregion

        public ControlTweakerSlider(SceneManager newSceneManager, Vector2 newPosition, string newText, 
            Vector2 newTextOffset, SliderState newCurrentState)
            : base(newSceneManager) {

            textOffset = newTextOffset;
            text = newText;
            currentState = newCurrentState;
            textColor = new Color((byte)83, (byte)37, (byte)0);

            sliderTexture = Globals.ContentManager.Load<Texture2D>(@"Content\\Textures\MainMenu\\ControlTweakerSlider");
            selectionDimensions = new Vector2(110, 65);
            selectionBody = FarseerGames.FarseerPhysics.Dynamics.BodyFactory.Instance.CreateRectangleBody(sceneManager.PhysicsSimulator,
                                                                            selectionDimensions.X, selectionDimensions.Y, 1);
            selectionBody.IgnoreGravity = true;
            selectionBody.Position = new Vector2(newPosition.X + sliderTexture.Width / 2 - selectionDimensions.X / 2,
                                                                    newPosition.Y);
            Geom selectionGeom = GeomFactory.Instance.CreateRectangleGeom(sceneManager.PhysicsSimulator, 
                                            selectionBody, selectionDimensions.X, selectionDimensions.Y);
            // Collision is turned off, so this hit area does not collide with other geometry in
            // the simulator.
            selectionGeom.CollisionEnabled = false;
        }

        protected virtual void OnSliderStateChange() {
        }

        /// <summary>
        /// Draws the texture centered on Position and the caption at Position + textOffset with a
        /// sort depth 0.01 higher. When hovered, it also draws a Selection marker 15 to the right
        /// of the body center and below the texture. The screen offset is subtracted unless the
        /// object is fixed.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime) {
            if (screenLayer != currentScreenLayer)
                return;

            spriteBatch.Draw(sliderTexture, Globals.ToIntVector(selectionBody.Position -
                new Vector2(sliderTexture.Width / 2 - selectionDimensions.X / 2, 0) +
                (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)), null, Color.White, 0f,
                new Vector2(sliderTexture.Width, sliderTexture.Height) / 2, 1f, SpriteEffects.None, sortDepth);

            spriteBatch.DrawString(GameData.Fonts["Canaith"], text,
                selectionBody.Position + textOffset -
                new Vector2(sliderTexture.Width / 2 - selectionDimensions.X / 2, 0) -
                (isFixed ? Vector2.Zero : sceneManager.ScreenOffset),
                textColor, 0f, Vector2.Zero, 1f, SpriteEffects.None,
                sortDepth + 0.01f);

            if (Hovering) {
                spriteBatch.Draw(sceneManager.TextureCache["Selection"],
                Globals.ToIntVector(selectionBody.Position - (isFixed ? Vector2.Zero : sceneManager.ScreenOffset)) +
                    new Vector2(15, sliderTexture.Height / 2f + 10),
                    null, Color.White, 0f, new Vector2(sceneManager.TextureCache["Selection"].Width,
                    sceneManager.TextureCache["Selection"].Height) / 2, 1f, SpriteEffects.None, 0.0f);
            }
        }

        public virtual void AddToScene() {
            sceneManager.PhysicsSimulator.Add(selectionBody);
        }

        public virtual void RemoveFromScene() {
            sceneManager.PhysicsSimulator.Remove(selectionBody);
        }

        public virtual bool KeyDown(Keys key) {
            return false;
        }

        #region Contains Body Method
        /// <summary>
        /// Reports this slider as the owner when the given body is its hit area; otherwise returns
        /// null.
        /// </summary>
        public override SceneObject ContainsBody(Body body) {
            if (body == selectionBody)
                return this;

            return null;
        }
        #endregion
    }
}
