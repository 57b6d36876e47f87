/*
 * Runs one level as a state machine on levelState, which Update advances each frame. Travelling
 * moves the view through the camera points, Starting can spell the level's name in blocks and blow
 * it up, Playing drives the birds and checks whether the level has ended, and Paused freezes the
 * scene under a frame. Pausing or ending the level adds a centred row of RectangularButtons, which
 * the keyboard, mouse or gamepad work, and Choose maps each button's ID to a game-state switch.
 * Travel and pause time is added to timeElapsed so GetSecondsElapsed counts only play. Key and
 * button presses are found by comparing each state with the one saved at the previous update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerXNAGame.Components.Input;
using FarseerXNAGame.Scene;
using BennuGameObjects.Data;
using BennuGameObjects.GUI;
using BennuGameObjects.GUI.Points;
using BennuGameObjects.HUD;
using BennuGameObjects.Menu;
using BennuGameObjects.PlayerBirdObjects;
using BennuGameObjects.Scene.Blocks;
using BennuGameObjects.Scene.Colors;
using ProjectGlobals;

namespace BennuGameObjects.Scene
{
    /// <summary>
    /// Runs a level: the view's travel and the level's name at the start, the birds' controls,
    /// the eclipse, the pause menu and the end of the level with its result.
    /// </summary>
    public class BennuSceneManager : SceneManager
    {
        #region Constants

        /// <summary>
        /// Distance the screen offset moves toward the next camera point on each update.
        /// </summary>
        private const float TRAVEL_SPEED = 4f;
        /// <summary>
        /// Fraction of the remaining gap the view closes per update when following smoothly: from 0
        /// toward 100 it goes to 10, then 19, then 27.1.
        /// </summary>
        private const float FOLLOW_FACTOR = 0.1f;
        /// <summary>
        /// Stick deflection below which a bird counts as not turning.
        /// </summary>
        private const float DEAD_ZONE = 0.2f;
        private const int BORDER_WIDTH = 40;
        private const float LEVEL_NAME_SCALE = 0.5f;
        /// <summary>
        /// Milliseconds the level name stands before it is blown up.
        /// </summary>
        private const double LEVEL_NAME_TIME = 1500;
        private const double TREMBLE_TIME = 1000;
        /// <summary>
        /// Each axis of the shake is a whole number from -4 to 4.
        /// </summary>
        private const int TREMBLE_AMPLITUDE = 4;
        /// <summary>
        /// Milliseconds after NextGameState is set before Update switches to that state.
        /// </summary>
        private const double NEXT_GAME_STATE_DELAY = 5000;
        /// <summary>
        /// Horizontal distance between the centres of neighbouring menu buttons.
        /// </summary>
        private const float BUTTON_SPACING = 160f;
        private const float PAUSE_BUTTONS_Y = 344f;
        private const float RESULT_BUTTONS_Y = 515f;

        #endregion

        #region Fields

        protected LevelState levelState;
        protected BottomBar bottomBar;
        /// <summary>
        /// When false, Update never calls CheckLevelEnd, so the level cannot end by itself.
        /// </summary>
        protected bool checkLevelEndConditions;

        private List<PlayerBird> playerBirds;
        private ScoreDisplay pointsDisplay;
        private AlphabetBuilding levelNameBuilding;
        private LevelPausedFrame levelPausedFrame;
        /// <summary>
        /// The button row now on screen; while it holds any button, UpdateButtons runs and the
        /// gamepad works the menu instead of the birds.
        /// </summary>
        private List<RectangularButton> buttons;
        private RectangularButton hoveredButton;
        /// <summary>
        /// The game time that counts as second zero of play. Travel and pause durations are added
        /// to it, so they drop out of GetSecondsElapsed.
        /// </summary>
        private TimeSpan timeElapsed;
        /// <summary>
        /// Total game time at the previous update, used to measure how much time to add to
        /// timeElapsed.
        /// </summary>
        private TimeSpan lastTotalGameTime;
        private int timeout;
        private bool hasBorders;
        private bool showLevelName;
        /// <summary>
        /// Index of the camera point the view is heading for.
        /// </summary>
        private int cameraPointIndex;
        private bool checkAvailableColors;
        /// <summary>
        /// Null until NextGameState is set; a value overrides the normal "Next Level" path and also
        /// fires by itself after the delay.
        /// </summary>
        private GameState? nextGameState;
        private DateTime nextGameStateTime;
        /// <summary>
        /// When the level name appeared; set to MaxValue once it has been blown up so it is
        /// destroyed only once.
        /// </summary>
        private DateTime levelNameTime;
        private DateTime trembleEndTime;
        /// <summary>
        /// The shake now added to screenOffset; Update takes it off again before adding the next
        /// one, so the offset does not drift.
        /// </summary>
        private Vector2 trembleOffset;
        private KeyboardState previousKeyboardState;
        private MouseState previousMouseState;
        /// <summary>
        /// Last gamepad state of each current player, indexed by the player's position in
        /// GameData.CurrentPlayers, not by PlayerIndex.
        /// </summary>
        private GamePadState[] gamePadStates;

        #endregion

        #region Properties

        public List<PlayerBird> PlayerBirds
        {
            get { return playerBirds; }
        }

        /// <summary>
        /// The time limit of the level in seconds, or -1.
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
        }

        /// <summary>
        /// The level file's time limits in seconds (Timeout, on Hard, and NormalTimeout), which a saved level keeps.
        /// </summary>
        public int LevelTimeout { get; set; }
        public int LevelNormalTimeout { get; set; }

        public bool HasBorders
        {
            get { return hasBorders; }
        }

        public LevelState LevelState
        {
            get { return levelState; }
        }

        public ScoreDisplay PointsDisplay
        {
            get { return pointsDisplay; }
        }

        /// <summary>
        /// Asks for a check, on the next update, that the flames left can still burn the blocks left.
        /// </summary>
        public bool CheckAvailableColors
        {
            set { checkAvailableColors = value; }
        }

        /// <summary>
        /// The state the game moves on to a while after it is set, instead of the next level.
        /// </summary>
        public GameState NextGameState
        {
            // Records when the state was set; Update switches to it once 5000 ms have passed,
            // unless "Next Level" is chosen first.
            set
            {
                nextGameState = value;
                nextGameStateTime = DateTime.Now;
            }
        }

        #endregion

        #region Initialization

        /// <param name="newTimeElapsed">The game time the level starts at.</param>
        /// <param name="newGameEditMode">StartLocation keeps the birds waiting until the level state is set to Playing.</param>
        /// <param name="newIsRestart">A restarted level skips the view's travel.</param>
        /// <param name="newShowLevelName">Whether the level's name is spelt in blocks before it starts.</param>
        /// <param name="cameraPoints">The screen offsets the view travels through at the start, or null.</param>
        public BennuSceneManager(Game game, PhysicsSimulator newPhysicsSimulator, SoundManagerComponent newSoundManagerComponent,
            GamepadInputComponent newGamepadInputComponent, KeyboardInputComponent newKeyboardInputComponent,
            MouseInputComponent newMouseInputComponent, TimeSpan newTimeElapsed, int newTimeout, bool newHasBorders,
            GameEditMode newGameEditMode, bool newIsRestart, bool newShowLevelName, Vector2[] cameraPoints)
            : base(game, newPhysicsSimulator, newSoundManagerComponent, newGamepadInputComponent, newKeyboardInputComponent,
            newMouseInputComponent, cameraPoints != null ? cameraPoints[0] : Vector2.Zero, newGameEditMode)
        {
            // Both start at the given game time, so the first travel or pause increment is
            // measured from the level's start.
            timeElapsed = newTimeElapsed;
            lastTotalGameTime = newTimeElapsed;
            timeout = newTimeout;
            hasBorders = newHasBorders;
            showLevelName = newShowLevelName;
            checkLevelEndConditions = true;
            playerBirds = new List<PlayerBird>();
            buttons = new List<RectangularButton>();
            gamePadStates = new GamePadState[4];
            // Seeds the previous states so that keys or buttons already held when the level loads
            // do not count as presses on the first update.
            previousKeyboardState = Keyboard.GetState();
            previousMouseState = Mouse.GetState();

            // A camera exists only when points are given; the base class has already taken the
            // first point as the starting screen offset.
            if (cameraPoints != null)
            {
                camera = new Camera(cameraPoints);
            }
            // In StartLocation mode levelState is not set here, so the birds wait until something
            // sets it to Playing.
            if (gameEditMode != GameEditMode.StartLocation)
            {
                // The view travels only with a camera and on a first attempt; otherwise the level
                // goes straight to Starting.
                levelState = camera != null && !newIsRestart ? LevelState.Travelling : LevelState.Starting;
            }

            bottomBar = new BottomBar(this, timeout);
            sceneObjects.Add(bottomBar);
            pointsDisplay = new ScoreDisplay(this);
            sceneObjects.Add(pointsDisplay);
            if (hasBorders)
            {
                // The border covers the whole scene, from the origin to the simulator's width and
                // height.
                sceneObjects.Add(new ScreenBorder(this, Vector2.Zero, physicsSimulator.SceneWidth, physicsSimulator.SceneHeight, BORDER_WIDTH));
            }
        }

        /// <summary>
        /// Adds a bird to the level and to the scene.
        /// </summary>
        public void AddPlayerBird(PlayerBird playerBird)
        {
            playerBirds.Add(playerBird);
            sceneObjects.Add(playerBird);
        }

        #endregion

        #region Level Queries

        /// <summary>
        /// Seconds of the level played so far (the view's travel and the pauses don't count).
        /// </summary>
        public double GetSecondsElapsed(GameTime gameTime)
        {
            // Example: the level starts at 10 s of game time and is paused for 5 s, so timeElapsed
            // is 15 s; at 40 s this returns 25.
            return (gameTime.TotalGameTime - timeElapsed).TotalSeconds;
        }

        /// <summary>
        /// Gets the block of the game buildings nearest to the position.
        /// </summary>
        public Block GetNearestBlock(ref Vector2 position, out float distance)
        {
            // With no building or no block, this returns null and leaves distance at
            // float.MaxValue.
            Block nearestBlock = null;
            float blockDistance;
            distance = float.MaxValue;
            foreach (SceneObject sceneObject in sceneObjects)
            {
                if (sceneObject is GameBuilding)
                {
                    Block block = ((GameBuilding)sceneObject).GetClosestBlock(ref position, out blockDistance);
                    // The strict comparison keeps the first building found when two distances are
                    // equal.
                    if (block != null && blockDistance < distance)
                    {
                        nearestBlock = block;
                        distance = blockDistance;
                    }
                }
            }
            return nearestBlock;
        }

        /// <summary>
        /// Gets a new list of the colours of the standing blocks.
        /// </summary>
        public List<GameColor> GetExistingGameColors()
        {
            // Each colour appears once, in the order first met; the list is empty when no building
            // has blocks.
            List<GameColor> gameColors = new List<GameColor>();
            foreach (SceneObject sceneObject in sceneObjects)
            {
                if (sceneObject is GameBuilding)
                {
                    foreach (GameColor gameColor in ((GameBuilding)sceneObject).GetGameColors())
                    {
                        if (!gameColors.Contains(gameColor))
                            gameColors.Add(gameColor);
                    }
                }
            }
            return gameColors;
        }

        /// <summary>
        /// A count of zero is what CheckLevelEnd treats as a win.
        /// </summary>
        private int CountBlocks()
        {
            int blockCount = 0;
            foreach (SceneObject sceneObject in sceneObjects)
            {
                if (sceneObject is GameBuilding)
                    blockCount += ((GameBuilding)sceneObject).Blocks.Count;
            }
            return blockCount;
        }

        /// <summary>
        /// Whether some standing block has a colour that no flame and no colour switcher has.
        /// </summary>
        private bool BlocksCannotBeBurnt()
        {
            // Flame colours come from each bird's head and from every ColorSwitcher in the scene.
            // Duplicates do no harm because the list is only searched with Contains.
            List<GameColor> flameColors = new List<GameColor>();
            foreach (PlayerBird playerBird in playerBirds)
            {
                flameColors.Add(playerBird.Head.GameColor);
            }
            foreach (SceneObject sceneObject in sceneObjects)
            {
                if (sceneObject is ColorSwitcher)
                    flameColors.Add(((ColorSwitcher)sceneObject).GameColor);
            }
            // With no blocks left this returns false.
            foreach (GameColor gameColor in GetExistingGameColors())
            {
                if (!flameColors.Contains(gameColor))
                    return true;
            }
            return false;
        }

        #endregion

        #region View

        /// <summary>
        /// Centres the view on the birds, within the scene.
        /// </summary>
        /// <param name="smoothly">Moves the view part of the way, to follow the birds.</param>
        /// <param name="ignoreSceneLimits">Lets the view go past the scene's edges.</param>
        public void SetScreenOffset(bool smoothly, bool ignoreSceneLimits)
        {
            // Returning early with no birds avoids dividing by zero, and returning during travel
            // keeps the camera path from being overridden.
            if (playerBirds.Count == 0 || levelState == LevelState.Travelling)
            {
                return;
            }

            Vector2 target = Vector2.Zero;
            foreach (PlayerBird playerBird in playerBirds)
            {
                target += playerBird.Position;
            }
            // The view is centred on the birds' mean position: birds at (600,400) and (800,400)
            // give (700,400), minus the screen centre.
            target = target / playerBirds.Count - Globals.ScreenCenter;
            if (!ignoreSceneLimits)
            {
                // The upper bound is the scene size minus the screen resolution, so the view never
                // shows past the scene's far edges.
                target = Vector2.Clamp(target, Vector2.Zero, new Vector2(physicsSimulator.SceneWidth - GlobalSettings.SCREEN_RESOLUTION_X, physicsSimulator.SceneHeight - GlobalSettings.SCREEN_RESOLUTION_Y));
            }
            screenOffset = smoothly ? screenOffset + (target - screenOffset) * FOLLOW_FACTOR : target;
        }

        /// <summary>
        /// Shakes the view for a moment.
        /// </summary>
        public void StartTrembling()
        {
            // Update shakes the view until this time; calling again extends the shake rather than
            // stacking it.
            trembleEndTime = DateTime.Now.AddMilliseconds(TREMBLE_TIME);
        }

        /// <summary>
        /// Called only while Travelling, a state the constructor sets only when a camera exists.
        /// </summary>
        private void Travel()
        {
            Vector2 way = camera.Points[cameraPointIndex] - screenOffset;
            // Example: a gap of 10 moves 4, then 4, then snaps the last 2 and aims at the next
            // point.
            if (way.Length() > TRAVEL_SPEED)
            {
                screenOffset += Vector2.Normalize(way) * TRAVEL_SPEED;
            }
            else
            {
                screenOffset = camera.Points[cameraPointIndex];
                // After the last point is reached, the level moves on to Starting.
                if (++cameraPointIndex == camera.Points.Length)
                {
                    levelState = LevelState.Starting;
                }
            }
        }

        #endregion

        #region Level Phases

        /// <summary>
        /// Spells the level's name in blocks, blows it up after a while, and plays once it is gone.
        /// </summary>
        private void StartLevel()
        {
            // Called on every update while Starting. The first call creates the name, later calls
            // wait for LEVEL_NAME_TIME, and the building's OnDestroy runs Play, which ends the
            // Starting state.
            if (!showLevelName)
            {
                Play();
            }
            else if (levelNameBuilding == null)
            {
                // CurrentLevel is shown one higher: 0 spells "LEVEL 1".
                levelNameBuilding = new AlphabetBuilding(this, new Vector2(100, 200), LEVEL_NAME_SCALE,
                    "LEVEL " + (GameData.CurrentPlayers[0].CurrentLevel + 1));
                levelNameBuilding.OnDestroy += Play;
                sceneObjects.Add(levelNameBuilding);
                levelNameTime = DateTime.Now;
            }
            else if ((DateTime.Now - levelNameTime).TotalMilliseconds > LEVEL_NAME_TIME)
            {
                levelNameBuilding.Destroy();
                // blown up once
                levelNameTime = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Sets Playing before starting the birds; it runs either directly or from the name
        /// building's OnDestroy.
        /// </summary>
        private void Play()
        {
            levelState = LevelState.Playing;
            foreach (PlayerBird playerBird in playerBirds)
            {
                playerBird.StartUp();
            }
        }

        /// <summary>
        /// Runs only while Playing, and the order of checks sets priority. A destroyed bird loses
        /// first, then the time limit (-1 means none), then a cleared scene wins, and the colour
        /// check runs only when it was asked for.
        /// </summary>
        private void CheckLevelEnd(GameTime gameTime)
        {
            foreach (PlayerBird playerBird in playerBirds)
            {
                if (playerBird.Head.CurrentState == BirdHead.State.Destroyed)
                {
                    EndLevel(gameTime, false, playerBird.Head.Drowned ? "Bennu drowned." : "Bennu was crushed.");
                    return;
                }
            }

            if (timeout != -1 && GetSecondsElapsed(gameTime) >= timeout)
            {
                EndLevel(gameTime, false, "The eclipse is complete.");
            }
            else if (CountBlocks() == 0)
            {
                EndLevel(gameTime, true, null);
            }
            else if (checkAvailableColors)
            {
                // The flag is cleared first, so each request checks only once.
                checkAvailableColors = false;
                if (BlocksCannotBeBurnt())
                {
                    EndLevel(gameTime, false, "No flame is left for the blocks.");
                }
            }
        }

        private void EndLevel(GameTime gameTime, bool playerWon, string lossReason)
        {
            // Leaving Playing stops Update from calling CheckLevelEnd again.
            levelState = playerWon ? LevelState.PlayerWon : LevelState.PlayerLost;
            // Only players paired with a bird get their score closed.
            for (int i = 0; i < playerBirds.Count && i < GameData.CurrentPlayers.Count; i++)
            {
                GameData.CurrentPlayers[i].ScoreManager.LevelHasEnded(GetSecondsElapsed(gameTime), playerWon);
            }
            if (playerWon)
            {
                // A win also rolls the eclipse back.
                GameData.CurrentPlayers[0].GetHighestPlayableWorld(true);
                bottomBar.Eclipse.Rollback();
            }

            LevelResultFrame levelResultFrame = new LevelResultFrame(this);
            levelResultFrame.Display(playerWon, lossReason);
            sceneObjects.Add(levelResultFrame);
            // The first button reads "Next Level" or "Retry", matching the IDs that Choose
            // switches on.
            AddButtons(new string[] { playerWon ? "Next Level" : "Retry", "Main Menu" }, RESULT_BUTTONS_Y);
        }

        /// <summary>
        /// The buttons it adds make UpdateButtons and the gamepad menu handling active until
        /// Continue clears them.
        /// </summary>
        private void Pause()
        {
            levelState = LevelState.Paused;
            levelPausedFrame = new LevelPausedFrame(this);
            levelPausedFrame.TextToDisplay = "Paused";
            levelPausedFrame.Start();
            sceneObjects.Add(levelPausedFrame);
            AddButtons(new string[] { "Continue", "Restart", "Main Menu" }, PAUSE_BUTTONS_Y);
        }

        /// <summary>
        /// Removes and disposes every button and the pause frame, then clears the list so the menu
        /// input stops.
        /// </summary>
        private void Continue()
        {
            foreach (RectangularButton button in buttons)
            {
                RemoveSceneObject(button);
                button.Dispose();
            }
            buttons.Clear();
            RemoveSceneObject(levelPausedFrame);
            levelPausedFrame.Dispose();
            levelState = LevelState.Playing;
        }

        /// <summary>
        /// Moves every current player on to the next level.
        /// </summary>
        /// <returns>Whether the first player has a level left.</returns>
        private bool AdvancePlayers(bool returnToMainMenu)
        {
            // Only the first player's result decides whether a next level exists; every other
            // current player is advanced too.
            bool hasNextLevel = GameData.CurrentPlayers[0].AdvanceToNextLevel(returnToMainMenu);
            for (int i = 1; i < GameData.CurrentPlayers.Count; i++)
            {
                GameData.CurrentPlayers[i].AdvanceToNextLevel(returnToMainMenu);
            }
            return hasNextLevel;
        }

        #endregion

        #region Menu Buttons

        /// <summary>
        /// Buttons are centred on the screen: three buttons sit at -160, 0 and +160 from the
        /// centre, two at -80 and +80. The texture name drops spaces, so "Next Level" loads
        /// "MainMenu\NextLevelButton". The label is also the ID Choose matches. The first button
        /// starts hovered.
        /// </summary>
        private void AddButtons(string[] ids, float y)
        {
            for (int i = 0; i < ids.Length; i++)
            {
                RectangularButton button = new RectangularButton(this,
                    new Vector2(Globals.ScreenCenter.X + (i - (ids.Length - 1) / 2f) * BUTTON_SPACING, y),
                    "MainMenu\\" + ids[i].Replace(" ", "") + "Button", ids[i]);
                buttons.Add(button);
                sceneObjects.Add(button);
            }
            HoverButton(buttons[0]);
        }

        private void HoverButton(RectangularButton button)
        {
            // Clears the old hover so only one button is highlighted.
            if (hoveredButton != null)
            {
                hoveredButton.Hovering = false;
            }
            hoveredButton = button;
            hoveredButton.Hovering = true;
        }

        private void MoveHover(Direction direction)
        {
            // The hovered button names its neighbour's ID; the hover does not change when there is
            // none or it is not a button.
            RectangularButton button = GetSceneObjectByID(hoveredButton.GetIdForDirection(direction)) as RectangularButton;
            if (button != null)
            {
                HoverButton(button);
            }
        }

        private void Choose(RectangularButton button)
        {
            switch (button.ID)
            {
                case "Continue":
                    Continue();
                    break;
                case "Restart":
                case "Retry":
                    SwitchGameStateTo(GameState.Restart);
                    break;
                case "Next Level":
                    // A set NextGameState takes over. Otherwise the players advance, and when the
                    // first has no level left the high scores are updated and the end sequence
                    // starts.
                    if (nextGameState.HasValue)
                    {
                        SwitchGameStateTo(nextGameState.Value);
                    }
                    else if (AdvancePlayers(false))
                    {
                        SwitchGameStateTo(GameState.Level);
                    }
                    else
                    {
                        GameData.UpdateHighScores();
                        SwitchGameStateTo(GameState.EndSequence);
                    }
                    break;
                case "Main Menu":
                    // Leaving after a win still advances the players, with returnToMainMenu true,
                    // and updates the high scores; leaving from a pause or a loss does not.
                    if (levelState == LevelState.PlayerWon)
                    {
                        AdvancePlayers(true);
                        GameData.UpdateHighScores();
                    }
                    SwitchGameStateTo(GameState.MainMenu);
                    break;
            }
        }

        /// <summary>
        /// Arrow keys and Enter, or the mouse, work the buttons on the screen.
        /// </summary>
        private void UpdateButtons(KeyboardState keyboardState, MouseState mouseState)
        {
            // Only one action is taken per update, and keys come before the mouse.
            if (IsKeyPressed(keyboardState, Keys.Left))
            {
                MoveHover(Direction.Left);
            }
            else if (IsKeyPressed(keyboardState, Keys.Right))
            {
                MoveHover(Direction.Right);
            }
            else if (IsKeyPressed(keyboardState, Keys.Enter))
            {
                Choose(hoveredButton);
            }
            else if (!MouseDisabled && (mouseState.X != previousMouseState.X || mouseState.Y != previousMouseState.Y ||
                mouseState.LeftButton != previousMouseState.LeftButton))
            {
                RectangularButton button = GetSceneObjectAtMousePosition(MouseInputComponent.GetScreenPosition(mouseState)) as RectangularButton;
                if (button != null && buttons.Contains(button))
                {
                    HoverButton(button);
                    if (mouseState.LeftButton == ButtonState.Released && previousMouseState.LeftButton == ButtonState.Pressed)
                    {
                        Choose(button);
                    }
                }
            }
        }

        #endregion

        #region Input

        private bool IsKeyPressed(KeyboardState keyboardState, Keys key)
        {
            // A press counts once: the key is down now and was up at the previous update.
            return keyboardState.IsKeyDown(key) && previousKeyboardState.IsKeyUp(key);
        }

        private bool IsKeyReleased(KeyboardState keyboardState, Keys key)
        {
            return keyboardState.IsKeyUp(key) && previousKeyboardState.IsKeyDown(key);
        }

        /// <summary>
        /// Swapping the two states turns this into a release test, which OnGamepadStateChange uses
        /// for A.
        /// </summary>
        private static bool IsButtonPressed(GamePadState gamePadState, GamePadState previousGamePadState, Buttons button)
        {
            return gamePadState.IsButtonDown(button) && previousGamePadState.IsButtonUp(button);
        }

        /// <summary>
        /// Turns, swings, rolls and chains each bird with its player's keys and the pad's stick and B.
        /// </summary>
        private void DriveBirds(KeyboardState keyboardState)
        {
            // Bird i is paired with current player i; extra birds or players are ignored.
            for (int i = 0; i < playerBirds.Count && i < GameData.CurrentPlayers.Count; i++)
            {
                PlayerBird playerBird = playerBirds[i];
                KeyboardData keyboardData = GameData.CurrentPlayers[i].KeyboardData;
                bool chained = playerBird.Tail.CurrentState == BirdTail.State.Created;

                // The chain exists only while the chain key is held: pressing adds it and
                // releasing drops it.
                if (IsKeyPressed(keyboardState, keyboardData.ChainKey) && !chained ||
                    IsKeyReleased(keyboardState, keyboardData.ChainKey) && chained)
                {
                    playerBird.ToggleTail();
                }

                // right is positive, as on the stick
                float turn = gamePadStates[i].ThumbSticks.Left.X;
                // Keys override the stick, and Left wins when both keys are held.
                if (keyboardState.IsKeyDown(keyboardData.LeftKey))
                {
                    turn = -1f;
                }
                else if (keyboardState.IsKeyDown(keyboardData.RightKey))
                {
                    turn = 1f;
                }

                // the interaction keeps the bird from losing the spin it is given
                if (Math.Abs(turn) < DEAD_ZONE)
                {
                    playerBird.CurrentInteraction = chained ? PlayerBird.Interaction.Swinging : PlayerBird.Interaction.None;
                }
                else if (!chained && (keyboardState.IsKeyDown(keyboardData.RollKey) || gamePadStates[i].IsButtonDown(Buttons.B)))
                {
                    playerBird.CurrentInteraction = PlayerBird.Interaction.Sliding;
                    playerBird.Head.Roll(turn > 0);
                }
                else
                {
                    playerBird.CurrentInteraction = chained ? PlayerBird.Interaction.Swinging : PlayerBird.Interaction.Aiming;
                    // The first argument is true for a left turn; keys give full strength 1, the
                    // stick its deflection.
                    playerBird.ApplyRotationalForce(turn < 0, Math.Abs(turn));
                }
            }
        }

        /// <summary>
        /// Start or Back pause and resume, A chains while it is held, the stick and A work the buttons.
        /// </summary>
        public override void OnGamepadStateChange(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged)
        {
            // Finds the position of the player using this pad; pads of no current player are
            // ignored.
            int i = 0;
            while (i < GameData.CurrentPlayers.Count && GameData.CurrentPlayers[i].GamepadData.PlayerIndex != playerIndex)
            {
                i++;
            }
            if (!isActive || i == GameData.CurrentPlayers.Count)
            {
                return;
            }

            // The new state is stored before any check, so the next call compares against it.
            GamePadState previousGamePadState = gamePadStates[i];
            gamePadStates[i] = gamePadState;

            // Start or Back toggles the pause and does nothing in other states.
            if (IsButtonPressed(gamePadState, previousGamePadState, Buttons.Start) ||
                IsButtonPressed(gamePadState, previousGamePadState, Buttons.Back))
            {
                if (levelState == LevelState.Playing)
                    Pause();
                else if (levelState == LevelState.Paused)
                    Continue();
            }
            else if (buttons.Count > 0)
            {
                if (IsButtonPressed(gamePadState, previousGamePadState, Buttons.A))
                    Choose(hoveredButton);
                else if (IsButtonPressed(gamePadState, previousGamePadState, Buttons.DPadLeft) ||
                    IsButtonPressed(gamePadState, previousGamePadState, Buttons.LeftThumbstickLeft))
                    MoveHover(Direction.Left);
                else if (IsButtonPressed(gamePadState, previousGamePadState, Buttons.DPadRight) ||
                    IsButtonPressed(gamePadState, previousGamePadState, Buttons.LeftThumbstickRight))
                    MoveHover(Direction.Right);
            }
            else if (levelState == LevelState.Playing && i < playerBirds.Count)
            {
                // pressed without a chain, or released (pressed from now to before) with one
                bool chained = playerBirds[i].Tail.CurrentState == BirdTail.State.Created;
                if (IsButtonPressed(gamePadState, previousGamePadState, Buttons.A) && !chained ||
                    IsButtonPressed(previousGamePadState, gamePadState, Buttons.A) && chained)
                {
                    playerBirds[i].ToggleTail();
                }
            }
        }

        #endregion

        #region Update

        public override void Update(GameTime gameTime)
        {
            // While inactive nothing runs, including the saving of previous input states.
            if (!IsActive)
            {
                return;
            }

            KeyboardState keyboardState = Keyboard.GetState();
            MouseState mouseState = Mouse.GetState();

            switch (levelState)
            {
                case LevelState.Travelling:
                    // Travel time is added to the offset so it does not count as play.
                    timeElapsed += gameTime.TotalGameTime - lastTotalGameTime;
                    Travel();
                    break;
                case LevelState.Starting:
                    StartLevel();
                    break;
                case LevelState.Playing:
                    DriveBirds(keyboardState);
                    SetScreenOffset(true, false);
                    // The name building is kept until its last block is gone, then removed and
                    // disposed.
                    if (levelNameBuilding != null && levelNameBuilding.Blocks.Count == 0)
                    {
                        RemoveSceneObject(levelNameBuilding);
                        levelNameBuilding.Dispose();
                        levelNameBuilding = null;
                    }
                    // Escape pauses instead of checking for the end in that frame.
                    if (IsKeyPressed(keyboardState, Keys.Escape))
                    {
                        Pause();
                    }
                    else if (checkLevelEndConditions)
                    {
                        CheckLevelEnd(gameTime);
                    }
                    break;
                case LevelState.Paused:
                    // Pause time is excluded the same way as travel time.
                    timeElapsed += gameTime.TotalGameTime - lastTotalGameTime;
                    if (IsKeyPressed(keyboardState, Keys.Escape))
                    {
                        Continue();
                    }
                    break;
            }
            if (buttons.Count > 0)
            {
                UpdateButtons(keyboardState, mouseState);
            }
            // Saved after every use this frame so the next update's edge checks compare against
            // it.
            previousKeyboardState = keyboardState;
            previousMouseState = mouseState;
            lastTotalGameTime = gameTime.TotalGameTime;

            // Fires however the state was set, even while buttons are shown.
            if (nextGameState.HasValue && (DateTime.Now - nextGameStateTime).TotalMilliseconds > NEXT_GAME_STATE_DELAY)
            {
                SwitchGameStateTo(nextGameState.Value);
            }

            screenOffset -= trembleOffset;
            // Random.Next with an exclusive upper bound gives -4 to 4 on each axis; after
            // trembleEndTime the offset is zero.
            trembleOffset = DateTime.Now < trembleEndTime ? new Vector2(GlobalSettings.Instance.Random.Next(-TREMBLE_AMPLITUDE, TREMBLE_AMPLITUDE + 1),
                GlobalSettings.Instance.Random.Next(-TREMBLE_AMPLITUDE, TREMBLE_AMPLITUDE + 1)) : Vector2.Zero;
            screenOffset += trembleOffset;

            // the scene stands still under the pause menu
            if (levelState == LevelState.Paused)
            {
                // Only the pause frame updates, so physics and scene objects hold still.
                levelPausedFrame.Update(gameTime);
            }
            else
            {
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// A level may leave the view zoomed out (the cage event); the next scene starts unzoomed.
        /// </summary>
        public override void Dispose(Game game)
        {
            base.Dispose(game);
            GlobalSettings.Instance.Zoom = 0f;
            GlobalSettings.Instance.RecalculateScaleObjects();
        }

        #endregion
    }
}
