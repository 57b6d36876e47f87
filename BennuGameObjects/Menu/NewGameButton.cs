/*
 * Draws a main-menu new-game button made of two halves side by side. The left half picks Normal
 * difficulty and the right half picks Hard, and each half has a static physics rectangle the scene
 * can match against. ContainsBody and the directional-navigation methods move CurrentInputState
 * between the halves. OnNewGameButtonDown turns a press into either a pending confirmation or a
 * progress reset with the chosen difficulty, and Update cancels a pending confirmation once the
 * button is no longer hovered. Draw picks the sprite, help text and selection marker from that
 * same state, while AddToScene and RemoveFromScene register and unregister both bodies with the
 * scene's physics simulator.
 */
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame;
using FarseerXNAGame.Scene;
using BennuGameObjects.GUI;
using BennuGameObjects.Data;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace BennuGameObjects.Menu
{
    public class NewGameButton : DrawingSceneObject, DirectionGuiSceneObject
    {
        /// <summary>
        /// The Hovering states say which half is selected. The PressedOnce states mean a first
        /// press was taken while player 0 had completed levels, so a second press is needed to
        /// start over.
        /// </summary>
        public enum InputState
        {
            None,
            HoveringNormal,
            HoveringHard,
            PressedNormalOnce,
            PressedHardOnce
        }

        /// <summary>
        /// Shown while the button is hovered and no press is pending; helpTextFrameConfirm replaces
        /// it once a first press is pending.
        /// </summary>
        private TextFrame helpTextFrameNormal;
        private TextFrame helpTextFrameConfirm;
        /// <summary>
        /// Static rectangles over the left (normal) and right (hard) halves; ContainsBody tells the
        /// halves apart by reference.
        /// </summary>
        private Body normalBody, hardBody;
        /// <summary>
        /// Size of one half: half the button texture's width and its full height.
        /// </summary>
        private float width, height;

        /// <summary>
        /// Set by ContainsBody when a body match selects a half, and consumed by
        /// OnNewGameButtonDown, which then treats the press as confirmed without checking gamepads.
        /// </summary>
        private bool isMouseEvent;

        public InputState CurrentInputState
        {
            get;
            set;
        }

        public override Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
                // Keeps each body centred on its half. Example: a 200×60 texture gives width 100
                // and height 60, so position (10, 20) puts normalBody at (60, 50) and hardBody at
                // (160, 50).
                normalBody.Position = new Vector2(position.X + width / 2, position.Y + height / 2);
                hardBody.Position = new Vector2(position.X + width + width / 2, position.Y + height / 2);
            }
        }

        public NewGameButton(SceneManager newSceneManager)
            : base(newSceneManager, "MainMenu\\NewGameButton", Vector2.Zero, false, Vector2.Zero)
        {
            CurrentInputState = InputState.None;

            // The confirmation texture is loaded into the shared cache only if absent, so later
            // instances reuse it.
            if (!sceneManager.TextureCache.ContainsKey("ConfirmNewGame"))
            {
                sceneManager.TextureCache["ConfirmNewGame"] = Globals.ContentManager.Load<Texture2D>("Content\\Textures\\MainMenu\\ConfirmNewGameButton");
            }

            InitializeHelpTextFrame();
            // The button texture holds both halves side by side, so each body covers half its
            // width.
            width = sceneManager.TextureCache["MainMenu\\NewGameButton"].Width / 2.0f;
            height = sceneManager.TextureCache["MainMenu\\NewGameButton"].Height;

            // Each body gets a rectangle geometry of the same size; IsStatic keeps the simulation
            // from moving it.
            normalBody = BodyFactory.Instance.CreateRectangleBody(sceneManager.PhysicsSimulator, width, height, 1.0f);
            normalBody.IsStatic = true;
            GeomFactory.Instance.CreateRectangleGeom(normalBody, width, height);

            hardBody = BodyFactory.Instance.CreateRectangleBody(sceneManager.PhysicsSimulator, width, height, 1.0f);
            hardBody.IsStatic = true;
            GeomFactory.Instance.CreateRectangleGeom(hardBody, width, height); 
        }

        public void AddToScene()
        {
            // Both bodies go into the simulator together; RemoveFromScene takes the same two back
            // out.
            sceneManager.PhysicsSimulator.Add(normalBody);
            sceneManager.PhysicsSimulator.Add(hardBody);
        }

        public void RemoveFromScene()
        {
            sceneManager.PhysicsSimulator.Remove(normalBody);
            sceneManager.PhysicsSimulator.Remove(hardBody);
        }

        public override SceneObject ContainsBody(Body body)
        {
            // Either half returns this button and any other body returns null.
            if (body == normalBody || body == hardBody)
            {
                // While a press is pending the selected half is frozen, so passing over the other
                // half cannot change which difficulty the confirmation applies to.
                if (CurrentInputState != InputState.PressedNormalOnce && CurrentInputState != InputState.PressedHardOnce)
                {
                    if (body == normalBody)
                    {
                        CurrentInputState = InputState.HoveringNormal;
                    }
                    else
                    {
                        CurrentInputState = InputState.HoveringHard;
                    }
                    isMouseEvent = true;
                }
                return this;
            }
            return null;
        }

        private void InitializeHelpTextFrame()
        {
            // Both frames share screen point, layer and colour, so switching between them in Draw
            // changes only the text.
            helpTextFrameNormal = new TextFrame(sceneManager,
                                                new Vector2(190, 1035),
                                                new String[] { "Click to start a new game or move the mouse",
                                                               "to the map on the right to select a level." },
                                                0,
                                                -1
                                                );
            helpTextFrameNormal.ScreenLayer = ScreenLayer.Top;
            helpTextFrameNormal.TextColor = new Color(95, 51, 0);
            helpTextFrameNormal.IsFixed = false;
            helpTextFrameNormal.Start();

            helpTextFrameConfirm = new TextFrame(sceneManager,
                                                new Vector2(190, 1035),
                                                new String[] { "Click again to erase all game progress and start",
                                                               "a new game or move the mouse to the map to cancel." },
                                                0,
                                                -1
                                                );
            helpTextFrameConfirm.ScreenLayer = ScreenLayer.Top;
            helpTextFrameConfirm.TextColor = new Color(95, 51, 0);
            helpTextFrameConfirm.IsFixed = false;
            helpTextFrameConfirm.Start();
        }

        #region Directional GUI SceneObject

        /// <summary>
        /// Returns the navigation id of the neighbour in a direction, or -1 for none; the owner of
        /// an id is found through GetIdOwner.
        /// </summary>
        public int GetIdForDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Left:
                    return 1;
                case Direction.Right:
                    // Right leads to 601 from the normal half and to 50 from any other state.
                    if (CurrentInputState == InputState.HoveringNormal ||
                        CurrentInputState == InputState.PressedNormalOnce)
                    {
                        return 601;
                    }
                    //If nothing selected go to normal selection
                    else
                    {
                        return 50;
                    }
                case Direction.Down:
                    // Down leads to 600 only while the hard half is hovered or pressed.
                    if (CurrentInputState == InputState.HoveringHard ||
                        CurrentInputState == InputState.PressedHardOnce)
                    {
                        return 600;
                    }
                    return -1;
                default:
                    return -1;
            }
        }

        public SceneObject GetIdOwner(int id)
        {
            // Id 600 selects the normal half and 601 the hard half; any other id is not owned
            // here.
            if (id == 600 || id == 601)
            {
                //Make the button be SELECTED (turn on Hover Mode)
                if (id == 600)
                {
                    CurrentInputState = InputState.HoveringNormal;
                }
                else
                {
                    CurrentInputState = InputState.HoveringHard;
                }
                return this;
            }
            return null;
        }
        #endregion

        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Unpressed states draw the base sprite; the PressedOnce states swap in the
            // confirmation texture.
            if (CurrentInputState == InputState.None ||
                CurrentInputState == InputState.HoveringNormal ||
                CurrentInputState == InputState.HoveringHard)
            {
                //Just draw the original New Game Button image
                base.Draw(spriteBatch, currentScreenLayer, gameTime);
            }
            else
            {
                //Draw the confirmation image
                if (screenLayer == currentScreenLayer)
                {
                    spriteBatch.Draw(
                        sceneManager.TextureCache["ConfirmNewGame"],
                        ((position + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)).ToIntVector() + offset) + textureOrigin * scale,
                        null,
                        tintColor,
                        orientation,
                        textureOrigin,
                        scale,
                        SpriteEffects.None,
                        sortDepth
                        );
                }
            }

            // Help text and selection marker appear only while the base class's hovering flag is
            // set.
            if (hovering)
            {
                if (CurrentInputState == InputState.PressedNormalOnce ||
                    CurrentInputState == InputState.PressedHardOnce)
                {
                    helpTextFrameConfirm.Draw(spriteBatch, currentScreenLayer, gameTime);
                }
                else
                {
                    helpTextFrameNormal.Draw(spriteBatch, currentScreenLayer, gameTime);
                }
                Vector2 selectionOffset;
                // The marker's place depends on the selected half, given relative to textureOrigin
                // with fixed pixel adjustments.
                if (CurrentInputState == InputState.PressedNormalOnce || CurrentInputState == InputState.HoveringNormal)
                {
                    selectionOffset = new Vector2(textureOrigin.X - 49, textureOrigin.Y * 2 - 9);
                }
                else
                {
                    selectionOffset = new Vector2(textureOrigin.X + 58, textureOrigin.Y * 2 - 6);
                }

                // The marker is centred on its own middle through an origin of half its width and
                // height.
                spriteBatch.Draw(
                    sceneManager.TextureCache["Selection"],
                    ((position - sceneManager.ScreenOffset).ToIntVector()) + selectionOffset,
                    null,
                    Color.White,
                    0,
                    new Vector2(sceneManager.TextureCache["Selection"].Width, sceneManager.TextureCache["Selection"].Height) / 2,
                    1,
                    SpriteEffects.None,
                    0
                    );
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            helpTextFrameConfirm.Update(gameTime);
            // Leaving the button cancels a pending confirmation, as the confirmation help text
            // tells the player.
            if (!hovering)
            {
                if (CurrentInputState == InputState.PressedNormalOnce ||
                    CurrentInputState == InputState.PressedHardOnce)
                {
                    CurrentInputState = InputState.None;
                }
            }
        }

        /// <summary>
        /// Returns true only when a new game should start. Example: if player 0 has 3 completed
        /// levels and hovers the hard half, the first call sets PressedHardOnce and returns false.
        /// The next call, confirmed by mouse or gamepad A, resets progress, sets Difficulty.Hard,
        /// returns to HoveringHard and returns true.
        /// </summary>
        public bool OnNewGameButtonDown()
        {
            bool isEnter = false;
            // With no completed levels there is nothing to erase, so a press goes straight to the
            // confirmation check below.
            if (CurrentInputState == InputState.HoveringNormal &&
                GameData.CurrentPlayers[0].GetCompletedLevelCount() > 0)
            {
                CurrentInputState = InputState.PressedNormalOnce;
            }
            else if (CurrentInputState == InputState.HoveringHard &&
                     GameData.CurrentPlayers[0].GetCompletedLevelCount() > 0)
            {
                CurrentInputState = InputState.PressedHardOnce;
            }
            else
            {
                // isMouseEvent is not cleared when a press becomes pending, and ContainsBody does
                // not set it while pending, so a mouse-driven first press leaves it set for the
                // confirming press.
                if (isMouseEvent)
                {
                    isEnter = true;
                    isMouseEvent = false;
                }
                else
                {
                    // An A press from any current player confirms, not only player 0's.
                    foreach (GamePlayer p in GameData.CurrentPlayers)
                    {
                        if (p.GamepadData.PressedGamepadButton == Buttons.A)
                        {
                            isEnter = true;
                            break;
                        }
                    }
                }
                //Confirmed that a new game will be started later...
                if (isEnter)
                {
                    // Only player 0's progress is reset and given the difficulty.
                    GameData.CurrentPlayers[0].ResetProgress();
                    // The normal states pick Normal; every other state, None included, picks Hard.
                    if (CurrentInputState == InputState.PressedNormalOnce || CurrentInputState == InputState.HoveringNormal)
                    {
                        GameData.CurrentPlayers[0].CurrentDifficulty = Difficulty.Normal;
                        CurrentInputState = InputState.HoveringNormal;
                    }
                    else
                    {
                        GameData.CurrentPlayers[0].CurrentDifficulty = Difficulty.Hard;
                        CurrentInputState = InputState.HoveringHard;
                    }
                }
                else
                {
                    // A press that is not confirmed clears the selection.
                    CurrentInputState = InputState.None;
                }
            }

            return isEnter;
        }
    }
}
