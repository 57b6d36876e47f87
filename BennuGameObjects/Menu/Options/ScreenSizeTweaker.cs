#region File Description

//-----------------------------------------------------------------------------
// ScreenSizeTweaker.cs
//-----------------------------------------------------------------------------

#endregion

#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerXNAGame.Scene;
using FarseerXNAGame.Components.Input;
#endregion

namespace BennuGameObjects.Menu.Options
{
    /// <summary>
    /// This class represents the game tweaker that lets
    /// the user tweak the game screen size.
    /// </summary>
    public class ScreenSizeTweaker : DrawingSceneObject, DirectionGuiSceneObject
    {
        #region State Enum
        /// <summary>
        /// Managed the state of the tweaker.
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Released is the idle state: Update leaves the global scale alone while it holds, and
            /// GamepadStateChange falls back to it whenever no button is held or no direction is
            /// recognised.
            /// </summary>
            Released,
            Increasing,
            Decreasing
        };
        #endregion

        #region Constants
        /// <summary>
        /// The scale step applied on each Update while a direction is held; crossing the whole
        /// range from 0.7 to 1.0 takes 0.3 / 0.0025 = 120 updates.
        /// </summary>
        private const float SIZE_CHANGE_SPEED = 0.0025f;
        /// <summary>
        /// Upper and lower bounds for the shared global Scale. The 0.3 divisor in Draw equals
        /// MAX_SCALE minus MIN_SCALE, so the tweaker's rotation spans exactly this range.
        /// </summary>
        private const float MAX_SCALE = 1f;
        private const float MIN_SCALE = 0.7f;

        #endregion
        
        #region Properties

        /// <summary>
        /// Reads and writes the inherited position field directly, with no side effects.
        /// </summary>
        public override Vector2 Position
        {
            get { return this.position; }
            set { this.position = value; }
        }
        #endregion

        #region Fields

        /// <summary>
        /// The centre of the rope texture, used as the rotation origin for every rope drawn in
        /// Draw.
        /// </summary>
        private Vector2 ropeTextureOrigin = new Vector2();
        /// <summary>
        /// Spans the full rope texture width. Its height starts at 0 and is set to 1500 before each
        /// rope is drawn.
        /// </summary>
        private Rectangle sourceRectangle = new Rectangle();
        /// <summary>
        /// Written by GamepadStateChange and read by Update, so the scale keeps stepping on every
        /// update for as long as the last gamepad change left it Increasing or Decreasing.
        /// </summary>
        private State currentState = State.Released;

        /// <summary>
        /// The thumbstick values from the previous gamepad change. A stick direction only counts
        /// while it holds or moves further from centre, so letting the stick spring back does not
        /// reverse the change.
        /// </summary>
        private float previousTsX = 0;
        private float previousTsY = 0;

        /// <summary>
        /// Drawn only while hovering, but updated on every Update.
        /// </summary>
        private GUI.ImageTextFrame helpTextFrame = null;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new tweaker.
        /// </summary>
        /// <param name="newSceneManager">The scene manager.</param>
        public ScreenSizeTweaker(SceneManager newSceneManager) :
            base(newSceneManager, "MainMenu\\ScreenSizeTweaker", Vector2.Zero, false,
            Vector2.Zero)
        {
            // A fixed placement on the menu; the constructor passes Vector2.Zero to the base and
            // then overrides it here.
            position = new Vector2(183, 731);
                        
            // Draw treats the Front and Top layers differently: the body, label and ropes go on
            // Front, and the corner edges go on Top.
            screenLayer = ScreenLayer.Front;

            // Requires "MainMenuButtonRope" to be in the texture cache already; a missing key
            // makes the dictionary lookup throw.
            ropeTextureOrigin = new Vector2(
            sceneManager.TextureCache[
                "MainMenuButtonRope"].Width / 2f,
            sceneManager.TextureCache[
                "MainMenuButtonRope"].Height / 2f);

            // The height of 0 is only a starting value, since Draw sets it before each use.
            sourceRectangle = new Rectangle(
                0, // x
                0, // y
                sceneManager.TextureCache[
                 "MainMenuButtonRope"].Width,
                0); // height

            currentState = State.Released;

            // Runs last so that sceneManager and the base state are ready when the frame and its
            // icons are built.
            InitializeHelpTextFrame();
        }

        
        /// <summary>
        /// Initializes the Help Text Frame.
        /// </summary>
        private void InitializeHelpTextFrame()
        {
            // Two icons placed inside the gaps left in the help text. IsFixed is false, so they
            // move with the screen offset.
            DrawingSceneObject[] images = new DrawingSceneObject[]
            {  
                new DrawingSceneObject(sceneManager,"GUI\\Gamepad\\xboxControllerButtonASmall",
                Vector2.Zero, false, Vector2.Zero)
                {
                    Position = new Vector2(102,1053),
                    IsFixed = false
                },
                new DrawingSceneObject(sceneManager,"GUI\\Gamepad\\xboxControllerLeftThumbstickSmall",
                Vector2.Zero, false, Vector2.Zero)
                {
                    Position = new Vector2(427,1030),
                    IsFixed = false
                }
                


            };

            // The runs of spaces in the sentence leave room for the two icons positioned above.
            helpTextFrame = new BennuGameObjects.GUI.ImageTextFrame(sceneManager,new Vector2(40,1040),
           new string[]{  "Hold      and press up or down on the           to change screen size."}, images,
                0,-1) {ScreenLayer=ScreenLayer.Top,
                TextColor = new Color((byte)255, (byte)171, (byte)118), IsFixed = false };

            // Started here so the frame is ready the first time the player hovers over the
            // tweaker.
            helpTextFrame.Start();

        }

