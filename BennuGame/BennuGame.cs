/*
 * Runs the game's main loop by holding a list of scene managers and swapping it whenever the
 * active manager leaves the Playing state. The list starts out null. On the first Update,
 * ChangeGameState asks for a storage device, loads saved data, makes the first saved player
 * current, sets the sound volumes and starts the splash screen. After that, each Update runs the
 * managers and exits when one reports GameState.Exit. Any other non-Playing state makes
 * ChangeGameState rebuild the list from the first manager's GameState. While a storage device
 * request made during play is pending, scene updates are paused.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using BennuGameObjects;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerXNAGame.Components;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame;
using FarseerXNAGame.Components.Input;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using ProjectGlobals;
using BennuGameObjects.Data;
using BennuGameObjects.CutSequences;
using BennuGameObjects.Menu;

#endregion

namespace BennuGame
{
    public class BennuGame : Game
    {
        #region Declarations

        private GraphicsDeviceManager graphics;
        private SoundManagerComponent soundManagerComponent;
        private SpriteBatch spriteBatch;
        private GamepadInputComponent gamepadInputComponent;
        private GamerServicesComponent gamerServicesComponent;
        private MouseInputComponent mouseInputComponent;
        private KeyboardInputComponent keyboardInputComponent;
        /// <summary>
        /// Null until the first Update; ChangeGameState uses that null to choose its start-up path.
        /// Each Initialize method below replaces it with a new list holding one manager.
        /// </summary>
        private List<SceneManager> sceneManagers;
        /// <summary>
        /// Passed unchanged to every scene manager and to the level factory.
        /// </summary>
        private GameEditMode gameEditMode = GameEditMode.Release;

        #endregion

        #region Properties

        private StorageDevice device;
        /// <summary>
        /// Pending storage selector call, shared by the start-up request in ChangeGameState and the
        /// in-game request in Update. Update treats null as no request started yet and sets it back
        /// to null after ending a call.
        /// </summary>
        private IAsyncResult result;
        /// <summary>
        /// Set by ExitGame so that Update does nothing once Exit has been requested.
        /// </summary>
        private bool exit = false;

        #endregion

        #region Constructors & Finalizers

        public BennuGame()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);

            graphics.PreferredBackBufferWidth = GlobalSettings.SCREEN_RESOLUTION_X;
            graphics.PreferredBackBufferHeight = GlobalSettings.SCREEN_RESOLUTION_Y;

            graphics.IsFullScreen = true;

            IsMouseVisible = true;
        }

        #endregion

        #region Private Methods

        private void InitializeSplashScreen()
        {
            // Each scene gets its own simulator. The splash screen, intro, end sequence and main
            // menu use gravity (0, 500), while the tutorial uses (0, 270).
            var physicsSimulator = new PhysicsSimulator(new Vector2(0, 500), 800, 1200);
            physicsSimulator.AllowedPenetration = 0.0001f;
            physicsSimulator.BiasFactor = .7f;
            physicsSimulator.Iterations = 10;

            var splashScreenSceneManager = new SplashScreenSceneManager(this, physicsSimulator, soundManagerComponent, gamepadInputComponent, keyboardInputComponent, mouseInputComponent, gameEditMode);
            // The new list holds only this manager. On later state changes, ChangeGameState has
            // already disposed the managers in the old list before this runs.
            sceneManagers = new List<SceneManager>();
            sceneManagers.Add(splashScreenSceneManager);
        }
        private void InitializeIntroSequence()
        {
            var physicsSimulator = new PhysicsSimulator(new Vector2(0, 500), 800, 1200);
            physicsSimulator.AllowedPenetration = 0.0001f;
            physicsSimulator.BiasFactor = .7f;
            physicsSimulator.Iterations = 10;

            var introSequenceSceneManager = new IntroSequenceSceneManager(this, physicsSimulator, soundManagerComponent, gamepadInputComponent, keyboardInputComponent, mouseInputComponent, gameEditMode);
            introSequenceSceneManager.Initialize(this);
            sceneManagers = new List<SceneManager>();
            sceneManagers.Add(introSequenceSceneManager);
        }

        private void InitializeTutorial()
        {
            var physicsSimulator = new PhysicsSimulator(new Vector2(0, 270), 800, 1200);
            physicsSimulator.AllowedPenetration = 0.0001f;
            physicsSimulator.BiasFactor = .7f;
            physicsSimulator.Iterations = 10;

            var tutorialSceneManager = new TutorialSceneManager(this, physicsSimulator, soundManagerComponent, gamepadInputComponent,
                keyboardInputComponent, mouseInputComponent, gameEditMode);
            tutorialSceneManager.Initialize(this);
            sceneManagers = new List<SceneManager>();
            sceneManagers.Add(tutorialSceneManager);
        }

        private void InitializeEndSequence()
        {
            var physicsSimulator = new PhysicsSimulator(new Vector2(0, 500), 800, 1200);
            physicsSimulator.AllowedPenetration = 0.0001f;
            physicsSimulator.BiasFactor = .7f;
            physicsSimulator.Iterations = 10;

            var endSequenceSceneManager = new EndSequenceSceneManager(this, physicsSimulator, soundManagerComponent, gamepadInputComponent, keyboardInputComponent, mouseInputComponent, gameEditMode);
            endSequenceSceneManager.Initialize(this);
            sceneManagers = new List<SceneManager>();
            sceneManagers.Add(endSequenceSceneManager);
        }

        private void InitializeMainMenu()
        {
            var physicsSimulator = new PhysicsSimulator(new Vector2(0, 500), 
                800, 1113);
            physicsSimulator.AllowedPenetration = 0.0001f;
            physicsSimulator.BiasFactor = .7f;
            physicsSimulator.Iterations = 10;

            var mainMenuSceneManager = new MainMenuSceneManager(this, physicsSimulator, soundManagerComponent,
                gamepadInputComponent, keyboardInputComponent, mouseInputComponent, gameEditMode, true);
            sceneManagers = new List<SceneManager>();
            sceneManagers.Add(mainMenuSceneManager);
        }

        /// <summary>
        /// Determines which level to start depending on if player is completing a new level or playing a past level.
        /// </summary>
        /// <param name="timeElapsed"></param>
        /// <param name="isRestart"></param>
        private void InitializeLevel(TimeSpan timeElapsed, bool isRestart)
        {
            // Only the first current player decides which level loads. This reads
            // GameData.CurrentPlayers[0], so at least one current player is needed; the start-up
            // path in ChangeGameState adds one.
            var gamePlayer = GameData.CurrentPlayers[0];
            var currentHighestCompletedLevel = gamePlayer.GetHighestCompletedLevel();
            // If the gamePlayer currently is playing the first level in the first map location,
            // Then load the tutorial, which is not @ map location or level:
            if ((gamePlayer.GetHighestPlayableWorld(false) == 0 && currentHighestCompletedLevel == null) ||
                (gamePlayer.CurrentMapLocation == 0 && gamePlayer.CurrentLevel == 0))
            {
                // Outside single-player mode the tutorial is skipped, and the level at the
                // player's map location and level number is loaded instead. For example, map 0 and
                // level 0 load "Level0-0".
                if (GameData.GameplayMode == GameplayMode.SinglePlayer)
                {
                    InitializeTutorial();
                    return;
                }
            }

            sceneManagers = new List<SceneManager>();
            var bennuSceneManagerFactory = new BennuSceneManagerFactory();
            // The factory builds the scene from a name made of map location and level. For
            // example, CurrentMapLocation 2 and CurrentLevel 3 give "Level2-3". The game time and
            // isRestart are passed through to it.
            var bennuSceneManager = bennuSceneManagerFactory.LoadLevel(this, soundManagerComponent, gamepadInputComponent, keyboardInputComponent,
                mouseInputComponent, timeElapsed, "Level" + gamePlayer.CurrentMapLocation + "-" + gamePlayer.CurrentLevel, isRestart, gameEditMode);
            sceneManagers.Add(bennuSceneManager);
            timeElapsed = TimeSpan.Zero;
        }

        private void ChangeGameState(GameTime gameTime)
        {
            // First call only. The selector is begun and ended at once, so this waits until the
            // player chooses a device or declines. A null device is recorded as Declined before
            // saved data is loaded.
            if (sceneManagers == null)
            {
                result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
                GlobalSettings.Instance.StorageDevice = Guide.EndShowStorageDeviceSelector(result);
                GlobalSettings.Instance.StorageDeviceState = GlobalSettings.Instance.StorageDevice != null ? ProjectGlobals.StorageDeviceState.Saved : ProjectGlobals.StorageDeviceState.Declined;
                GameData.LoadFromFile();
                // Makes the first saved player the current player for PlayerIndex.One. This reads
                // GameData.Players[0], so at least one saved player must exist after loading.
                GameData.AddCurrentPlayer(GameData.Players[0].Name, PlayerIndex.One);
                InitializeSplashScreen();

                // Volumes come from the current player if there is one, else from the first saved
                // player, else from defaults of 0.3 for effects and 0.75 for music.
                if (GameData.CurrentPlayers != null && GameData.CurrentPlayers.Count > 0)
                {
                    soundManagerComponent.FxVolume = GameData.CurrentPlayers[0].FXVolume;
                    soundManagerComponent.SongVolume = GameData.CurrentPlayers[0].MusicVolume;
                }
                else if (GameData.Players != null && GameData.Players.Count > 0)
                {
                    soundManagerComponent.FxVolume = GameData.Players[0].FXVolume;
                    soundManagerComponent.SongVolume = GameData.Players[0].MusicVolume;
                }
                else
                {
                    soundManagerComponent.FxVolume = .3f;
                    soundManagerComponent.SongVolume = .75f;
                }
            }
            else
            {
                // Every old manager is disposed first, and the next state is then read from the
                // first of them.
                foreach (var sceneManager in sceneManagers)
                {
                    sceneManager.Dispose(this);
                }
                // Only these five states build a new scene list. For any other state, the list is
                // left as it is.
                switch (sceneManagers[0].GameState)
                {
                    case GameState.TrailerIntroSequence:
                        {
                            InitializeIntroSequence();
                            break;
                        }
                    case GameState.EndSequence:
                        {
                            InitializeEndSequence();
                            break;
                        }
                    case GameState.MainMenu:
                        {
                            InitializeMainMenu();
                            break;
                        }
                    case GameState.Level:
                        {
                            // Progress is saved before a normal level start, but not before a
                            // restart.
                            GameData.SaveToFile();
                            // The total game time so far is handed to the level factory.
                            InitializeLevel(gameTime.TotalGameTime, false);
                            break;
                        }
                    case GameState.Restart:
                        {
                            InitializeLevel(gameTime.TotalGameTime, true);
                            break;
                        }
                }
            }
        }

        #endregion

        #region Inherited Methods

        protected override void Initialize()
        {
            base.Initialize();

            Window.Title = "Bennu";

            // Publishes this game's content manager through Globals for code outside this class.
            Globals.ContentManager = Content;

            // Used by DrawTimeElapsed.
            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);

            // Set up Sound Manager.
            soundManagerComponent = new SoundManagerComponent(this, "BennuSounds");
            Components.Add(soundManagerComponent);

            // Initialize the input components.
            gamepadInputComponent = new GamepadInputComponent(this);
            Components.Add(gamepadInputComponent);

            keyboardInputComponent = new KeyboardInputComponent(this);
            Components.Add(keyboardInputComponent);

            mouseInputComponent = new MouseInputComponent(this);
            Components.Add(mouseInputComponent);

            // On exit, OnExiting saves game data and releases the sound manager's objects.
            Exiting += new EventHandler<ExitingEventArgs>(OnExiting);

            // The sound and input components are added after base.Initialize, and this loop calls
            // Initialize on the components here.
            foreach (var gameComponent in Components)
            {
                if (gameComponent != gamerServicesComponent)
                {
                    gameComponent.Initialize();
                }
            }
        }

        protected override void LoadContent()
        {
            // Loads shared graphics content before the base call, including the fonts that
            // DrawTimeElapsed looks up by name.
            GameData.LoadGraphicsContent(Content);
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        private void DrawTimeElapsed(GameTime gameTime)
        {
            // Despite the label, the value is frames per second for the last frame: 1000 divided
            // by that frame's milliseconds. For example, a 16.67 ms frame gives about 60.
            string timeElapsed = "Time elapsed: " + (1000.0 / gameTime.ElapsedGameTime.TotalMilliseconds);
            spriteBatch.DrawString(GameData.Fonts["Canaith"], timeElapsed, new Vector2(30, 30), Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
        }

        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);

            #region Scissoring

            // Scissor testing is on only while base.Draw runs, which is where the components draw;
            // it is switched off again right after.
            graphics.GraphicsDevice.RasterizerState = new RasterizerState { ScissorTestEnable = true };
            graphics.GraphicsDevice.ScissorRectangle = GlobalSettings.Instance.ScissorRectangle;
            
            // Affects scissoring (cropping off part of the edited scene past the Phone Game Scene Area boundaries)
            // when the game scene is translated: letting the values calculated from the GlobalSettings class
            //   determine the ScissorRectangle property.

            #endregion

            base.Draw(gameTime);

            #region Scissoring

            graphics.GraphicsDevice.RasterizerState = new RasterizerState { ScissorTestEnable = false };

            #endregion
        }

        protected override void Update(GameTime gameTime)
        {
            // After ExitGame nothing else runs here, not even base.Update.
            if (exit) return;

            #region Storage Device

            bool updatingStorageDevice = false;

            // The Attempting state starts an in-game storage device request. It only proceeds once
            // some gamepad has been pressed, and the player on that pad picks the device.
            if (GlobalSettings.Instance.StorageDeviceState == ProjectGlobals.StorageDeviceState.Attempting)
            {
                var lastPressedPlayerIndex = gamepadInputComponent.LastPressedPlayerIndex;
                if (lastPressedPlayerIndex != null)
                {
                    // Scene managers are skipped on every frame in which a request is being
                    // started or awaited.
                    updatingStorageDevice = true;
                    // The selector opens asynchronously and is polled on later frames. If the
                    // guide is already visible, result stays null, so the next frame tries again.
                    if (result == null)
                    {
                        try
                        {
                            result = Guide.BeginShowStorageDeviceSelector(gamepadInputComponent.LastPressedPlayerIndex.Value, null, null);
                        }
                        catch (GuideAlreadyVisibleException)
                        {
                            // Keeps the game running while the guide is already shown.
                        }
                    }
                    else
                    {
                        if (result.IsCompleted)
                        {
                            // A chosen device is stored and marked Saved, and a cancelled choice
                            // is marked Declined. In both cases saved data is reloaded and result
                            // is cleared so a later request can start.
                            device = Guide.EndShowStorageDeviceSelector(result);
                            if (device != null){
                                GlobalSettings.Instance.StorageDevice = device;
                                GlobalSettings.Instance.StorageDeviceState = ProjectGlobals.StorageDeviceState.Saved;
                            }
                            else {
                                GlobalSettings.Instance.StorageDeviceState = ProjectGlobals.StorageDeviceState.Declined;
                            }
                            GameData.LoadFromFile();
                            result = null;
                        }
                    }
                }
            }

            #endregion

            if (!updatingStorageDevice)
            {
            // Allow the Update method to update the SceneManagers only if not updating a specified storage device: //
            
            if (sceneManagers == null)
            {
                // First frame only: sets up saved data, sound volumes and the splash screen.
                ChangeGameState(gameTime);
            }


            // Update SceneManagers:
            foreach (var sceneManager in sceneManagers)
            {
                sceneManager.Update(gameTime);
                // Any state other than Playing ends the current scene. Exit closes the game, and
                // every other state goes to ChangeGameState, which assigns a new sceneManagers
                // list.
                if (sceneManager.GameState != GameState.Playing)
                {
                    if (sceneManager.GameState == GameState.Exit)
                    {
                        ExitGame();
                    }
                    else
                    {
                        ChangeGameState(gameTime);
                    }
                }
            }
            }

            base.Update(gameTime);

            
        }

        private void RestartLevel()
        {
            foreach (var sceneManager in sceneManagers)
            {
                sceneManager.GameState = GameState.Level;
            }
        }

        /// <summary>
        /// Saves progress and releases the sound manager's objects when the game closes.
        /// </summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            GameData.SaveToFile();
            soundManagerComponent.DisposeObjects();
        }

        /// <summary>
        /// The flag is set before calling Exit, so any later Update call returns at once.
        /// </summary>
        private void ExitGame()
        {
            exit = true;
            Exit();
        }

        #endregion
    }
}
