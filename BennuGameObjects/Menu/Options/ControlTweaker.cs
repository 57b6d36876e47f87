/*
 * Builds the controls panel of the options menu from two player tabs and two sliders, one for the
 * keyboard and one for the gamepad, all placed relative to the panel's position. Clicking a tab
 * swaps which tab is out and which player's controls are edited. Clicking a slider pushes both
 * sliders with a physics force so they swap sides. Update stops a moving slider once it passes its
 * end x and, when one arrives extended, stores that device on the edited player. ContainsBody
 * picks help text for the hovered child and Draw shows it while any child is hovered.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Controllers;
using FarseerGames.FarseerXNAGame.Utilities;
using FarseerXNAGame.Scene;
using BennuGameObjects.Data;
using ProjectGlobals;

namespace BennuGameObjects.Menu.Options
{
    public class ControlTweaker : SceneObject, DirectionGuiSceneObject
    {
        private Vector2 position;
        public override Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// Index 0 holds the player 1 tab and index 1 the player 2 tab; the click and hover code
        /// relies on this order.
        /// </summary>
        private ControlTweakerPlayerSelect[] playerSelects;
        /// <summary>
        /// Index 0 is the keyboard slider and index 1 the gamepad slider; OnPlayerSelectClick and
        /// ContainsBody rely on this order.
        /// </summary>
        private ControlTweakerSlider[] sliders;

        private Color textColor;

        /// <summary>
        /// The player whose controls the sliders edit and whose device Update sets.
        /// </summary>
        private GamePlayer currentPlayer;

        GUI.TextFrame helpTextFrame;

        public ControlTweaker(SceneManager newSceneManager)
            : base(newSceneManager)
        {
            // Because x is 0, the slider offsets of -91 and 173 equal the absolute x limits
            // checked in Update.
            position = new Vector2(0f, 751f);

            this.playerSelects = new ControlTweakerPlayerSelect[]
            {
                new ControlTweakerPlayerSelect1(newSceneManager, position),
                new ControlTweakerPlayerSelect2(newSceneManager, position)
            };
            playerSelects[0].OnMouseUp += new MouseEventHandler(OnPlayerSelectClick);
            playerSelects[1].OnMouseUp += new MouseEventHandler(OnPlayerSelectClick);
            // Each tab gets one update with an empty GameTime before the panel is added to the
            // scene.
            foreach (ControlTweakerPlayerSelect playerSelect in playerSelects)
            {
                playerSelect.Update(new GameTime());
            }

            FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\MainMenu\\ControlSlider.ai", false);

            this.textColor = new Color(83, 37, 0);

            // The first current player's device decides the start layout: the slider for that
            // device starts extended at x offset 173 and the other starts retracted at -91. If the
            // device is neither, both start retracted. Needs at least one current player.
            GamePlayer.ControlDevice device = GameData.CurrentPlayers[0].SelectedControlDevice;
            sliders = new ControlTweakerSlider[2];
            if (device == GamePlayer.ControlDevice.Keyboard)
            {
                sliders[0] = new ControlTweakerKeyboardSlider(sceneManager, position + new Vector2(173f, 140f), ControlTweakerSlider.SliderState.Extended);
            }
            else
            {
                sliders[0] = new ControlTweakerKeyboardSlider(sceneManager, position + new Vector2(-91f, 140f), ControlTweakerSlider.SliderState.Retracted);
            }
            sliders[0].OnMouseUp += new MouseEventHandler(OnSliderClick);
            if (device == GamePlayer.ControlDevice.Gamepad)
            {
                sliders[1] = new ControlTweakerGamepadSlider(sceneManager, position + new Vector2(173f, 263f), ControlTweakerSlider.SliderState.Extended);
            }
            else
            {
                sliders[1] = new ControlTweakerGamepadSlider(sceneManager, position + new Vector2(-91f, 263f), ControlTweakerSlider.SliderState.Retracted);
            }
            sliders[1].OnMouseUp += new MouseEventHandler(OnSliderClick);

            InitializeHelpTextFrame();

            // The edited player comes from the known players list, while the start layout above
            // comes from the first current player.
            this.currentPlayer = GameData.Players[0];

            this.type = Type.Other;
        }

        private void InitializeHelpTextFrame()
        {
            // Starts with one empty line; ContainsBody replaces the text whenever a child is hit.
            helpTextFrame = new GUI.TextFrame(this.sceneManager, new Vector2(100f, 1060f), new string[] { "" }, 0, -1);
            helpTextFrame.ScreenLayer = ScreenLayer.Top;
            helpTextFrame.TextColor = new Color(255, 171, 118);
            helpTextFrame.IsFixed = false;
            helpTextFrame.Start();
        }

        /// <summary>
        /// Loads each panel texture only when the shared cache lacks its key, so textures already
        /// cached are not loaded again.
        /// </summary>
        protected override void PreloadTextures(Dictionary<string, Texture2D> textureCache)
        {
            base.PreloadTextures(textureCache);

            if (!textureCache.ContainsKey("ControlTweakerBackground"))
            {
                textureCache["ControlTweakerBackground"] = Globals.ContentManager.Load<Texture2D>("Content\\\\Textures\\MainMenu\\\\ControlTweakerBackground");
            }
            if (!textureCache.ContainsKey("ControlTweakerGizmo1"))
            {
                textureCache["ControlTweakerGizmo1"] = Globals.ContentManager.Load<Texture2D>("Content\\\\Textures\\MainMenu\\\\ControlTweakerGizmo1");
            }
            if (!textureCache.ContainsKey("ControlTweakerGizmo2"))
            {
                textureCache["ControlTweakerGizmo2"] = Globals.ContentManager.Load<Texture2D>("Content\\\\Textures\\MainMenu\\\\ControlTweakerGizmo2");
            }
        }

        #region EventHandlers
        /// <summary>
        /// Ignored unless the menu view is Down and both tabs are at rest, either Extended or
        /// Retracted. Every retracted tab starts extending and every extended one starts
        /// retracting, so the two tabs trade places. For the tab coming out, its player becomes the
        /// edited one and the keyboard slider is rebound to them. If the sliders show a different
        /// device from the player's choice, OnSliderClick swaps them, subject to its own checks.
        /// </summary>
        private void OnPlayerSelectClick(SceneObject sceneObject, Vector2 mousePos)
        {
            // Check if the control tweaker is up
            if (((MainMenuSceneManager)sceneManager).CurrentViewState != MainMenuSceneManager.ViewState.Down)
            {
                return;
            }
            // Check if either slider is animating
            foreach (ControlTweakerPlayerSelect playerSelect in playerSelects)
            {
                if (playerSelect.CurrentState != ControlTweakerPlayerSelect.State.Retracted &&
                    playerSelect.CurrentState != ControlTweakerPlayerSelect.State.Extended)
                {
                    return;
                }
            }

            foreach (ControlTweakerPlayerSelect playerSelect in playerSelects)
            {
                if (playerSelect.CurrentState == ControlTweakerPlayerSelect.State.Retracted)
                {
                    playerSelect.CurrentState = ControlTweakerPlayerSelect.State.Extending;

                    // The player 1 tab maps to Players[0] and the player 2 tab to Players[1], so
                    // at least two known players must exist.
                    currentPlayer = GameData.Players[(playerSelect is ControlTweakerPlayerSelect1) ? 0 : 1];
                    ((ControlTweakerKeyboardSlider)sliders[0]).ChangePlayer(currentPlayer);
                    if (currentPlayer.SelectedControlDevice == GamePlayer.ControlDevice.Gamepad &&
                        sliders[0].CurrentState == ControlTweakerSlider.SliderState.Extended)
                    {
                        OnSliderClick(null, Vector2.Zero);
                    }
                    else if (currentPlayer.SelectedControlDevice == GamePlayer.ControlDevice.Keyboard &&
                             sliders[0].CurrentState == ControlTweakerSlider.SliderState.Retracted)
                    {
                        ((ControlTweakerKeyboardSlider)sliders[0]).ShowKeys = false;
                        OnSliderClick(null, Vector2.Zero);
                    }
                }
                else
                {
                    playerSelect.CurrentState = ControlTweakerPlayerSelect.State.Retracting;
                }
            }
        }

        /// <summary>
        /// Ignored unless the view is Down, both sliders are at rest, and the keyboard slider is
        /// not capturing a key (a KeyIndex of 0 or more). Each slider then gets a horizontal force
        /// of 12000, rightward when retracted and leftward when extended, and is marked Extending
        /// or Retracting. Update stops it at the end of its travel.
        /// </summary>
        private void OnSliderClick(SceneObject sceneObject, Vector2 mousePos)
        {
            // Check if the control tweaker is up
            if (((MainMenuSceneManager)sceneManager).CurrentViewState != MainMenuSceneManager.ViewState.Down)
            {
                return;
            }
            // Check if either slider is animating
            foreach (ControlTweakerSlider slider in sliders)
            {
                if (slider.CurrentState != ControlTweakerSlider.SliderState.Retracted &&
                    slider.CurrentState != ControlTweakerSlider.SliderState.Extended ||
                    (slider is ControlTweakerKeyboardSlider && ((ControlTweakerKeyboardSlider)slider).KeyIndex >= 0))
                {
                    return;
                }
            }

            foreach (ControlTweakerSlider slider in sliders)
            {
                slider.SelectionBody.ApplyForce(new Vector2(12000f * ((slider.CurrentState == ControlTweakerSlider.SliderState.Retracted) ? 1 : -1), 0f));
                if (slider.CurrentState == ControlTweakerSlider.SliderState.Retracted)
                {
                    slider.CurrentState = ControlTweakerSlider.SliderState.Extending;
                }
                else
                {
                    slider.CurrentState = ControlTweakerSlider.SliderState.Retracting;
                }
            }
        }
        #endregion

        /// <summary>
        /// Forwards to each tab and slider only; the help frame is not added, since Draw draws it
        /// directly.
        /// </summary>
        public void AddToScene()
        {
            foreach (ControlTweakerPlayerSelect playerSelect in playerSelects)
            {
                playerSelect.AddToScene();
            }

            foreach (ControlTweakerSlider slider in sliders)
            {
                slider.AddToScene();
            }
        }
        public void RemoveFromScene()
        {
            foreach (ControlTweakerPlayerSelect playerSelect in playerSelects)
            {
                playerSelect.RemoveFromScene();
            }

            foreach (ControlTweakerSlider slider in sliders)
            {
                slider.RemoveFromScene();
            }
        }

        /// <summary>
        /// Children draw first, for every layer. The background goes on the Front layer only,
        /// shifted by the screen offset unless the panel is fixed. The help frame is drawn only in
        /// frames where a tab or slider reports Hovering.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            bool drawHelpTextFrame = false;

            foreach (ControlTweakerPlayerSelect playerSelect in playerSelects)
            {
                playerSelect.Draw(spriteBatch, currentScreenLayer, gameTime);

                if (playerSelect.Hovering)
                {
                    drawHelpTextFrame = true;
                }
            }

            foreach (ControlTweakerSlider slider in sliders)
            {
                slider.Draw(spriteBatch, currentScreenLayer, gameTime);

                if (slider.Hovering)
                {
                    drawHelpTextFrame = true;
                }
            }

            if (currentScreenLayer == ScreenLayer.Front)
            {
                spriteBatch.Draw(sceneManager.TextureCache["ControlTweakerBackground"], (position + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)).ToIntVector(), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, sortDepth);
            }

            if (drawHelpTextFrame)
            {
                this.helpTextFrame.Draw(spriteBatch, currentScreenLayer, gameTime);
            }
        }

        /// <summary>
        /// Returns the first child that owns the body, checking tabs before sliders, and sets the
        /// help text as a side effect. For tabs, the hint names player 2 if tab 0 is extended or
        /// extending, or if tab 1 is neither; otherwise it names player 1. Sliders follow the same
        /// pattern, with the keyboard slider at index 0 and the hint choosing gamepad or keyboard.
        /// The slider hint's player number depends on whether the edited player is Players[0].
        /// </summary>
        public override SceneObject ContainsBody(Body body)
        {
            SceneObject owner;

            foreach (ControlTweakerPlayerSelect playerSelect in playerSelects)
            {
                owner = playerSelect.ContainsBody(body);
                if (owner != null)
                {
                    if ((playerSelect == playerSelects[0] &&
                        (playerSelect.CurrentState == ControlTweakerPlayerSelect.State.Extended ||
                        playerSelect.CurrentState == ControlTweakerPlayerSelect.State.Extending)) ||
                        (playerSelect == playerSelects[1] &&
                        playerSelect.CurrentState != ControlTweakerPlayerSelect.State.Extended &&
                        playerSelect.CurrentState != ControlTweakerPlayerSelect.State.Extending))
                    {
                        this.helpTextFrame.TextLines = new string[] { "Click to select controls for player 2." };
                    }
                    else
                    {
                        this.helpTextFrame.TextLines = new string[] { "Click to select controls for player 1." };
                    }

                    return owner;
                }
            }

            foreach (ControlTweakerSlider slider in sliders)
            {
                owner = slider.ContainsBody(body);
                if (owner != null)
                {
                    if ((slider == sliders[0] &&
                        (slider.CurrentState == ControlTweakerSlider.SliderState.Extended ||
                        slider.CurrentState == ControlTweakerSlider.SliderState.Extending)) ||
                        (slider == sliders[1] &&
                        slider.CurrentState != ControlTweakerSlider.SliderState.Extended &&
                        slider.CurrentState != ControlTweakerSlider.SliderState.Extending))
                    {
                        this.helpTextFrame.TextLines = new string[] { "Click to use a Xbox 360 gamepad for player " + ((currentPlayer == GameData.Players[0]) ? "1" : "2") + "." };
                    }
                    else
                    {
                        this.helpTextFrame.TextLines = new string[] { "Click to use the keyboard and change keys for player " + ((currentPlayer == GameData.Players[0]) ? "1" : "2") + "." };
                    }

                    return owner;
                }
            }
            return null;
        }

        /// <summary>
        /// Stops sliders at their travel limits. A retracting slider whose x reaches -91 or less,
        /// or an extending one whose x reaches 173 or more, gets zero velocity and its resting
        /// state. Example: the keyboard slider moving right passes x 173, stops as Extended, and
        /// the edited player's device becomes Keyboard.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            foreach (ControlTweakerPlayerSelect playerSelect in playerSelects)
            {
                playerSelect.Update(gameTime);
            }

            foreach (ControlTweakerSlider slider in sliders)
            {
                if (slider.CurrentState == ControlTweakerSlider.SliderState.Retracting &&
                    slider.Position.X <= -91f)
                {
                    slider.SelectionBody.LinearVelocity = Vector2.Zero;
                    slider.CurrentState = ControlTweakerSlider.SliderState.Retracted;
                }
                if (slider.CurrentState == ControlTweakerSlider.SliderState.Extending &&
                    slider.Position.X >= 173f)
                {
                    slider.SelectionBody.LinearVelocity = Vector2.Zero;
                    slider.CurrentState = ControlTweakerSlider.SliderState.Extended;

                    if (slider is ControlTweakerKeyboardSlider)
                    {
                        this.currentPlayer.SelectedControlDevice = GamePlayer.ControlDevice.Keyboard;
                    }
                    else
                    {
                        this.currentPlayer.SelectedControlDevice = GamePlayer.ControlDevice.Gamepad;
                    }
                }
            }
        }

        /// <summary>
        /// Offers the key to each slider in order and stops at the first one that handles it;
        /// returns false if none does.
        /// </summary>
        public bool KeyDown(Keys key)
        {
            foreach (ControlTweakerSlider slider in sliders)
            {
                if (slider.KeyDown(key)) return true;
            }
            return false;
        }

        #region DirectionGuiSceneObject
        /// <summary>
        /// Only Up and Right map to ids, 1 and 4; every other direction gives -1.
        /// </summary>
        public int GetIdForDirection(Direction direction)
        {
            //0:N, 1:E...
            switch (direction)
            {
                case Direction.Up:
                    return 1;
                case Direction.Right:
                    return 4;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Asks the tabs first, then the sliders that implement DirectionGuiSceneObject, and
        /// returns the first non-null owner. The tabs are cast without a check, so each must
        /// implement the interface or the cast throws.
        /// </summary>
        public SceneObject GetIdOwner(int id)
        {
            SceneObject result;
            foreach (ControlTweakerPlayerSelect playerSelect in playerSelects)
            {
                result = ((DirectionGuiSceneObject)playerSelect).GetIdOwner(id);
                if (result != null) return result;
            }
            foreach (ControlTweakerSlider slider in sliders)
            {
                if (slider is DirectionGuiSceneObject)
                {
                    result = ((DirectionGuiSceneObject)slider).GetIdOwner(id);
                    if (result != null) return result;
                }
            }
            return null;
        }
        #endregion
    }
}
