/*
 * Runs the main menu as a physics scene: five buttons hang in a Farseer simulation, and choosing
 * one sends it falling, scrolls the view down to a pane below (map, options or high scores), and
 * choosing it again pulls it back up. Update moves each transition along the ViewState cycle Top →
 * GoingDown → Down → GoingTop → Top, and derives screenOffset.Y from how far the clicked button's
 * head has travelled since the click. Mouse input goes straight to scene objects. Keyboard keys
 * are turned into synthetic GamePadState values and sent through OnGamepadStateChange, so keys and
 * pads share one navigation path, with hoveredSceneObject as the focus. Each click handler sets
 * clickedButton and then calls OnMainButtonClick, which picks the next view state. clickedButton
 * stays null while no button is in play, and Update's wind and transition code depends on that.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame.Utilities;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerXNAGame.Components.Input;
using FarseerXNAGame.Scene;

using BennuGameObjects.Data;
using BennuGameObjects.Menu.Options;
using BennuGameObjects.Scene;
using BennuGameObjects.Menu.Panes;

using MercuryParticleEngine;

#nullable enable

namespace BennuGameObjects.Menu {
    public class MainMenuSceneManager : SceneManager {
        /// <summary>
        /// Both softness values go to Tail.SetSoftness. BUTTON_DOWN_SOFTNESS is also the last
        /// argument when the column's polygon geom is created, and it is the downward force on the
        /// Exit button. BUTTON_UP_SOFTNESS is also the column's restitution.
        /// </summary>
        public const float BUTTON_DOWN_SOFTNESS = 10f;  //The bigger the more soft the hinge for going down
        public const float BUTTON_UP_SOFTNESS = .8f;	    //The bigger the more soft the hinge for going up
        /// <summary>
        /// OnMouseMove uses this to run its hover hit test at most once per 100 ms.
        /// </summary>
        public const float MIN_SELECTION_INTERVAL = 100;  //Minimum interval between selections (in ms)
        /// <summary>
        /// Once this many milliseconds have passed since the click, Update reapplies the tail
        /// softness on every frame of the transition.
        /// </summary>
        public const float MAX_BUTTON_MOVE_TIME = 3000; //Miliseconds in which the move should be done
        /// <summary>
        /// screenOffset.Y value for the lower area. When the offset goes past it, OnButtonDown
        /// snaps the offset to exactly this value.
        /// </summary>
        public const int BOTTOM_SCENE_HEIGHT = 513;
        public const int MAX_WIND_FORCE = 400;

        /// <summary>
        /// Fixed order: 0 one-player, 1 two-player, 2 options, 3 extras, 4 exit. Left/right
        /// navigation at the top walks this order and wraps around.
        /// </summary>
        private MainMenuButton[] mainMenuButtons;
        /// <summary>
        /// The button that is falling, down, rising or exiting. Most handlers dereference it with
        /// `!`, so they may only run while it is set.
        /// </summary>
        private MainMenuButton? clickedButton;
        /// <summary>
        /// Set by the player and options handlers on entering. It stays null for Extras, which is
        /// why it is called with `?.`. Update clears it when the rise finishes.
        /// </summary>
        private MainMenuPane? currentMenuPane;
        private MapMenuPane mapMenuPane;
        private OptionsMenuPane optionsMenuPane;
        private Extras.HighScoresSceneObject highscoresSceneObject;
        private PlayerSelectionPanel playerSelectionPanel;
        private WindParticleFX windParticleFX;

        private ViewState currentViewState;
        /// <summary>
        /// Time of the last mouse hover check. Top navigation also sets it.
        /// </summary>
        private DateTime lastSelectionTime;
        /// <summary>
        /// Set in OnMainButtonClick. Update measures MAX_BUTTON_MOVE_TIME from it.
        /// </summary>
        private DateTime buttonClickTime;
        /// <summary>
        /// Debounce timestamp for CheckLastInput.
        /// </summary>
        private DateTime lastInputTime;

        /// <summary>
        /// Last thumbstick value that counted as a directional press. A new press needs a sign
        /// different from this, so holding the stick does not repeat. It goes back to 0 once the
        /// stick returns near centre.
        /// </summary>
        private float previousTsX;
        private float previousTsY;
        /// <summary>
        /// Held flags for Enter and Space. While either is held, later arrow keys also carry the A
        /// button.
        /// </summary>
        public bool enterDown;
        public bool spaceDown;
        /// <summary>
        /// Head Y, truncated to int, at the moment of the click. The GoingDown and GoingTop offsets
        /// are computed from the distance travelled from it.
        /// </summary>
        private int originalButtonPositionY;

        private bool loadMap;
        private bool showingPlayerSelection = false;

        /// <summary>
        /// Current focus for keyboard and gamepad. It receives every gamepad state, and button
        /// presses become MouseUp on it.
        /// </summary>
        private SceneObject? hoveredSceneObject;
        /// <summary>
        /// Object under the cursor at mouse down. It gets drag and up events until the release
        /// clears it.
        /// </summary>
        private SceneObject? clickedSceneObject;

        public ViewState CurrentViewState {
            get {
                return currentViewState;
            }
        }

        public MainMenuButton? ClickedButton {
            get {
                return clickedButton;
            }
        }

        public SceneObject? HoveredSceneObject {
            get {
                return hoveredSceneObject;
            }
            // Goes through ChangeHoveredSceneObject so MouseOver/MouseOut fire. Assigning null
            // leaves the current focus in place.
            set {
                ChangeHoveredSceneObject(value);
            }
        }

        public WindParticleFX WindParticleFX {
            get {
                return windParticleFX;
            }
        }

        public bool ShowingPlayerSelection {
            get {
                return showingPlayerSelection;
            }
            set {
                // Acts only on a real change, so the panel is never added twice or removed when
                // absent. The flag is stored after the scene is updated.
                if (value && !showingPlayerSelection) {
                    playerSelectionPanel.AddToScene();
                    sceneObjects.Add(playerSelectionPanel);
                } else if (!value && showingPlayerSelection) {
                    playerSelectionPanel.RemoveFromScene();
                    sceneObjects.Remove(playerSelectionPanel);
                }
                showingPlayerSelection = value;
            }
        }

        /// <summary>
        /// Top and Down are at rest. GoingDown and GoingTop are the animated transitions that
        /// Update drives.
        /// </summary>
        public enum ViewState { Top, GoingDown, Down, GoingTop }

        /// <summary>
        /// The constructor builds the physics column, the buttons, the decorations and the panes,
        /// then calls Initialize, then wires input. Last, it restores menu state from GameData,
        /// which relies on the click handlers and panes already existing.
        /// </summary>
        public MainMenuSceneManager(Game game, PhysicsSimulator newPhysicsSimulator, 
          SoundManagerComponent newSoundManagerComponent, 
          GamepadInputComponent newGamepadInputComponent, KeyboardInputComponent newKeyboardInputComponent,
          MouseInputComponent newMouseInputComponent, GameEditMode newGameEditMode, bool newLoadMap)
          : base(game, newPhysicsSimulator, newSoundManagerComponent, newGamepadInputComponent,
          newKeyboardInputComponent, newMouseInputComponent, Vector2.Zero, newGameEditMode) {

            loadMap = newLoadMap;

            ScreenBorder topBorder = new ScreenBorder(this, new Vector2(0, 90),
              physicsSimulator.SceneWidth, physicsSimulator.SceneHeight - 90, 40);

            physicsSimulator.Update(.0001f);

            // Static body for the background column. Its outline comes from vertices loaded out of
            // the Illustrator mesh file.
            Body sceneBackgroundColumnBody = BodyFactory.Instance.CreateBody(1f, .1f);
            sceneBackgroundColumnBody.Position = new Vector2(599, 297);
            sceneBackgroundColumnBody.IsStatic = true;

            Geom sceneBackgroundColumnGeom;
            Vector2[] vertices = FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\MainMenu\\MainMenuScreenColumn.ai", false);
            sceneBackgroundColumnGeom = GeomFactory.Instance.CreatePolygonGeom(physicsSimulator, sceneBackgroundColumnBody, vertices, BUTTON_DOWN_SOFTNESS);
            sceneBackgroundColumnGeom.RestitutionCoefficient = BUTTON_UP_SOFTNESS;
            physicsSimulator.Add(sceneBackgroundColumnBody);

            windParticleFX = new WindParticleFX(this, middleParticleSystem, backParticleSystem, MAX_WIND_FORCE, soundManagerComponent);

            // **** BUTTONS ****** //
            mainMenuButtons = new MainMenuButton[5];

            // ** 1 - PLAYER ** //
            MainMenuButton onePlayerButton = new MainMenuButton(this, new Vector2(74, 378), MainButtonType.OnePlayerGame);
            onePlayerButton.OnMouseUp += OnPlayerButtonClick;
            mainMenuButtons[0] = onePlayerButton;
            sceneObjects.Add(onePlayerButton);

            // Focus starts on the one-player button, with its head flagged as hovering, so
            // keyboard and pad navigation begin there.
            hoveredSceneObject = onePlayerButton;
            onePlayerButton.Head.Hovering = true;

            // ** 2 - PLAYER ** //
            MainMenuButton twoPlayerButton = new MainMenuButton(this, new Vector2(206, 378), MainButtonType.TwoPlayerGame);
            twoPlayerButton.OnMouseUp += OnPlayerButtonClick;
            mainMenuButtons[1] = twoPlayerButton;
            sceneObjects.Add(twoPlayerButton);

            // ** 3 - OPTIONS ** //
            MainMenuButton optionsButton = new MainMenuButton(this, new Vector2(337, 378), MainButtonType.Options);
            optionsButton.OnMouseUp += OnOptionsButtonClick;
            mainMenuButtons[2] = optionsButton;
            sceneObjects.Add(optionsButton);

            // ** 4 - EXTRAS ** //
            MainMenuButton extrasButton = new MainMenuButton(this, new Vector2(468, 378), MainButtonType.Extras);
            extrasButton.OnMouseUp += OnExtrasButtonClick;
            mainMenuButtons[3] = extrasButton;
            sceneObjects.Add(extrasButton);

            // ** 5 - EXIT ** //
            MainMenuButton exitButton = new MainMenuButton(this, new Vector2(528, 238), MainButtonType.Exit);
            exitButton.OnMouseUp += OnExitButtonClick;
            mainMenuButtons[4] = exitButton;
            sceneObjects.Add(exitButton);
            // **** ** ****** ** //

            DrawingSceneObject backgroundObject = new DrawingSceneObject(this, "Backgrounds\\MainMenuBackground", Vector2.Zero,
                false, Vector2.Zero);
            backgroundObject.ScreenLayer = ScreenLayer.Back;
            backgroundObject.IsFixed = false;
            sceneObjects.Add(backgroundObject);

            DrawingSceneObject topLeftObject = new DrawingSceneObject(this, "MainMenu\\TopLeft", Vector2.Zero,
                false, Vector2.Zero);
            topLeftObject.ScreenLayer = ScreenLayer.Middle;
            topLeftObject.IsFixed = false;
            sceneObjects.Add(topLeftObject);

            DrawingSceneObject bottomRightObject = new DrawingSceneObject(this, "MainMenu\\BottomRight", Vector2.Zero,
                false, Vector2.Zero);
            bottomRightObject.ScreenLayer = ScreenLayer.Middle;
            bottomRightObject.IsFixed = false;
            // Only this decoration is shifted, 488 units to the right. The background and the
            // top-left piece stay at the origin.
            bottomRightObject.Position = new Vector2(488, 0);
            sceneObjects.Add(bottomRightObject);

            //************************************
            // MAP
            mapMenuPane = new MapMenuPane(this);
            // OPTIONS
            optionsMenuPane = new OptionsMenuPane(this);
            // EXTRAS
            currentMenuPane = null;

            highscoresSceneObject = new Extras.HighScoresSceneObject(this);
            playerSelectionPanel = new PlayerSelectionPanel(this, new Vector2(540, 640));

            screenOffset = new Vector2(0, 0);
            clickedButton = null;
            currentViewState = ViewState.Top;

            lastSelectionTime = DateTime.Now;

            showingPlayerSelection = false;
            // Initialize runs before the mouse and keyboard actions are registered, and before the
            // simulated clicks below.
            Initialize(game);

            // Left button down and up go to the scene-object handlers. Every mouse move goes to
            // OnMouseMove.
            mouseInputComponent.AddButtonAction(new ButtonDownAction(MouseButtons.Left, OnMouseDown));
            mouseInputComponent.AddMouseMoveAction(new MouseMoveAction(OnMouseMove));
            mouseInputComponent.AddButtonAction(new ButtonUpAction(MouseButtons.Left, OnMouseUp));

            keyboardInputComponent.AnyKeyDown += new EventHandler<KeyEventArgs>(OnKeyDown);
            keyboardInputComponent.AnyKeyUp += new EventHandler<KeyEventArgs>(OnKeyUp);

            // Coming back to the menu with a first player whose WorldUnblocked is 0 or more, and
            // no pending high score, reopens the play pane. It simulates a click on the button
            // matching the gameplay mode, which starts GoingDown with the map pane. WorldUnblocked
            // is then set to -1 so this happens only once.
            if (GameData.CurrentPlayers.Count > 0 && GameData.CurrentPlayers[0].WorldUnblocked >= 0 && GameData.NewHighScore == -1) {
                if (GameData.GameplayMode == GameplayMode.SinglePlayer) {
                    OnPlayerButtonClick(mainMenuButtons[0], Vector2.Zero);
                    mainMenuButtons[0].Head.Hovering = true;
                } else {
                    OnPlayerButtonClick(mainMenuButtons[1], Vector2.Zero);
                    mainMenuButtons[1].Head.Hovering = true;
                }

                GameData.CurrentPlayers[0].WorldUnblocked = -1;
            }

            // A pending high score opens Extras instead. Focus moves to the extras head and the
            // one-player head loses its hover flag. The score is selected, then NewHighScore is
            // reset to -1 so the next menu load does not repeat this.
            if (GameData.NewHighScore != -1) {
                OnExtrasButtonClick(mainMenuButtons[3], Vector2.Zero);
                mainMenuButtons[3].Head.Hovering = true;
                hoveredSceneObject = mainMenuButtons[3];

                mainMenuButtons[0].Head.Hovering = false;

                highscoresSceneObject.SelectedHighScore = GameData.NewHighScore;
                GameData.NewHighScore = -1;
            }

            soundManagerComponent.PlaySong("MainMenu");

            // Registers F2 to toggle simulated trial mode, except in the game editor.
            InitializeInputComponents();
        }

        private void InitializeInputComponents() {
            // Trial toggle
            if (gameEditMode != GameEditMode.GameEditor) {
                keyboardInputComponent.AddKeyAction(new KeyUpAction(Keys.F2, ToggleTrialMode));
            }
        }

        /// <summary>
        /// Called by Update once the offset passes BOTTOM_SCENE_HEIGHT. It fixes the offset at
        /// exactly 513 and pins the tail to the bottom, ending GoingDown.
        /// </summary>
        private void OnButtonDown() {
            currentViewState = ViewState.Down;
            clickedButton!.Head.CurrentViewState = ViewState.Down;
            screenOffset.Y = BOTTOM_SCENE_HEIGHT;
            clickedButton.Tail.AttachToBottom();
        }
        /// <summary>
        /// The debug string is drawn after the base draw at (20, 20), whatever currentScreenLayer
        /// is.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime) {
            base.Draw(spriteBatch, currentScreenLayer, gameTime);
            if (Globals.DebugString != null) {
                spriteBatch.DrawString(GameData.Fonts["Canaith"], Globals.DebugString, new Vector2(20f, 20f),
                  Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }
        }

        public override void Update(GameTime gameTime) {
            // An inactive manager does no physics, wind or transition work.
            if (!isActive) {
                return;
            }

            base.Update(gameTime);

            // Wind runs only while no button is in play.
            if (clickedButton == null) {
                windParticleFX.Update(gameTime);
            }

            if (windParticleFX.IsBlowing && clickedButton == null) {
                //Blow wind
                for (int i = 0; i < sceneObjects.Count; i++) {
                    if (sceneObjects[i] is MainMenuButton mmb) {
                        if (mmb != clickedButton) {
                            mmb.Head.Body.ApplyForce(windParticleFX.WindForce / (1.1f * (i + 1)));
                        }
                    }
                }
            }

            // Everything below drives the clicked button's transition.
            if (clickedButton == null) {
                return;
            }

            currentMenuPane?.Update(gameTime, currentViewState);

            switch (clickedButton.Head.ButtonType) {
                case MainButtonType.OnePlayerGame:
                case MainButtonType.TwoPlayerGame:
                case MainButtonType.Options:
                case MainButtonType.Extras: {
                        switch (currentViewState) {
                            // The head is pushed down with force 30 and the tail with 5 until the
                            // head reaches y 643. Past that, its velocity is divided by 1.4 each
                            // frame and zeroed once below 0.1, so it settles.
                            case ViewState.GoingDown: {
                                    if (clickedButton.Head.Position.Y < 643f) {
                                        clickedButton.Head.Body.ApplyForce(new Vector2(0, 30));
                                        clickedButton.Tail.ApplyForce(new Vector2(0, 5));
                                    } else {
                                        if (clickedButton.Head.Body.LinearVelocity.Length() < 0.1f) {
                                            clickedButton.Head.Body.LinearVelocity = Vector2.Zero;
                                        } else {
                                            clickedButton.Head.Body.LinearVelocity = clickedButton.Head.Body.LinearVelocity / 1.4f;
                                        }
                                    }

                                    // Integer division by 40. A head 140 units below its start
                                    // adds 3 per frame, and less than 40 units adds nothing. The
                                    // offset therefore speeds up as the button falls further.
                                    screenOffset.Y += ((int)clickedButton.Head.Body.Position.Y - originalButtonPositionY) / 40;

                                    // The break skips the timeout check below on the frame the
                                    // descent ends.
                                    if (screenOffset.Y > BOTTOM_SCENE_HEIGHT) {
                                        OnButtonDown();
                                        break;
                                    }

                                    // After 3000 ms, BUTTON_DOWN_SOFTNESS is reapplied on every
                                    // remaining frame.
                                    TimeSpan time = DateTime.Now - buttonClickTime;
                                    if (time.TotalMilliseconds >= MAX_BUTTON_MOVE_TIME) {
                                        clickedButton.Tail.SetSoftness(BUTTON_DOWN_SOFTNESS);
                                    }

                                    break;
                                }
                            case ViewState.GoingTop: {
                                    // originalButtonPositionY here is the position recorded at the
                                    // second click. A head 100 units above it takes 5 off the
                                    // offset each frame, clamped at 0 below.
                                    screenOffset.Y -= (originalButtonPositionY - (int)clickedButton.Head.Body.Position.Y) / 20;

                                    if (screenOffset.Y < 0) {
                                        screenOffset.Y = 0;
                                    }

                                    // The rise ends when the view is back at the top and the head
                                    // is above y 400. The pane is told its exit has ended, Extras
                                    // removes its high scores, the softness is reset, and
                                    // clickedButton and the pane are cleared. Wind and clicks
                                    // resume from the next frame.
                                    if (screenOffset.Y == 0 && clickedButton.Head.Body.Position.Y < 400) {
                                        currentMenuPane?.OnEndExitingPane();

                                        switch (clickedButton.Head.ButtonType) {
                                            case MainButtonType.Extras:
                                                RemoveSceneObject(highscoresSceneObject);
                                                break;
                                        }

                                        currentViewState = ViewState.Top;
                                        clickedButton.Head.CurrentViewState = ViewState.Top;
                                        clickedButton.Tail.SetSoftness(BUTTON_UP_SOFTNESS);
                                        screenOffset.Y = 0;
                                        clickedButton = null;
                                        currentMenuPane = null;

                                        break;
                                    }

                                    // Constant upward pull each frame until the end condition
                                    // above is met.
                                    clickedButton.Head.Body.ApplyForce(new Vector2(0, -80));

                                    TimeSpan time = DateTime.Now - buttonClickTime;
                                    if (time.TotalMilliseconds >= MAX_BUTTON_MOVE_TIME) {
                                        clickedButton.Tail.SetSoftness(BUTTON_UP_SOFTNESS);
                                    }

                                    break;
                                }
                        }
                        break;
                    }
                // Exit never changes the view state. The button is pushed left and down every
                // frame, and once the head is below y 800 plus its radius, the game switches to
                // the Exit state.
                case MainButtonType.Exit: {
                        if (clickedButton.Head.Body.Position.Y > 600 + clickedButton.Head.Radius + 200) {
                            SwitchGameStateTo(GameState.Exit);
                        }

                        clickedButton.Head.Body.ApplyForce(new Vector2(-10, BUTTON_DOWN_SOFTNESS));
                        break;
                    }
            }
        }

        /// <summary>
        /// Hit tests at the current screen position and remembers the object, so the later drag and
        /// up events go to the same one.
        /// </summary>
        public void OnMouseDown() {
            if (MouseDisabled) {
                return;
            }

            MouseState mouseState = Mouse.GetState();
            Vector2 mousePos = MouseInputComponent.GetScreenPosition(mouseState);

            clickedSceneObject = GetSceneObjectAtMousePosition(mousePos);

            if (clickedSceneObject != null) {
                clickedSceneObject.MouseDown(mousePos);
            }
        }

        public void OnMouseMove(float x, float y, float scroll) {
            // Mouse moves are ignored while a button is in transit.
            if (MouseDisabled || currentViewState == ViewState.GoingDown || currentViewState == ViewState.GoingTop) {
                return;
            }

            // Dragging is forwarded on every move. Only the hover check below is throttled.
            if (clickedSceneObject != null) {
                Vector2 mousePos = new Vector2(x, y);
                clickedSceneObject.MouseDrag(mousePos);
            }

            // MouseOver goes to the object under the cursor even if it is already hovered. Moving
            // over empty space keeps the old hover and sends no MouseOut.
            if ((DateTime.Now - lastSelectionTime).TotalMilliseconds > MIN_SELECTION_INTERVAL) {
                Vector2 mousePos = new Vector2(x, y);
                SceneObject? mouseSelectedSceneObject = GetSceneObjectAtMousePosition(mousePos);

                if (mouseSelectedSceneObject is not null) {
                    mouseSelectedSceneObject.MouseOver(mousePos);
                }

                //Just selected another selectable vertecy
                if (hoveredSceneObject is not null && hoveredSceneObject != mouseSelectedSceneObject && mouseSelectedSceneObject is not null) {
                    hoveredSceneObject.MouseOut(mousePos);
                }

                if (mouseSelectedSceneObject is not null) {
                    hoveredSceneObject = mouseSelectedSceneObject;
                }
                lastSelectionTime = DateTime.Now;
            }
        }

        /// <summary>
        /// The release goes to the object pressed, even if the cursor has left it, and then the
        /// reference is dropped.
        /// </summary>
        public void OnMouseUp() {
            if (MouseDisabled) {
                return;
            }

            if (clickedSceneObject != null) {
                MouseState mouseState = Mouse.GetState();
                Vector2 mousePos = MouseInputComponent.GetScreenPosition(mouseState);
                clickedSceneObject.MouseUp(mousePos);
                clickedSceneObject = null;
            }
        }

        public void OnKeyDown(object sender, KeyEventArgs e) {
            // The options objects and high scores get the key first. When either reports it
            // handled, menu navigation is skipped.
            if (sceneObjects.Contains(optionsMenuPane.OptionsObjects)) {
                if (optionsMenuPane.OptionsObjects.KeyDown(e.key)) {
                    return;
                }
            }

            if (sceneObjects.Contains(highscoresSceneObject) && highscoresSceneObject.KeyDown(e.key)) {
                return;
            }

            // Arrow keys become a full-deflection left stick. Up is +Y, matching the pad's stick.
            // Enter and Space become the A button.
            if (e.key == Keys.Left || e.key == Keys.Right ||
              e.key == Keys.Up || e.key == Keys.Down ||
              e.key == Keys.Enter || e.key == Keys.Space) {
                Vector2 leftThumbStick = Vector2.Zero;
                if (e.key == Keys.Left) {
                    leftThumbStick.X = -1f;
                } else if (e.key == Keys.Right) {
                    leftThumbStick.X = 1f;
                } else if (e.key == Keys.Up) {
                    leftThumbStick.Y = 1f;
                } else if (e.key == Keys.Down) {
                    leftThumbStick.Y = -1f;
                }

                if (e.key == Keys.Enter) {
                    enterDown = true;
                }
                if (e.key == Keys.Space) {
                    spaceDown = true;
                }

                // Keyboard navigation needs a first player, whose PlayerIndex the synthetic state
                // is sent under.
                if (GameData.CurrentPlayers.Count == 0) {
                    return;
                }

                GamePadState dpadState;
                if (enterDown || spaceDown) {
                    dpadState = new GamePadState(leftThumbStick, Vector2.Zero, 0f, 0f, new Buttons[] { Buttons.A });
                } else {
                    dpadState = new GamePadState(leftThumbStick, Vector2.Zero, 0f, 0f, new Buttons[0]);
                }

                OnGamepadStateChange(dpadState, GameData.CurrentPlayers[0].GamepadData.PlayerIndex, true);

                // A neutral state is sent straight after, so most objects see a press and then a
                // release. That also resets previousTsX/Y to 0, letting the next identical arrow
                // key count as a new move. Tweakers skip this and keep the pressed state. For
                // ScreenSizeTweaker, OnKeyUp later sends a default state.
                if (!(hoveredSceneObject is SoundLevelTweaker || hoveredSceneObject is ScreenSizeTweaker)) {
                    dpadState = new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, new Buttons[0]);
                    OnGamepadStateChange(dpadState, GameData.CurrentPlayers[0].GamepadData.PlayerIndex, true);
                }
            }
        }
        private void OnKeyUp(object sender, KeyEventArgs e) {
            if (e.key == Keys.Enter) {
                enterDown = false;
            }
            if (e.key == Keys.Space) {
                spaceDown = false;
            }
            if (hoveredSceneObject is ScreenSizeTweaker) {
                hoveredSceneObject.GamepadStateChange(new GamePadState());
            }
        }

        /// <summary>
        /// Requires clickedButton to be set beforehand. It reads that field, not the parameter.
        /// </summary>
        public void OnMainButtonClick(MainMenuButton button) {
            windParticleFX.IsBlowing = false;
            if (currentViewState == ViewState.Top) {
                soundManagerComponent.PlayFX("MainButtonClick");
            } else if (currentViewState == ViewState.Down) {
                soundManagerComponent.PlayFX("MainButtonClickGoUp");
            }

            // Down → GoingTop detaches the tail, uses softness 4 and re-enables wind. Top →
            // GoingDown disables wind. The click time and starting head Y recorded here feed
            // Update's offset and timeout.
            if (clickedButton!.Head.ButtonType != MainButtonType.Exit) {
                if (currentViewState == ViewState.Down) {
                    clickedButton.Tail.DetachFromBottom();
                    currentViewState = ViewState.GoingTop;
                    clickedButton.Tail.SetSoftness(4);
                    windParticleFX.Enabled = true;
                } else if (currentViewState == ViewState.Top) {
                    currentViewState = ViewState.GoingDown;
                    clickedButton.Tail.SetSoftness(BUTTON_DOWN_SOFTNESS);
                    windParticleFX.Enabled = false;
                }

                clickedButton.Head.CurrentViewState = currentViewState;
                buttonClickTime = DateTime.Now;
                originalButtonPositionY = (int)clickedButton.Head.Body.Position.Y;
            }
        }

        private void OnPlayerButtonClick(SceneObject sceneObject, Vector2 mousePos) {
            // && binds tighter than ||. The click is ignored if a different button is in play, or
            // during any transition. Clicking the same button while Down sends it back up.
            if (clickedButton != null && clickedButton != sceneObject || currentViewState == ViewState.GoingDown || currentViewState == ViewState.GoingTop) {
                return;
            }
            clickedButton = (MainMenuButton)sceneObject;

            if (currentViewState == ViewState.Top) {
                // Both player buttons share the map pane. From Top it starts entering, otherwise
                // the current pane starts exiting.
                currentMenuPane = mapMenuPane;
                currentMenuPane.OnStartEnterPane();
            } else {
                currentMenuPane!.OnStartExitPane();
            }

            OnMainButtonClick((MainMenuButton)sceneObject);
        }

        private void OnOptionsButtonClick(SceneObject sceneObject, Vector2 mousePos) {
            if (clickedButton != null && clickedButton != sceneObject || currentViewState == ViewState.GoingDown || currentViewState == ViewState.GoingTop) {
                return;
            }

            clickedButton = (MainMenuButton)sceneObject;
            if (currentViewState == ViewState.Top) {
                currentMenuPane = optionsMenuPane;
                currentMenuPane.OnStartEnterPane();
            } else {
                currentMenuPane!.OnStartExitPane();
            }

            OnMainButtonClick((MainMenuButton)sceneObject);
        }

        private void OnExtrasButtonClick(SceneObject sceneObject, Vector2 mousePos) {
            // The guard compares button type rather than identity. High scores are added only when
            // this click starts a descent. Update removes them when the rise ends.
            if (clickedButton != null && clickedButton.Head.ButtonType != MainButtonType.Extras || currentViewState == ViewState.GoingDown || currentViewState == ViewState.GoingTop) {
                return;
            }
            clickedButton = (MainMenuButton)sceneObject;
            OnMainButtonClick((MainMenuButton)sceneObject);

            if (currentViewState == ViewState.GoingDown) {
                AddSceneObject(highscoresSceneObject);
            }
        }

        private void OnExitButtonClick(SceneObject sceneObject, Vector2 mousePos) {
            if (clickedButton != null && clickedButton.Head.ButtonType != MainButtonType.Exit || currentViewState == ViewState.GoingDown || currentViewState == ViewState.GoingTop) {
                return;
            }
            clickedButton = (MainMenuButton)sceneObject;
            OnMainButtonClick((MainMenuButton)sceneObject);
            // Breaks one joint in the tail after the exit starts. Update then pushes the button
            // off screen.
            clickedButton.Tail.DestroyRandomJoint();
        }

        /// <summary>
        /// Positions are zero because the change does not come from the mouse. A null target is
        /// ignored, and the old focus keeps its hover.
        /// </summary>
        public void ChangeHoveredSceneObject(SceneObject? newHoveredSceneObject) {
            if (newHoveredSceneObject != null) {
                newHoveredSceneObject.MouseOver(Vector2.Zero);
            }
            //Just selected another selectable vertecy
            if (hoveredSceneObject is not null && hoveredSceneObject != newHoveredSceneObject && newHoveredSceneObject is not null) {
                hoveredSceneObject.MouseOut(Vector2.Zero);
            }

            if (newHoveredSceneObject != null) {
                hoveredSceneObject = newHoveredSceneObject;
            }
        }

        /// <summary>
        /// 200 ms debounce shared by button presses and directional moves. A rejected call does not
        /// restart the timer.
        /// </summary>
        private bool CheckLastInput() {
            if ((DateTime.Now - lastInputTime).TotalMilliseconds >= 200) {
                lastInputTime = DateTime.Now;
                return true;
            }

            return false;
        }

        public override void OnGamepadStateChange(GamePadState gamepadState, PlayerIndex playerIndex, bool stateChanged) {
            // Ignored while inactive or when no players exist.
            if (!isActive || GameData.CurrentPlayers.Count == 0) {
                return;
            }

            bool playerFound = false;
            foreach (GamePlayer gamePlayer in GameData.CurrentPlayers) {
                if (gamePlayer.GamepadData.PlayerIndex == playerIndex) {
                    playerFound = true;
                    break;
                }
            }

            // An index matching no player is passed to GameData.CheckControllers before the states
            // are handled.
            if (!playerFound) {
                GameData.CheckControllers(gamepadInputComponent, playerIndex);
            }

            // Loops over a copy, so the player list may change during the loop without breaking
            // enumeration.
            foreach (GamePlayer gamePlayer in GameData.CurrentPlayers.ToArray()) {
                if (gamePlayer.GamepadData.PlayerIndex == playerIndex) {
                    playerFound = true;

                    float tsX = gamepadState.ThumbSticks.Left.X;
                    float tsY = gamepadState.ThumbSticks.Left.Y;

                    //The selected menu will receive the gamepad state as well
                    if (hoveredSceneObject is not null) {
                        // Every state goes to the focused object, except a disabled main button.
                        if (hoveredSceneObject is MainMenuButton button && button.Disabled) {
                            //Nothing
                        } else {
                            //Send gamepad state to the currently hovered object
                            hoveredSceneObject.GamepadStateChange(gamepadState);
                        }
                    }

                    // The assignment stores the pressed button on the player's GamepadData as part
                    // of the test.
                    if ((gamePlayer.GamepadData.PressedGamepadButton = GamepadInputComponent.GetPressedButton(gamepadState)).HasValue) {
                        // Returning here also skips the thumbstick save at the end, so a stick
                        // move rejected by the debounce can count on a later state.
                        if (!CheckLastInput()) {
                            return;
                        }

                        //Button Pressed
                        switch (currentViewState) {
                            case ViewState.Top:
                            case ViewState.Down: {
                                    // In Down, B sends focus back to the clicked button. Any other
                                    // press acts as a mouse release on the focused object, which
                                    // is how pad and keyboard trigger clicks.
                                    if (currentViewState == ViewState.Down
                                      && gamePlayer.GamepadData.PressedGamepadButton == Buttons.B && hoveredSceneObject != clickedButton) {
                                        ChangeHoveredSceneObject(clickedButton);
                                    } else {
                                        if (hoveredSceneObject is not null) {
                                            if (hoveredSceneObject is MainMenuButton button && button.Disabled) {
                                                //Nothing
                                            } else {
                                                hoveredSceneObject.MouseUp(Vector2.Zero);
                                            }
                                        }
                                    }

                                    break;
                                }
                        }
                    } else if (gamepadState.DPad.Left == ButtonState.Pressed || gamepadState.DPad.Right == ButtonState.Pressed ||
                      gamepadState.DPad.Up == ButtonState.Pressed || gamepadState.DPad.Down == ButtonState.Pressed ||
                      (Math.Abs(tsX) > 0.4 && Math.Sign(tsX) != Math.Sign(previousTsX)) || (Math.Abs(tsY) > 0.4 && Math.Sign(tsY) != Math.Sign(previousTsY))) {
                        if (!CheckLastInput()) {
                            return;
                        }

                        switch (currentViewState) {
                            case ViewState.Top: {
                                    // With no usable focus, the first button becomes focused.
                                    // Otherwise focus steps along mainMenuButtons. Left from index
                                    // 0 wraps to 4 and right from 4 wraps to 0. Up/down alone
                                    // keeps the same button.
                                    if (hoveredSceneObject is null || (hoveredSceneObject is MainMenuButton button && button.Disabled)) {
                                        hoveredSceneObject = mainMenuButtons[0];
                                        mainMenuButtons[0].Head.Hovering = true;
                                    } else {
                                        if (hoveredSceneObject is MainMenuButton) {
                                            MainMenuButton mainMenuButton = (MainMenuButton)hoveredSceneObject;
                                            mainMenuButton.Head.Hovering = false;
                                        }

                                        for (int i = 0; i < mainMenuButtons.Length; i++) {
                                            if (hoveredSceneObject == mainMenuButtons[i]) {
                                                if (gamepadState.DPad.Left == ButtonState.Pressed || tsX < 0) {
                                                    if (i > 0) {
                                                        hoveredSceneObject = mainMenuButtons[i - 1];
                                                    } else {
                                                        hoveredSceneObject = mainMenuButtons[mainMenuButtons.Length - 1];
                                                    }
                                                } else if (gamepadState.DPad.Right == ButtonState.Pressed || tsX > 0) {
                                                    if (i < mainMenuButtons.Length - 1) {
                                                        hoveredSceneObject = mainMenuButtons[i + 1];
                                                    } else {
                                                        hoveredSceneObject = mainMenuButtons[0];
                                                    }
                                                }

                                                break;
                                            }
                                        }
                                    }

                                    if (hoveredSceneObject != null && hoveredSceneObject is MainMenuButton button1 && !button1.Disabled) {
                                        ((MainMenuButton)hoveredSceneObject).Hovering = true;
                                        lastSelectionTime = DateTime.Now;
                                    }

                                    break;
                                }

                            case ViewState.Down: {
                                    // With no usable focus in the lower area, focus falls back to
                                    // the clicked button.
                                    if (hoveredSceneObject is null || (hoveredSceneObject is MainMenuButton mmb1 && mmb1.Disabled)) {
                                        hoveredSceneObject = clickedButton;
                                        hoveredSceneObject!.Hovering = true;
                                    }

                                    if (hoveredSceneObject is DirectionGuiSceneObject hsoOptionsButton) {
                                        Direction? pressedDirection = null;

                                        // The stick picks its dominant axis. For example, tsX -0.6
                                        // and tsY 0.5 gives Left, provided previousTsX is not
                                        // negative.
                                        if (gamepadState.DPad.Left == ButtonState.Pressed || (Math.Abs(tsX) > Math.Abs(tsY) && tsX < 0 && Math.Sign(tsX) != Math.Sign(previousTsX))) {
                                            pressedDirection = Direction.Left;
                                        } else if (gamepadState.DPad.Right == ButtonState.Pressed || (Math.Abs(tsX) > Math.Abs(tsY) && tsX > 0 && Math.Sign(tsX) != Math.Sign(previousTsX))) {
                                            pressedDirection = Direction.Right;
                                        } else if (gamepadState.DPad.Down == ButtonState.Pressed || (Math.Abs(tsX) < Math.Abs(tsY) && tsY < 0 && Math.Sign(tsY) != Math.Sign(previousTsY))) {
                                            pressedDirection = Direction.Down;
                                        } else if (gamepadState.DPad.Up == ButtonState.Pressed || (Math.Abs(tsX) < Math.Abs(tsY) && tsY > 0 && Math.Sign(tsY) != Math.Sign(previousTsY))) {
                                            pressedDirection = Direction.Up;
                                        }

                                        if (pressedDirection != null) {
                                            // The object supplies the ID of its neighbour in that
                                            // direction. If the lookup gives null,
                                            // ChangeHoveredSceneObject leaves the focus unchanged.
                                            SceneObject? nextHoveredSceneObject = GetSceneObjectByID(hsoOptionsButton.GetIdForDirection(pressedDirection.Value));

                                            ChangeHoveredSceneObject(nextHoveredSceneObject);
                                        }
                                    }
                                    break;
                                }
                        }
                    }

                    #region Save latest thumbsticks state
                    //If current tsX is enough positive (0.4, negative being the opposite) or enough negative (-.4, negative, of course)
                    //And is positive (again negative being the opposite) and isn't the saved state
                    //Save the new state
                    if (Math.Abs(tsX) > 0.4 && (Math.Sign(tsX) != Math.Sign(previousTsX))) {
                        previousTsX = tsX;
                    }
                    //If the tsX is a very small value toogle the tsX to zero
                    else if (Math.Abs(tsX) < 0.15) {
                        // Example: a push to 0.7 is saved. Holding at 0.5 changes nothing, so it
                        // does not repeat. Values between 0.15 and 0.4 keep the saved 0.7. Easing
                        // to 0.1 resets it to 0, and the next push counts again.
                        previousTsX = 0f;
                    }

                    //If current ty is enough positive (0.4, negative being the opposite) or enough negative (-.4, negative, of course)
                    //And is positive (again negative being the opposite) and isn't the saved state
                    //Save the new state
                    if (Math.Abs(tsY) > 0.4 && (Math.Sign(tsY) != Math.Sign(previousTsY))) {
                        previousTsY = tsY;
                    } else if (Math.Abs(tsY) < 0.15) {
                        //If the tsY is a very small value toogle the tsY to zero
                        previousTsY = 0f;
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Flips XNA's simulated trial flag. It is bound to F2 outside the game editor.
        /// </summary>
        private void ToggleTrialMode() {
            Guide.SimulateTrialMode = !Guide.SimulateTrialMode;
        }

        /// <summary>
        /// Applies the first player's music and effect volumes and refreshes the sound tweaker's
        /// indicators. It needs at least one current player.
        /// </summary>
        public void SetPlayerSettings() {
            soundManagerComponent.SongVolume = GameData.CurrentPlayers[0].MusicVolume;
            soundManagerComponent.FxVolume = GameData.CurrentPlayers[0].FXVolume;
            optionsMenuPane.OptionsObjects.soundLevelTweaker.SetIndicators();
        }

        /// <summary>
        /// The base is disposed first, then the wind effect's references are released and the pane
        /// references are dropped.
        /// </summary>
        public override void Dispose(Game game) {
            base.Dispose(game);
            windParticleFX.DisposeReferences();
            currentMenuPane = null;
            mapMenuPane = null!;
        }
    }
}