        /// <summary>
        /// Each texture is loaded only if the shared cache lacks its key, so later instances reuse
        /// the first load.
        /// </summary>
        protected override void PreloadTextures(Dictionary<string, Texture2D> textureCache)
        {
            base.PreloadTextures(textureCache);

            if (!textureCache.ContainsKey("ScreenSizeTweakerEdges"))
                textureCache["ScreenSizeTweakerEdges"] =
                    Globals.ContentManager.Load<Texture2D>(@"Content\Textures\MainMenu\ScreenSizeTweakerEdges");

            if (!textureCache.ContainsKey("ScreenSizeTweakerLabel"))
                textureCache["ScreenSizeTweakerLabel"] =
                    Globals.ContentManager.Load<Texture2D>(@"Content\Textures\MainMenu\ScreenSizeTweakerLabel");

        }

        #endregion

        #region Drawing
        /// <summary>
        /// Draws the sceneObject.
        /// </summary>
        /// <param name="spriteBatch">The spriteBatch.</param>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer,
            GameTime gameTime)
        {
            // The help frame gets the same layer pass as this object and is skipped entirely when
            // not hovering.
            if (hovering)
                helpTextFrame.Draw(spriteBatch, currentScreenLayer, gameTime);

            base.Draw(spriteBatch, currentScreenLayer, gameTime);

            // Top layer: one edge texture is drawn four times, rotated 0, 90, 180 and -90 degrees
            // about its top-left corner. The copies sit at (0,513), (800,513), (800,SceneHeight)
            // and (0,SceneHeight). ToIntVector snaps each copy to whole pixels.
            if (currentScreenLayer == ScreenLayer.Top)
            {
                spriteBatch.Draw(
                    sceneManager.TextureCache["ScreenSizeTweakerEdges"],
                    Globals.ToIntVector(
                    new Vector2(0, 513) + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)),
                    null,
                    tintColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);


                spriteBatch.Draw(
                    sceneManager.TextureCache["ScreenSizeTweakerEdges"],
                    Globals.ToIntVector(
                    new Vector2(800, 513) + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)),
                    null,
                    tintColor, MathHelper.ToRadians(90f), Vector2.Zero, 1f, SpriteEffects.None, 0f);

                spriteBatch.Draw(
                  sceneManager.TextureCache["ScreenSizeTweakerEdges"],
                  Globals.ToIntVector(
                  new Vector2(800, sceneManager.PhysicsSimulator.SceneHeight) + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)),
                  null,
                  tintColor, MathHelper.ToRadians(180f), Vector2.Zero, 1f, SpriteEffects.None, 0f);


                spriteBatch.Draw(
                  sceneManager.TextureCache["ScreenSizeTweakerEdges"],
                  Globals.ToIntVector(
                  new Vector2(0, sceneManager.PhysicsSimulator.SceneHeight) + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)),
                  null,
                  tintColor, MathHelper.ToRadians(-90f), Vector2.Zero, 1f, SpriteEffects.None, 0f);

            }

            else if (currentScreenLayer == ScreenLayer.Front)
            {
                    // Maps the global scale to a rotation angle. At 1.0 this gives (π/2·0)/0.3 =
                    // 0; at 0.85 it gives (π/2·0.15)/0.3 = π/4; at 0.7 it gives π/2. The tweaker
                    // therefore turns a quarter turn across the allowed range.
                    orientation = (MathHelper.PiOver2 *
                        (1 - ProjectGlobals.GlobalSettings.Instance.Scale)) / 0.3f;

                    // The label is drawn unrotated at a fixed offset from the position, so it does
                    // not follow the orientation.
                    spriteBatch.Draw(
                    sceneManager.TextureCache["ScreenSizeTweakerLabel"],
                    position + new Vector2(118, 49) + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset),
                    null,
                    tintColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
             

                   
                    // draw the ropes
                    Vector2 attachmentPointA;
                    Vector2 direction;

                    // Each rope end is a local point on the tweaker rotated with it. The point is
                    // shifted so the pivot, textureOrigin plus a small per-rope offset, becomes
                    // the origin, rotated by orientation, then shifted back and moved to the
                    // object's position.
                    Vector2 textureOffset = textureOrigin + new Vector2(8, -4);
                    attachmentPointA = new Vector2(102f, 55) - textureOffset;

                    attachmentPointA = Vector2.Transform(attachmentPointA,
                        Matrix.CreateRotationZ(orientation));
                    attachmentPointA += position + textureOffset;
                    // This rope aims at the corner (800,513). Atan2 gives the angle of the line
                    // from that corner to the rope end, and the extra 90 degrees stands the
                    // vertical rope texture along that line.
                    direction = attachmentPointA -
                        new Vector2(800f, 513f);
                    // A height of 1500 is set before every rope draw so each one uses the same
                    // long strip of the texture.
                    sourceRectangle.Height = 1500;

                    // Unlike the Top-layer edges, the ropes subtract ScreenOffset whether or not
                    // isFixed is set, and their positions are not snapped to integers.
                    spriteBatch.Draw(
                        sceneManager.TextureCache["MainMenuButtonRope"],
                        attachmentPointA - sceneManager.ScreenOffset,
                        sourceRectangle,
                       tintColor, (float)Math.Atan2(direction.Y, direction.X) +
                       MathHelper.ToRadians(90.0f), ropeTextureOrigin, 1f, SpriteEffects.None, 0f);

                   



                    // The second rope runs to the bottom-left corner (0, SceneHeight).
                    textureOffset = textureOrigin + new Vector2(-4, 7);
                    attachmentPointA = new Vector2(21, 65) - textureOffset;
                    attachmentPointA = Vector2.Transform(attachmentPointA,
                        Matrix.CreateRotationZ(orientation));
                    attachmentPointA += position + textureOffset;
                    direction = attachmentPointA -
                        new Vector2(0f, sceneManager.PhysicsSimulator.SceneHeight);
                    sourceRectangle.Height = 1500;

                    spriteBatch.Draw(
                        sceneManager.TextureCache["MainMenuButtonRope"],
                        attachmentPointA - sceneManager.ScreenOffset,
                        sourceRectangle,
                       tintColor,
                        (float)Math.Atan2(direction.Y, direction.X) +
                       MathHelper.ToRadians(90.0f), ropeTextureOrigin, 1f, SpriteEffects.None, 0f);

                    // The third rope runs to the top-left corner (0, 513).
                    textureOffset = textureOrigin + new Vector2(-6, -8);
                    attachmentPointA = new Vector2(54, 18) - textureOffset;

                    attachmentPointA = Vector2.Transform(attachmentPointA,
                        Matrix.CreateRotationZ(orientation));
                    attachmentPointA += position + textureOffset;
                    direction = attachmentPointA -
                        new Vector2(0f, 513f);
                    sourceRectangle.Height = 1500;

                    spriteBatch.Draw(
                        sceneManager.TextureCache["MainMenuButtonRope"],
                        attachmentPointA - sceneManager.ScreenOffset,
                        sourceRectangle,
                        tintColor,
                        (float)Math.Atan2(direction.Y, direction.X) +
                       MathHelper.ToRadians(90.0f), ropeTextureOrigin, 1f, SpriteEffects.None, 0f);

                    // The fourth rope runs to the bottom-right corner (800, SceneHeight).
                    textureOffset = textureOrigin + new Vector2(7, 4);
                    attachmentPointA = new Vector2(64f, 99) - textureOffset;

                    attachmentPointA = Vector2.Transform(attachmentPointA,
                        Matrix.CreateRotationZ(orientation));
                    attachmentPointA += position + textureOffset;
                    direction = attachmentPointA -
                        new Vector2(800f, (float)sceneManager.PhysicsSimulator.SceneHeight);
                    sourceRectangle.Height = 1500;

                    spriteBatch.Draw(
                        sceneManager.TextureCache["MainMenuButtonRope"],
                        attachmentPointA - sceneManager.ScreenOffset,
                        sourceRectangle,
                       tintColor, (float)Math.Atan2(direction.Y, direction.X) +
                       MathHelper.ToRadians(90.0f), ropeTextureOrigin, 1f, SpriteEffects.None, 0f);


                    // The selection mark is centred on its own texture at position + 58·(1,1) +
                    // 66·(0,1), which is position + (58,124) in screen space.
                    if (hovering)
                    {
                        spriteBatch.Draw(
                            sceneManager.TextureCache["Selection"],
                           Globals.ToIntVector(position - sceneManager.ScreenOffset) +58f* new Vector2(1,1) + 66f * new Vector2(0,1),
                       null, tintColor, 0, new Vector2(
                            sceneManager.TextureCache["Selection"].Width,
                            sceneManager.TextureCache["Selection"].Height) / 2f,
                       1f, SpriteEffects.None, 0f);

                    }
                
            }
        }
        #endregion

        #region Input

        public override void GamepadStateChange(GamePadState gamepadState)
        {
            base.GamepadStateChange(gamepadState);

            // The state can only leave Released while GetPressedButton reports some held button.
            // Without one, any direction input is ignored and the stick history is not updated.
            if (!GamepadInputComponent.GetPressedButton(gamepadState).HasValue)
            {
                currentState = State.Released;
                return;
            }

            float tsX = gamepadState.ThumbSticks.Left.X;
            float tsY = gamepadState.ThumbSticks.Left.Y;

            // && binds tighter than ||, so each stick test pairs a sign check with a trend check.
            // For example, tsY going from 0.8 to 0.6 is easing back, so it neither increases nor
            // decreases, and the state drops to Released. D-pad left or up, stick up, and stick
            // left all enlarge the scale.
            if (gamepadState.DPad.Left == ButtonState.Pressed ||
                        gamepadState.DPad.Up == ButtonState.Pressed
                        || tsY > 0 && tsY >= previousTsY ||
                        tsX < 0 && tsX <= previousTsX)
            {

                currentState = State.Increasing;
            }


            else if (gamepadState.DPad.Right == ButtonState.Pressed ||
                gamepadState.DPad.Down == ButtonState.Pressed
                || tsY < 0 && tsY <= previousTsY||
                tsX > 0 && tsX >= previousTsX)
            {
                // The mirror case: D-pad right or down, stick down, or stick right shrinks the
                // scale. It is checked only when no increase condition matched, so increase wins
                // when both match.
                currentState = State.Decreasing;
            }
            else
                currentState = State.Released;


            // Stored after the decision so the next gamepad change compares against these values.
            previousTsX = tsX;
            previousTsY = tsY;


        }
        #endregion

        #region Update
        /// <summary>
        /// Updates the tweaker.
        /// </summary>
        /// <param name="gameTime">A snapshot of the game's timing state.</param>
        public override void Update(GameTime gameTime)
        {
            // The frame keeps animating whether or not it is visible.
            helpTextFrame.Update(gameTime);


            // The default branch covers Released and leaves the scale untouched.
            switch (currentState)
            {
                // Do nothing 
                default:
                    break;
                        
                    

                case State.Increasing:

                    // Steps up, clamps, then recalculates. For example, 0.999 + 0.0025 = 1.0015,
                    // which is clamped to 1.0. Once at 1.0 the guard skips the whole block,
                    // including the recalculation.
                    if (ProjectGlobals.GlobalSettings.Instance.Scale
                        < MAX_SCALE)
                    {
                        ProjectGlobals.GlobalSettings.Instance.Scale +=
                            SIZE_CHANGE_SPEED;

                        if (ProjectGlobals.GlobalSettings.Instance.Scale > MAX_SCALE)
                            ProjectGlobals.GlobalSettings.Instance.Scale = MAX_SCALE;

                        // Called only when the scale actually changed, so the objects that depend
                        // on the global scale follow the new value.
                        ProjectGlobals.GlobalSettings.Instance.RecalculateScaleObjects();

                    }


                    break;

                case State.Decreasing:

                    // The mirror of the increase branch. For example, 0.701 − 0.0025 = 0.6985,
                    // which is clamped to 0.7.
                    if (ProjectGlobals.GlobalSettings.Instance.Scale >
                        MIN_SCALE)
                    {
                        ProjectGlobals.GlobalSettings.Instance.Scale -=
                            SIZE_CHANGE_SPEED;

                        if (ProjectGlobals.GlobalSettings.Instance.Scale < MIN_SCALE)
                            ProjectGlobals.GlobalSettings.Instance.Scale = MIN_SCALE;

                        ProjectGlobals.GlobalSettings.Instance.RecalculateScaleObjects();


                    }

                    break;
            }
        }
        #endregion


        #region DirectionGuiSceneObject Members

        /// <summary>
        /// Returns 1 for Up and 4 for Down; every other direction returns -1.
        /// </summary>
        public int GetIdForDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Up:
                    return 1;
                case Direction.Down:
                    return 4;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Only id 7 resolves to this object; any other id returns null.
        /// </summary>
        public SceneObject GetIdOwner(int id)
        {
            if (id == 7)
                return this;

            else return null;
        }

        #endregion
    }
}
